/*
 * Holds configuration values from master data: fixed prices for various actions, tutor hour
 * thresholds with their prices, and rarity lists per rank.
 */
using System.Collections.Generic;

public class MstConfig
{
    public struct Prices
    {
        public int avatarClarify;
        public int recoverVisitPoint;
        public int kioskDestroy;
        public int proposalCancel;
        public int manipulateTrait;
        public int fianceCandidates;
        public int princessOrderRecoverPrice;
        public int obstacleRemoveCost;
    }
    /// <summary>
    /// Three hour thresholds with three prices, paired by their lower, middle and high names.
    /// </summary>
    public struct TutorPrices
    {
        public int lowerHour;
        public int middleHour;
        public int highHour;
        public int lowerPrice;
        public int middlePrice;
        public int highPrice;
    }
    /// <summary>
    /// Pairs one rank with a list of rarity values.
    /// </summary>
    public struct RankCostumeRarity
    {
        public int rank;
        public List<int> rarity;
    }

    public MstConfig.Prices prices;
    public MstConfig.TutorPrices tutorPrices;
    public List<MstConfig.RankCostumeRarity> rankCostumeRarities;
}
