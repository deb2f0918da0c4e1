/*
 * Loads two precomputed tables from text assets on Start, each parsed by its own coroutine: the
 * full start-state table from PathGenerator and the segment list from PathGeneratorOptimal.
 * Full-table lookups turn the coin array into a bit mask and rebuild the slot with
 * PathGenerator.IndexFormula, using the sizes read from the file. Segment lookups index by battery
 * life or take the last segment. Each getter returns null, or -1, until its table has finished
 * loading.
 */
using QuirkyCircuitsAstar;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
	public class PathLoader : MonoBehaviour
	{
		[SerializeField] public TextAsset _paths = null;

		[SerializeField]
		private AllPaths _allPaths = new AllPaths();

		public bool IsPathLoaded { get { return _allPaths.IsLoaded; } }

		[SerializeField]
		private AllPaths _AllOptimalPaths = new AllPaths();
		public bool IsOptimalPathLoaded { get { return _AllOptimalPaths.IsLoaded; } }
		public int AllOptimalPathsCount { get { return _AllOptimalPaths.Paths.Count; } }

		public TextAsset _optimalPath = null;
		private GridContext _grid;

		void Start()
		{
			// An unassigned asset leaves that table unloaded, so its getters keep returning null.
			if (_paths != null)
				StartCoroutine(_allPaths.LoadJson(_paths.text));

			if (_optimalPath != null)
				StartCoroutine(_AllOptimalPaths.LoadJson(_optimalPath.text));

			// Needs GameManager.Instance to exist by the time Start runs.
			_grid = GameManager.Instance.Grid;
		}

		/// <summary>
		/// coins[i] true means coin i is still on the board, as AISolver passes it; converted to
		/// the same bit layout the generator used.
		/// </summary>
		public List<Position> GetPathOfPositions(int startPosX, int startPosY, QuirkyCircuitsAstar.Enums.Direction direction, bool[] coins)
		{
			if (_allPaths.IsLoaded)
			{
				int coinInt = CoinTakenArrayToInt(coins);

				// The direction must be 0 to DirMax-1 and the mask below CoinMax. Otherwise the
				// index points at another start state, or past the list, where the indexer throws.
				var index = PathGenerator.IndexFormula(startPosX, startPosY, (int)direction, coinInt, _allPaths.XMax, _allPaths.YMax, _allPaths.DirMax, _allPaths.CoinMax);

				// Slots for obstacle cells hold the generator's empty placeholder entry.
				var path = _allPaths.Paths[index];
				return path.Positions;
			}

			return null;
		}

		public List<Position> GetOptimalPathOfPositions(int batteryLife)
		{
			if (_AllOptimalPaths.IsLoaded)
			{
				// batteryLife is used directly as a segment index, so it must be 0 to Count-1, or
				// the list indexer throws.
				return _AllOptimalPaths.Paths[batteryLife].Positions;
			}
			return null;
		}

		/// <summary>
		/// gets last path
		/// </summary>
		public List<Position> GetOptimalPathOfPositions()
		{
			if (_AllOptimalPaths.IsLoaded)
			{
				return _AllOptimalPaths.Paths[_AllOptimalPaths.Paths.Count - 1].Positions;
			}
			return null;
		}

		public List<QuirkyCircuitsAstar.Card> GetPathOfCards(int startPosX, int startPosY, QuirkyCircuitsAstar.Enums.Direction direction, bool[] coins)
		{
			if (_allPaths.IsLoaded)
			{
				int coinInt = CoinTakenArrayToInt(coins);

				var index = PathGenerator.IndexFormula(startPosX, startPosY, (int)direction, coinInt, _allPaths.XMax, _allPaths.YMax, _allPaths.DirMax, _allPaths.CoinMax);

				var path = _allPaths.Paths[index];
				return path.Cards;
			}

			return null;
		}

		public List<QuirkyCircuitsAstar.Card> GetOptimalPathOfCards(int batteryLife)
		{
			if (_AllOptimalPaths.IsLoaded)
			{
				return _AllOptimalPaths.Paths[batteryLife].Cards;
			}
			return null;
		}

		/// <summary>
		/// gets last path
		/// </summary>
		public List<QuirkyCircuitsAstar.Card> GetOptimalPathOfCards()
		{
			if (_AllOptimalPaths.IsLoaded)
			{
				return _AllOptimalPaths.Paths[_AllOptimalPaths.Paths.Count - 1].Cards;
			}
			return null;
		}

		/// <summary>
		/// Finds the segment that holds card number totalCardPlayed, counted from 0. With segments
		/// of 3, 4 and 2 cards, 5 is not below 3 but is below 7, so it returns 1. It returns -1
		/// when the table is not loaded or totalCardPlayed is 9 or more.
		/// </summary>
		public int GetOptimalPathBattery(int totalCardPlayed)
		{
			if (_AllOptimalPaths.IsLoaded)
			{
				int batteryLevel = 0;
				int totalCardCounter = 0;
				for (int i = 0; i < _AllOptimalPaths.Paths.Count; i++)
				{
					totalCardCounter += _AllOptimalPaths.Paths[i].Cards.Count;
					if (totalCardPlayed < totalCardCounter)
					{
						return batteryLevel;
					}
					batteryLevel++;
				}
			}

			return -1;
		}

		/// <summary>
		/// Sets bit i for each coin that is no longer on the board (coins[i] false), which is the
		/// generator's "coin i taken" bit, e.g. {true,false,true} gives 2.
		/// </summary>
		public static int CoinTakenArrayToInt(bool[] coins)
		{
			int result = 0;

			for (int i = 0; i < coins.Length; i++)
			{
				if (!coins[i])
				{
					result += (int)Mathf.Pow(2, i);
				}
			}

			return result;
		}
	}
}
