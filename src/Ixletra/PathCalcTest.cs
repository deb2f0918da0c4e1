/*
 * Debug screen for the path solver. Two on-screen buttons copy the inspector's heuristic settings
 * into the shared static HeuristicParameters, initialise the AI game context, and start either the
 * all-paths search or the optimal-path search as a coroutine. PathEntry holds one route as a list
 * of cards and a list of grid positions, and can be built from JSON.
 */
using QuirkyCircuitsAstar;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// Unity adds a PathGeneratorOptimal when this component is added.
    /// </summary>
    [RequireComponent(typeof(PathGeneratorOptimal))]
    public class PathCalcTest : MonoBehaviour
    {
        [SerializeField]
        private AIGameContext _aiGameContext;

        [SerializeField]
        private List<PathEntry> _paths;

        [SerializeField]
        private double _length = 0.2;

        [SerializeField]
        private double _lengthSecondTry = 5;

        [SerializeField]
        private int _minCardLength = 7;

        [SerializeField]
        private bool _preferSameTile;

        [SerializeField]
        private bool _useHeuristicV2;

        [SerializeField]
        private int _cardWorth = 10;

        [SerializeField]
        private int _CoinProximityWorth = 100;
        [SerializeField]
        private int _GoalDistanceMultiplier = 5;
        [SerializeField]
        private int _preferedCoinX = 1;
        [SerializeField]
        private int _preferedCoinY = 1;
        [SerializeField]
        private int _preferedCoinMultiplier = 1;

        [SerializeField]
        private int _distanceFromStartPoint = 1;
        [SerializeField]
        private int _distanceFromStartPointModifier = 1;

        [SerializeField]
        private int _collectedCoinMultiplier = 1;

        /// <summary>
        /// Overwrites the inspector's _paths list with the result passed in.
        /// </summary>
        private void PathsCallback(List<PathEntry> paths)
        {
            _paths = paths;
        }
        private void OnGUI()
        {
            if (GUI.Button(new Rect(50, 50, 250, 100), "Calculate All paths"))
            {
                Debug.Log("Clicked the button with text");
                // These are static settings, so every search started after a click uses them, not
                // just this one.
                HeuristicParameters.CardWorth = _cardWorth;
                HeuristicParameters.CoinProximityWorth = _CoinProximityWorth;
                HeuristicParameters.GoalDistanceMultiplier = _GoalDistanceMultiplier;
                HeuristicParameters.PreferedCoinX = _preferedCoinX;
                HeuristicParameters.PreferedCoinY = _preferedCoinY;
                HeuristicParameters.PreferedCoinMultiplier = _preferedCoinMultiplier;
                HeuristicParameters.DistanceFromStartPoint = _distanceFromStartPoint;
                HeuristicParameters.DistanceFromStartPointModifier = _distanceFromStartPointModifier;
                HeuristicParameters.PreferSameTile = _preferSameTile;
                HeuristicParameters.UseHeuristicV2 = _useHeuristicV2;
                HeuristicParameters.CollectedCoinMultiplier = _collectedCoinMultiplier;


                // The context is initialised again on every click, before the search starts.
                _aiGameContext.Init();
                // The time limit comes from _length. _lengthSecondTry is passed as a second one,
                // which CalculateAllPaths leaves unused: a route shorter than _minCardLength cards is
                // searched again with that card count as its bound. The callback argument is null,
                // so _paths is not filled from here.
                StartCoroutine(PathGenerator.CalculateAllPaths(_aiGameContext, TimeSpan.FromSeconds(_length), null, TimeSpan.FromSeconds(_lengthSecondTry), _minCardLength));
            }
            if (GUI.Button(new Rect(300, 50, 200, 100), "Calculate optimal path"))
            {
                // Same settings copy as the first button, so both searches run with identical
                // heuristics.
                HeuristicParameters.CardWorth = _cardWorth;
                HeuristicParameters.CoinProximityWorth = _CoinProximityWorth;
                HeuristicParameters.GoalDistanceMultiplier = _GoalDistanceMultiplier;
                HeuristicParameters.PreferedCoinX = _preferedCoinX;
                HeuristicParameters.PreferedCoinY = _preferedCoinY;
                HeuristicParameters.PreferedCoinMultiplier = _preferedCoinMultiplier;
                HeuristicParameters.DistanceFromStartPoint = _distanceFromStartPoint;
                HeuristicParameters.DistanceFromStartPointModifier = _distanceFromStartPointModifier;
                HeuristicParameters.PreferSameTile = _preferSameTile;
                HeuristicParameters.UseHeuristicV2 = _useHeuristicV2;
                HeuristicParameters.CollectedCoinMultiplier = _collectedCoinMultiplier;


                _aiGameContext.Init();
                // Started with only the time limit in _length.
                StartCoroutine(PathGeneratorOptimal.Instance.CalculateOptimalPath(_aiGameContext, TimeSpan.FromSeconds(_length)));
            }
        }
    }


    /// <summary>
    /// Serializable so that a route's cards and positions appear in the inspector through
    /// PathCalcTest._paths.
    /// </summary>
    [Serializable]
    public class PathEntry
    {
        public List<QuirkyCircuitsAstar.Card> Cards;
        public List<QuirkyCircuitsAstar.Position> Positions;

        public PathEntry()
        {
            Cards = new List<QuirkyCircuitsAstar.Card>();
            Positions = new List<QuirkyCircuitsAstar.Position>();
        }

        /// <summary>
        /// Expects "Cards" and "Positions" arrays. Each card gives "Rotation" as an integer enum
        /// value and "ForwardPosition", and each position gives "X" and "Y".
        /// </summary>
        public PathEntry(JSONObject jsonObject)
        {
            var cards = jsonObject["Cards"].AsArray;
            Cards = new List<QuirkyCircuitsAstar.Card>(cards.Count);
            for (int i = 0; i < cards.Count; i++)
            {
                // The rotation integer is cast straight to the enum, so it must match the enum's
                // numeric values.
                Cards.Add(new QuirkyCircuitsAstar.Card((QuirkyCircuitsAstar.Enums.Rotation)cards[i]["Rotation"].AsInt, cards[i]["ForwardPosition"].AsInt));
            }
            var jPositions = jsonObject["Positions"].AsArray;
            Positions = new List<QuirkyCircuitsAstar.Position>(jPositions.Count);
            for (int i = 0; i < jPositions.Count; i++)
            {
                Positions.Add(new QuirkyCircuitsAstar.Position(jPositions[i]["X"].AsInt, jPositions[i]["Y"].AsInt));
            }
        }
    }
}
