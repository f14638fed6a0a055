/// <summary>
/// Pairs a prize id with a slot machine id and a costume pattern id.
/// </summary>
public class EvtSlotMachinePrize
{
    public int id;
    public int evtSlotMachineId;
    public int mstCostumePatternId;
}
