/// <summary>
/// ショッピングカートタイマーカウンター
/// </summary>
public class ShoppingCartCounter : RemainingCounter
{
    private ShoppingCartModel shoppingCartModel;

    public ShoppingCartCounter(ShoppingCartModel model)
    {
        shoppingCartModel = model;
    }

    public override int CalculateAmountOfCrystal()
    {
        var amount = shoppingCartModel.amount;
        var price = base.CalculateAmountOfCrystal();
        // The price scales with the cart amount: 3 items at 10 crystals each cost 30.
        return price * amount;
    }
}
