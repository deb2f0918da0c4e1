/*
 * Builds one route to the goal position as a chain of time-limited A* searches. Each search starts
 * from the state the previous one ended on, with that state's position, direction and remaining
 * coins. Each segment is stored in order as one PathEntry. The loop stops when a segment ends on
 * the goal or after 1001 searches, then saves the segments as JSON. The first instance to wake is
 * exposed through Instance.
 */
using QuirkyCircuitsAstar;
using QuirkyCircuitsAstar.PathFinders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AlvoVio.Ixletra
{
	public class PathGeneratorOptimal : MonoBehaviour
	{

		private AStar _aStarSolver;
		private AIGameContext _aiGameContext;
		private List<ExtendedGizmoStatus> _OptimalPath = new List<ExtendedGizmoStatus>();

		private static PathGeneratorOptimal _instance;
		public static PathGeneratorOptimal Instance { get { return _instance; } }

		public void Awake()
		{
			// The first Awake wins; later instances leave Instance unchanged.
			if (Instance == null)
			{
				_instance = this;
			}
		}

		private Stack<ExtendedGizmoStatus> CalculatePath(GameContext gameContext, TimeSpan maxTime)
		{
			_aStarSolver = new AStar(gameContext);
			_aStarSolver.ComputePath(maxTime, status => { return status.GetMoonMonsterHeuristic(); });
			return _aStarSolver.GetPathOfStatuses();
		}

		public IEnumerator CalculateOptimalPath(AIGameContext context, TimeSpan maxTime)
		{
			_aiGameContext = context;

			var goalPosition = context.GameContext.GoalPosition;
			var orig = context.GameContext;

			List<PathEntry> pathEntries = new List<PathEntry>();
			AllPaths allPaths = new AllPaths();
			allPaths.XMax = orig.Columns;
			allPaths.YMax = orig.Rows;
			// These sizes are stored for the file only; PathLoader reads this list by segment
			// position, not by IndexFormula.
			allPaths.DirMax = 4;
			allPaths.CoinMax = 4;

			ExtendedGizmoStatus[] currEntry = null;

			int maxTries = 1000;
			int counter = -1;
			do
			{
				counter++;

				// Skipped on the first pass, so the first search starts from the context's own
				// start state.
				if (currEntry != null && currEntry.Length > 0)
				{
					orig.InitialGizmoStatus.PositionGizmo = currEntry[currEntry.Length - 1].GizmoStatus.PositionGizmo;
					orig.InitialGizmoStatus.DirectionGizmo = currEntry[currEntry.Length - 1].GizmoStatus.DirectionGizmo;
					orig.Coins = currEntry[currEntry.Length - 1].CoinsToBeCollected;
				}

				currEntry = CalculatePath(orig, maxTime).ToArray();


				var pathEntry = new PathEntry();
				// Reads from the solver left by the CalculatePath call just above, so it must come
				// after that call.
				pathEntry.Cards = _aStarSolver.GetPathOfCards();
				pathEntry.Positions = _aStarSolver.GetPathOfPositions();
				pathEntries.Add(pathEntry);
				allPaths.Paths.Add(pathEntry);

				if (counter % 10 == 0)
				{
					Debug.Log($"Spend {counter} loops");
				}

				// The array's last element counts as the segment's end; unless it sits on the
				// goal, the next pass starts from it.
				if (goalPosition == currEntry[currEntry.Length - 1].GizmoStatus.PositionGizmo)
				{
					break;
				}

				yield return new WaitForEndOfFrame();
			}
			while (counter < maxTries);

			Debug.Log("Calculated optimal path");
			CreateFile(JsonUtility.ToJson(allPaths));
		}

		private void CreateFile(string file)
		{
			File.WriteAllText(Path.GetFullPath(Path.Combine(Path.GetFullPath(Application.dataPath), "../")) + _aiGameContext.name + "_Optimal.json", file);
		}
	}
}
