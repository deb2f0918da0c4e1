using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoVio.Ixletra;
using UnityEngine;
using static Host.Kit;
using AStar = QuirkyCircuitsAstar;

namespace Host
{
    /// <summary>
    /// The levels after Level1_1: the AI assistant levels of chapter 2 (one board, "Level2", with
    /// the paths files the PathCalc_Level2 scene generates, shipped in Data/), chapter 3 (cards run
    /// at once, scored against Level3_1_Optimal.json) and chapter 4 (Level4_1 resets each round and
    /// gives the same cards back; Level4_2 is Level_4_B).
    /// </summary>
    public static partial class IxletraLevels
    {
        static partial void AddLevels(List<IxletraLevel> levels)
        {
            levels.Add(Level2("Level2_1", typeof(Level2_1)));
            levels.Add(Level2("Level2_2", typeof(Level2_2)));
            IxletraLevel last = Level2("Level2_3", typeof(Level2_3), true);
            last.LastInChapter = true;
            last.MinCards = 8;
            levels.Add(last);
            levels.Add(new IxletraLevel
            {
                Name = "Level3_1", Manager = typeof(GameManager_Chapter3), Paths = "Level3_1", LastInChapter = true, Columns = 4, Rows = 4,
                Start = new Vector2Int(3, 3), Goal = new Vector2Int(0, 0),
                Coins = new[] { new Vector2Int(2, 1) }, Obstacles = new[] { new Vector2Int(1, 2) },
                Deck = "F1x2 F2x2 F3 B1 Rx2 Lx2 U",
                Extra = p =>
                {
                    Set(p.Manager, "_aiSolver", Solver(p, true));
                    Set(p.Manager, "_waitingForRobotToStopMessage", Panel("WaitingForRobotPanel", p.Hud, "Waiting for the robot to stop", false));
                },
            });
            levels.Add(new IxletraLevel
            {
                Name = "Level4_1", Script = typeof(Level4_1), ReturnSameCards = true,
                Start = new Vector2Int(0, 4), Goal = new Vector2Int(4, 0),
                Coins = new[] { new Vector2Int(0, 2), new Vector2Int(2, 0) }, Obstacles = new[] { new Vector2Int(2, 2) },
                Deck = "F1x2 F2x2 F3x3 B1 R L U",
            });
            levels.Add(new IxletraLevel
            {
                Name = "Level4_2", Script = typeof(Level_4_B), LastInChapter = true,
                Start = new Vector2Int(4, 4), Facing = AStar.Enums.Direction.West, Goal = new Vector2Int(3, 0),
                Coins = new[] { new Vector2Int(1, 4), new Vector2Int(1, 1) }, Obstacles = new[] { new Vector2Int(2, 2), new Vector2Int(3, 1) },
                Fog = new[] { new Vector2Int(1, 2), new Vector2Int(1, 3) },
                Deck = "F1x2 F2x2 F3x3 B1 Rx2 L U", MinCards = 6,
            });
        }

        /// <summary>
        /// A chapter 2 level on the shared 4x4 AI board. The optimal-path mode takes the hints from
        /// Level2_Optimal.json by the count of cards played, not from the robot's place: Level2_3,
        /// where only the suggested card plays, takes its one segment (8 cards) in one round.
        /// </summary>
        private static IxletraLevel Level2(string name, Type script, bool optimal = false)
        {
            return new IxletraLevel
            {
                Name = name, Script = script, Paths = "Level2", Columns = 4, Rows = 4,
                Start = new Vector2Int(0, 3), Goal = new Vector2Int(3, 0),
                Coins = new[] { new Vector2Int(2, 1) }, Obstacles = new[] { new Vector2Int(1, 1) },
                Deck = "F1x2 F2x2 F3 B1 Rx2 Lx2 U",
                Extra = p => Set(p.Script, "_aiSolver", Solver(p, optimal)),
            };
        }

        /// <summary>The level's shipped paths file, or null.</summary>
        private static TextAsset DataFile(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Data", name);
            return File.Exists(path) ? new TextAsset(File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// The AI solver with its path loader, ground line and assistant; the line's cells are a
        /// status line of the levels whose script draws it.
        /// </summary>
        private static AISolver Solver(IxletraParts p, bool optimal)
        {
            GameObject go = Go("AISolver");
            var loader = go.AddComponent<PathLoader>();
            loader._paths = DataFile(p.Level.Paths + ".json");
            loader._optimalPath = DataFile(p.Level.Paths + "_Optimal.json");
            GameObject lineGo = Go("PathLine");
            LineRenderer line = lineGo.AddComponent<LineRenderer>();
            var assistant = Add<AIAssistantUI>("AssistantPanel", p.Hud, false);
            GameObject bubble = UiGo("SpeechBubble", assistant.transform);
            Set(assistant, "_speechBubbleObject", bubble);
            Set(assistant, "_speechBubbleText", Text("Text", bubble.transform));
            var solver = go.AddComponent<AISolver>();
            Set(solver, "_lineRenderer", lineGo.AddComponent<LineRendererGroundDrawer>());
            Set(solver, "_assistant", assistant);
            Set(solver, "_robot", p.Robot);
            Set(solver, "_pathLoader", loader);
            Set(solver, "_coins", p.Coins);
            Set(solver, "_getPathFromOptimalPaths", optimal);
            if (p.Script != null)
            {
                Client.StatusLines.Add(() => "AI line: " + Cells(line, p.Level.CellSize));
            }
            return solver;
        }

        /// <summary>The cells a line passes, "(x,y) (x,y) …".</summary>
        public static string Cells(LineRenderer line, int cellSize)
        {
            return line.positionCount == 0 ? "none" : string.Join(" ", Enumerable.Range(0, line.positionCount)
                .Select(i => line.GetPosition(i)).Select(v => $"({Mathf.RoundToInt(v.x / cellSize)},{Mathf.RoundToInt(-v.z / cellSize)})"));
        }
    }
}
