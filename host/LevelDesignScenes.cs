using System;
using System.IO;
using System.Linq;
using System.Text;
using AlvoVio.Ixletra;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using static Host.Kit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// PathCalc_NAME (PathCalcTest: all paths and the optimal path of the AIGameContext NAME to
        /// JSON beside the data folder) and PathTest_NAME (PathTest: the board and the solver's
        /// line), for each AI board of the levels. Started with --game PathCalc_NAME (or
        /// PathTest_NAME), the app opens that scene at once, as the editor's Play would.
        /// </summary>
        static partial void RegisterLevelDesign()
        {
            foreach (IxletraLevel level in IxletraLevels.All.Where(l => l.Paths != null).GroupBy(l => l.Paths).Select(g => g.First()))
            {
                foreach (string tool in new[] { "PathCalc", "PathTest" })
                {
                    string name = tool + "_" + level.Paths;
                    Scene(name, () => LevelDesign(level, tool == "PathCalc"));
                    if (string.Equals(name, _game, StringComparison.OrdinalIgnoreCase))
                    {
                        UnityAction<UnityEngine.SceneManagement.Scene, LoadSceneMode> open = null;
                        open = (scene, mode) =>
                        {
                            SceneManager.sceneLoaded -= open;
                            SceneManager.LoadScene(name);
                        };
                        SceneManager.sceneLoaded += open;
                    }
                }
            }
        }

        private static GameObject[] _boardPrefabs;

        private static void LevelDesign(IxletraLevel level, bool calc)
        {
            AIGameContext context = IxletraLevels.Context(level);
            if (calc)
            {
                Set(Go("PathCalc").AddComponent<PathCalcTest>(), "_aiGameContext", context);
                string folder = Path.GetDirectoryName(Path.GetFullPath(Application.dataPath));
                Client.StatusLines.Add(() => string.Join(" | ", new[] { ".json", "_Optimal.json" }.Select(end => Path.Combine(folder, context.name + end))
                    .Select(file => $"{Path.GetFileName(file)}: " + (File.Exists(file) ? $"{new FileInfo(file).Length} bytes" : "not written"))));
                return;
            }
            GameObject gridGo = Go("Grid");
            Grid grid = gridGo.AddComponent<Grid>();
            grid.cellSize = new Vector3(level.CellSize, 1, level.CellSize);
            // PathTest takes the grid from GameManager.Instance; this one runs no game.
            GameObject managerGo = Go("GameManager");
            var manager = managerGo.AddComponent<GameManager>();
            manager.enabled = false;
            manager.Grid = Set(gridGo.AddComponent<GridContext>(), "_grid", grid);
            manager.GameContext = context;

            var test = Go("PathTest").AddComponent<PathTest>();
            test.OVERRIDEDATA = false;
            Set(test, "_AIGameContext", context);
            LineRenderer line = Go("SolverLine").AddComponent<LineRenderer>();
            Set(test, "_lineRenderer", line);
            _boardPrefabs ??= new[] { "Obstacle", "Pickup", "Tile", "End", "Start" }.Select(name =>
            {
                GameObject go = Go(name);
                Prefab(go);
                return go;
            }).ToArray();
            foreach (GameObject prefab in _boardPrefabs)
            {
                Set(test, "_" + char.ToLowerInvariant(prefab.name[0]) + prefab.name.Substring(1) + "Prefab", prefab);
            }
            Client.StatusLines.Add(() => Board(test.transform, level) + "\nsolver line: " + IxletraLevels.Cells(line, level.CellSize)
                + "   (left click: solve within the time limit, right click: solve to the search depth)");
        }

        /// <summary>The board PathTest laid out: S start, c pickup, # obstacle, G end, . tile.</summary>
        private static string Board(Transform field, IxletraLevel level)
        {
            var text = new StringBuilder("board:");
            for (int y = 0; y < level.Rows; y++)
            {
                text.Append("\n   ");
                for (int x = 0; x < level.Columns; x++)
                {
                    var at = new Vector3(x * level.CellSize, 0, -y * level.CellSize);
                    char c = ' ';
                    foreach (Transform child in field)
                    {
                        if (Vector3.Distance(child.position, at) < 0.1f)
                        {
                            char mark = child.name.StartsWith("Start") ? 'S' : child.name.StartsWith("Pickup") ? 'c' : child.name.StartsWith("Obstacle") ? '#' : child.name.StartsWith("End") ? 'G' : '.';
                            c = c == ' ' || c == '.' ? mark : c;
                        }
                    }
                    text.Append(' ').Append(c);
                }
            }
            return text.ToString();
        }
    }
}
