/*
 * Global, mutable weights read by ExtendedGizmoStatus's heuristics; a change affects every later
 * evaluation of every state.
 */
namespace QuirkyCircuitsAstar
{
    public static class HeuristicParameters
    {
        public static float CardWorth = 10;
        public static float CoinProximityWorth = 100;
        public static float GoalDistanceMultiplier = 5;
        public static bool CoinFaceDir = false;
        public static float CoinFaceDirWorth = 1.25f;
        /// <summary>
        /// This tile is compared with each coin's X and Y; the preferred-coin terms apply only
        /// while PreferedCoinMultiplier is positive.
        /// </summary>
        public static int PreferedCoinX = 1;
        public static int PreferedCoinY = 1;
        public static int PreferedCoinMultiplier = 5;

        public static int DistanceFromStartPoint = 1;
        public static int DistanceFromStartPointModifier = 10;
        public static bool PreferSameTile = false;

        public static bool UseHeuristicV2 = false;
        public static int CollectedCoinMultiplier = 1;

    }
}
