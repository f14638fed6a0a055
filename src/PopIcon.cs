/*
 * Floating reward popup. Initialize or InitializeWithText picks a mode, shows the matching icon,
 * writes a signed amount, and places the popup at a world position converted into UI camera space,
 * offsetting its position tween from there. When the alpha tween ends, FinishTweenAlpha credits
 * money, experience or rank points to the in-game UI, invokes onFinish and destroys the popup.
 */
using UnityEngine;

public class PopIcon : MonoBehaviour
{
    public enum Mode
    {
        Money,
        ExpPoint,
        RankPoint,
        Product,
        Text
    }

    [SerializeField] private UISprite moneyIcon;
    [SerializeField] private UISprite expIcon;
    [SerializeField] private UISprite rankIcon;
    [SerializeField] private UILabel textIcon;
    [SerializeField] private UI2DSprite productIcon;
    [SerializeField] private UILabel amountLabel;
    [SerializeField] private TweenPosition tweenPosition;
    [SerializeField] private TweenAlpha tweenAlpha;
    Vector3 startPos;
    Camera targetCamera;
    public System.Action onFinish;
    private Mode mode;

    private int amount;
    public MstItem mstItem { get; private set; }

    /// <summary>
    /// Hides every icon, then shows only the one for the current mode.
    /// </summary>
    private void SwitchSprite()
    {
        moneyIcon.gameObject.SetActive(false);
        expIcon.gameObject.SetActive(false);
        rankIcon.gameObject.SetActive(false);
        productIcon.gameObject.SetActive(false);
        textIcon.gameObject.SetActive(false);

        switch (mode)
        {
            case Mode.Money:
                moneyIcon.gameObject.SetActive(true);
                break;
            case Mode.ExpPoint:
                expIcon.gameObject.SetActive(true);
                break;
            case Mode.RankPoint:
                rankIcon.gameObject.SetActive(true);
                break;
            case Mode.Product:
                productIcon.gameObject.SetActive(true);
                break;
            case Mode.Text:
                textIcon.gameObject.SetActive(true);
                break;
        }
    }

    /// <param name="startPosition">World座標で入力</param>
    public void Initialize(Mode mode, Vector3 startPosition, int amount, MstItem mstItem = null)
    {
        this.mode = mode;
        // Product mode needs an item for its image; without one the error is logged and the method
        // returns before any setup.
        if (mode == Mode.Product && mstItem == null)
        {
            Debug.LogError("mstItem is null.");

            return;
        }

        _Initialize(startPosition, mstItem, amount);
    }

    // 文章表示用初期化
    public void InitializeWithText(string title, Vector3 startPosition, int amount)
    {
        // The title is written after _Initialize, which has already switched to the text label.
        mode = Mode.Text;
        _Initialize(startPosition, mstItem, amount);
        textIcon.text = title;
    }

    public void SetupTweenDuration(float posDuration, float alphaDuration)
    {
        tweenPosition.duration = posDuration;
        tweenAlpha.duration = alphaDuration;
    }

    /// <summary>
    /// Reparents the popup under the UI camera before placing it. The amount uses the format
    /// "+0;-0", so 5 becomes "+5", -3 becomes "-3" and 0 becomes "+0".
    /// </summary>
    private void _Initialize(Vector3 startPosition, MstItem mstItem, int amount)
    {
        this.mstItem = mstItem;
        this.amount = amount;

        // 親切替
        transform.parent = SingletonBehaviour<UIManager>.Instance.Camera.transform;
        Util.Normalize(transform);

        // 初期位置
        SetParameter(startPosition);

        // 表示切り替え
        SwitchSprite();

        // 数字
        amountLabel.text = amount.ToString("+0;-0");

        // 画像
        if (mstItem != null)
        {
            SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mstItem.imagePath, (sprite) =>
            {
                productIcon.sprite2D = sprite;
            });
        }

        // Position
        //UIのカメラに変換
        Vector3 pos = SingletonBehaviour<UIManager>.Instance.Camera.WorldToScreenPoint(startPos);
        // Sends the start point through the UI camera's screen and world spaces, then divides x
        // and y by the UI root's lossy scale.
        pos = SingletonBehaviour<UIManager>.Instance.Camera.ScreenToWorldPoint(pos);

        GameObject root = SingletonBehaviour<UIManager>.Instance.Camera.transform.parent.gameObject;
        pos.x = pos.x / root.transform.lossyScale.x;
        pos.y = pos.y / root.transform.lossyScale.y;

        pos.z = 0;
        transform.position = pos;

        //ストアする
        TweenPosition tweenPosition = this.gameObject.GetComponent<TweenPosition>();
        // The tween's from and to act as offsets added to the placed position, so the configured
        // values stay relative to where the popup appears.
        tweenPosition.from += pos;
        tweenPosition.to += pos;
    }

    /// <summary>
    /// Takes a Vector2, so the stored start position always has a z of 0.
    /// </summary>
    protected void SetParameter(Vector2 start)
    {
        startPos = start;
    }

    /// <summary>
    /// Product and Text modes credit nothing; they only notify and destroy.
    /// </summary>
    public void FinishTweenAlpha()
    {
        switch (mode)
        {
            case Mode.Money:
                IngameController.Instance.IngameUIRoot.IncreaseMoney(this.amount);
                break;

            case Mode.ExpPoint:
                IngameController.Instance.IngameUIRoot.IncreaseExpPoint(this.amount);
                break;

            case Mode.RankPoint:
                IngameController.Instance.IngameUIRoot.IncreaseRankPoint(this.amount);
                break;
        }

        if (onFinish != null)
        {
            onFinish();
        }

        Destroy(this.gameObject);
    }
}
