/*
 * Describes a serializable costume pattern campaign: IsCampaign checks the inclusive period, and
 * LineupMstIds turns the comma-separated id string into integers on first use and caches them.
 */
using System;

[Serializable]
public class EvtCostumePatternLineup
{
    public GameTime startAt;
    public GameTime endAt;
    public string costumePatternIds;
    private int[] lineupMstIds;

    public bool IsCampaign
    {
        get
        {
            var now = GameTime.Now;
            return startAt <= now && now <= endAt;
        }
    }

    public int[] LineupMstIds
    {
        get
        {
            if (lineupMstIds == null)
            {
                // "3,7,12" gives {3, 7, 12}; once cached, later changes to costumePatternIds are
                // not seen.
                string[] splitStrings = costumePatternIds.Split(',');
                lineupMstIds = new int[splitStrings.Length];
                for (int i = 0; i < splitStrings.Length; ++i)
                {
                    lineupMstIds[i] = int.Parse(splitStrings[i]);
                }
            }

            return lineupMstIds;
        }
    }
}
