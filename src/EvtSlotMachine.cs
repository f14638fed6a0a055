/*
 * Holds a slot machine event and its prizes; the static IsActive checks Evt.Instance for a machine
 * whose inclusive period contains GameTime.Now, and FindPrize looks prizes up by id.
 */
using System.Collections.Generic;

public class EvtSlotMachine
{
    public int id;
    public string name;
    public int price;
    public int chargeMax;
    public GameTime startAt;
    public GameTime endAt;
    public string bannerImagePath;
    public List<EvtSlotMachinePrize> evtSlotMachinePrizes;

    public static bool IsActive()
    {
        EvtSlotMachine slotMachine = Evt.Instance.evtSlotMachine;
        return slotMachine != null && slotMachine.IsEnable();
    }

    public bool IsEnable()
    {
        return startAt <= GameTime.Now && GameTime.Now <= endAt;
    }

    public EvtSlotMachinePrize FindPrize( int prizeId )
    {
        // Returns null when no prize has that id.
        return evtSlotMachinePrizes.Find( p => p.id == prizeId );
    }
}
