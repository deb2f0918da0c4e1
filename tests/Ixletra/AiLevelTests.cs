/*
 * Drives Ixletra's AI levels through Host sessions that replay scripted clicks and waits, then
 * checks the text views from Show for AI lines, card suggestions, chapter-three scoring and the
 * design scenes. Each level test runs Begin and then appends its own script. Expected routes come
 * from the shipped JSON files in the test output's Data folder and are turned into cell strings or
 * card clicks. As a result, the assertions follow that data rather than hand-written moves. The
 * later tests call PathGenerator, PathLoader and AIGameContext directly and compare them with the
 * QuirkyCircuitsAstar solver.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using AlvoVio.Ixletra;
using Host;
using UnityEngine;
using Xunit;
using AStar = QuirkyCircuitsAstar;

namespace Tests.Ixletra
{
    /// <summary>
    /// The AI levels, chapters 3 and 4 and the level-design scenes, played from the start program;
    /// then the rules under them. The Level2 board (4x4): start (0,3) facing North, coin (2,1),
    /// obstacle (1,1), goal (3,0); Level3_1: start (3,3) facing North, coin (2,1), obstacle (1,2),
    /// goal (0,0).
    /// </summary>
    [Collection("Engine of the test process")]
    public class AiLevelTests
    {
        /// <summary>
        /// Creates and readies a room, waits seven seconds for the level buttons, picks the level,
        /// then presses StartButton and CloseButton. The test's own script therefore begins inside
        /// the level.
        /// </summary>
        private static string Begin(string level) => $"type RoomNameField R\nclick Create room\nwait 1\nclick ReadyButton\nwait 7\nclick {level}\nwait 1\nclick StartButton\nclick CloseButton\nwait 1";

        /// <summary>
        /// The session has one player, Ann. Begin and the test script run as one script, so the
        /// returned session has already played both.
        /// </summary>
        private static Session Play(string level, string script)
        {
            var session = new Session("ixletra", new[] { "Ann" });
            session.RunAll(Begin(level) + "\n" + script);
            return session;
        }

        /// <summary>
        /// Parses the whole file on each call and returns its Paths array, read from the Data
        /// folder beside the test assembly.
        /// </summary>
        private static JsonElement Paths(string file) => JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file))).RootElement.GetProperty("Paths");

        /// <summary>The shipped path from a cell and facing (N, E, S, W = 0..3) with the coin on the board or taken.</summary>
        private static JsonElement Level2Path(int x, int y, int facing, bool coinTaken) => Paths("Level2.json")[x + 4 * y + 16 * facing + 64 * (coinTaken ? 1 : 0)];

        /// <summary>
        /// Writes a path's Positions as "(x,y)" joined by single spaces, the form the game prints
        /// after "AI line: ".
        /// </summary>
        private static string Cells(JsonElement path) => string.Join(" ", path.GetProperty("Positions").EnumerateArray().Select(p => $"({p.GetProperty("X")},{p.GetProperty("Y")})"));

        /// <summary>Click commands playing a path's cards.</summary>
        private static string PlayCards(JsonElement path) => string.Join("\n", path.GetProperty("Cards").EnumerateArray().Select(card =>
        {
            // A positive ForwardPosition is a forward move, a negative one a backward move, and
            // zero means the card only turns.
            int move = card.GetProperty("ForwardPosition").GetInt32();
            // Turning cards map Rotation 0, 1 and 2 to L, R and U. For example, Rotation 1 with
            // ForwardPosition 0 becomes "click Card R", and ForwardPosition -2 becomes "click Card
            // B2".
            return "click Card " + (move > 0 ? "F" + move : move < 0 ? "B" + -move : "LRU"[card.GetProperty("Rotation").GetInt32()].ToString());
        }));

        [Fact]
        public void PathLineIsDrawnFromTheRobotsPlaceFacingAndCoinsAndLeadsToTheGoal()
        {
            Session session = Play("Level2_1", "");
            // The start entry is (0,3) facing North with the coin on the board, which is index 0 +
            // 4·3 + 16·0 + 64·0 = 12.
            Assert.Contains("AI line: " + Cells(Level2Path(0, 3, 0, false)) + "\n", session.Show(1));
            Assert.Contains("AssistantPanel\n      SpeechBubble\n        Text: \"Ik heb de beste route aangegeven", session.Show(1));
            // Trace from (0,3) facing North: R turns East, F2 reaches (2,3), L turns North, F3
            // passes the coin at (2,1) and stops at (2,0), and U leaves the robot facing South.
            // The round costs one battery.
            session.RunAll("click Card R\nclick Card F2\nclick Card L\nclick Card F3\nclick Card U\nclick LockInButton\nwait 25");
            string next = session.Show(1);
            Assert.Contains("robot: cell (2,0) facing South | coins 1/1 | battery 10/11", next);
            // The line is redrawn from the new cell and facing with the coin taken, which is index
            // 2 + 0 + 16·2 + 64 = 98.
            Assert.Contains("AI line: " + Cells(Level2Path(2, 0, 2, true)) + "\n", next);
            // Three turning cards follow the path's own cards before lock-in. The robot still
            // finishes on the goal (3,0).
            session.RunAll(PlayCards(Level2Path(2, 0, 2, true)) + "\nclick Card L\nclick Card L\nclick Card U\nclick LockInButton\nwait 25");
            string won = session.Show(1);
            Assert.Contains("robot: cell (3,0) facing West | coins 1/1 | battery 10/11", won);
            Assert.Contains("state Win", won);
            session.RunAll("click NextLevelButton\nwait 1");
            Assert.Contains("scene Level2_2", session.Show(1));
        }

        [Fact]
        public void SuggestionsStopForTheRoundAfterAnotherCardAndOnlyTheOptimalCardPlays()
        {
            Session suggest = Play("Level2_2", "");
            // At the start of Level2_2 the suggestion socket offers F3 as the next card.
            Assert.Contains("SuggestedCardSocket\n      [clickable] Suggested F3", suggest.Show(1));
            suggest.RunAll("click Card F3\nwait 1");
            Assert.Contains("SuggestedCardSocket\n      [clickable] Suggested R", suggest.Show(1));
            // F1 is not the suggested R, so suggestions disappear for the rest of the round and
            // the assistant says a suggestion was not followed.
            suggest.RunAll("click Card F1\nwait 1");
            string stopped = suggest.Show(1);
            Assert.DoesNotContain("Suggested", stopped);
            Assert.Contains("Text: \"Iemand heeft de suggestie kaart niet gevolgd.", stopped);
            // F3 took the robot to (0,0) and F1 left it there. Then R turns East, F2 reaches (2,0)
            // and L turns North, so the coin is missed.
            suggest.RunAll("click Card R\nclick Card F2\nclick Card L\nclick LockInButton\nwait 25");
            string next = suggest.Show(1);
            Assert.Contains("robot: cell (2,0) facing North | coins 0/1 | battery 10/11", next);
            // Suggestions return in the next round. Substring(11) cuts "click Card " from the
            // first command of the path from (2,0) facing North with the coin on the board (index
            // 2), leaving the card code.
            Assert.Contains("[clickable] Suggested " + PlayCards(Level2Path(2, 0, 0, false)).Split('\n')[0].Substring(11), next);

            // The first entry of the optimal file must cover the same cells as the full shipped
            // path from the start.
            JsonElement optimal = Paths("Level2_Optimal.json")[0];
            Assert.Equal(Cells(Level2Path(0, 3, 0, false)), Cells(optimal));
            // In Level2_3 a card other than the suggested one is refused: nothing counts as
            // played, F3 is still offered, and the hand keeps all 11 cards.
            Session only = Play("Level2_3", "click Card F1\nwait 1");
            string refused = only.Show(1);
            Assert.Contains("played 0/8", refused);
            Assert.Contains("[clickable] Suggested F3", refused);
            // Splitting on the marker gives one more piece than there are matches, hence the minus
            // one.
            Assert.Equal(11, refused.Split("[clickable] Card ").Length - 1);
            // After the last optimal card the assistant ends its suggestions, and a further card
            // such as U can then be played.
            only.RunAll(PlayCards(optimal) + "\nwait 1");
            Assert.Contains("Text: \"Dit is het einde van mijn suggestie berekening.\"", only.Show(1));
            only.RunAll("click Card U");
            Assert.Contains("[clickable] Card U", only.Show(1));
            only.RunAll("click LockInButton\nwait 30");
            // The robot ends on the goal with the coin, and the battery still reads 11/11.
            Assert.Contains("robot: cell (3,0) facing East | coins 1/1 | battery 11/11", only.Show(1));
        }

        [Fact]
        public void ChapterThreeRunsCardsAtOnceReplaysAfterARemovalAndScoresTheWin()
        {
            // In chapter three each card runs as soon as it is clicked. F2 and then F1 from (3,3)
            // facing North reach (3,1) and then (3,0), with no battery spent.
            Session session = Play("Level3_1", "click Card F2\nwait 4\nclick Card F1\nwait 4");
            Assert.Contains("robot: cell (3,0) facing North | coins 0/1 | battery 11/11", session.Show(1));
            // Removing the played F1 puts the robot back at the round's start (3,3) and returns F1
            // to the hand, giving ten cards. The remaining F2 then replays to (3,1).
            session.RunAll("click Played F1");
            string removed = session.Show(1);
            Assert.Contains("robot: cell (3,3) facing North", removed);
            Assert.Contains("PlayedRow\n      [clickable] Played F2\n    Hand", removed);
            Assert.Equal(10, removed.Split("[clickable] Card ").Length - 1);
            session.RunAll("wait 4");
            Assert.Contains("robot: cell (3,1) facing North | coins 0/1", session.Show(1));
            // L turns West, F3 crosses the coin at (2,1) and reaches (0,1), R turns North, and F1
            // ends on the goal (0,0).
            session.RunAll("click Card L\nwait 2\nclick Card F3\nwait 4\nclick Card R\nwait 2\nclick Card F1\nwait 5");
            string won = session.Show(1);
            Assert.Contains("robot: cell (0,0) facing North | coins 1/1 | battery 11/11", won);
            string row = "\n        [clickable] Played F2\n        [clickable] Played L\n        [clickable] Played F3\n        [clickable] Played R\n        [clickable] Played F1";
            // The played row equals the optimal row card for card, so five matches at 50 each give
            // 250.
            Assert.Contains("ScoredWinScreen\n      HostText: \"Level complete!\"\n      PlayedCardsParent" + row + "\n      OptimalCardsParent" + row + "\n      Scoretext: \"Score: 250\"", won);
        }

        /// <summary>
        /// Against the optimal F2 L F3 R F1: F2 and L match (50 each), F1+F2 make up F3 (25, and
        /// the count moves past both), then R and F1 match (50 each).
        /// </summary>
        [Fact]
        public void ChapterThreeScoresMatchesCombinationsAndMisses()
        {
            // The robot still reaches (0,0): F1 and then F2 cover the three cells west of (3,1)
            // that F3 would. Only the score differs.
            Session session = Play("Level3_1", "click Card F2\nwait 3\nclick Card L\nwait 2\nclick Card F1\nwait 2\nclick Card F2\nwait 3\nclick Card R\nwait 2\nclick Card F1\nwait 5");
            Assert.Contains("Scoretext: \"Score: 225\"", session.Show(1));
        }

        [Fact]
        public void ChapterThreeCardRemovedWhileTheRobotRunsItReplaysFromTheRoundsStart()
        {
            // F3 is removed 0.2 s into its run, so the round replays from (3,3) with only F2 and
            // stops at (3,1). The second pass removes F3 at 0.6 s with the same result.
            Session session = Play("Level3_1", "click Card F2\nwait 3\nclick Card F3\nwait 0.2\nclick Played F3\nwait 3");
            Assert.Contains("robot: cell (3,1) facing North", session.Show(1));
            session.RunAll("click Card F3\nwait 0.6\nclick Played F3\nwait 3");
            Assert.Contains("robot: cell (3,1) facing North", session.Show(1));
        }

        [Fact]
        public void DesignScenesWriteTheShippedFilesAndDrawTheSolversLine()
        {
            // Each run gets its own GUID-named folder under the temp path. The files are read back
            // from the folder above Assets.
            string data = Path.Combine(Path.GetTempPath(), "design-" + Guid.NewGuid().ToString("N"), "Assets");
            var calc = new Session("PathCalc_Level2", new[] { "Ann" }, data);
            // Before any calculation neither file exists, and the scene shows its two GUI buttons.
            Assert.Contains("Level2.json: not written | Level2_Optimal.json: not written\n[gui button] Calculate All paths\n[gui button] Calculate optimal path", calc.Show(1));
            calc.RunAll("click Calculate All paths\nwait 8\nclick Calculate optimal path\nwait 1");
            foreach (string file in new[] { "Level2.json", "Level2_Optimal.json" })
            {
                // Each generated file must match the shipped copy text for text.
                Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)), File.ReadAllText(Path.Combine(Path.GetDirectoryName(data), file)));
            }

            var test = new Session("PathTest_Level2", new[] { "Ann" });
            test.RunAll("mouse 0");
            // Rows print from y = 0 down to y = 3, so the goal G at (3,0) is top right and the
            // start S at (0,3) is bottom left.
            Assert.Contains("board:\n    . . . G\n    . # c .\n    . . . .\n    S . . .\nsolver line: (0,3) (0,3) (2,3) (2,3) (2,0) (2,0) (3,0)", test.Show(1));
            test.RunAll("mouse 1");
            // With mouse 1 the line leaves column 2 at (2,2) instead of climbing to (2,0). Only
            // its beginning is compared.
            Assert.Contains("solver line: (0,3) (0,3) (2,3) (2,3) (2,2) (2,2)   (", test.Show(1));
        }

        /// <summary>
        /// Every entry of the generated file sits at IndexFormula's place (x fastest, then y, facing,
        /// coin mask; bit i set: coin i taken, as the loader's mask has it), starts on its cell and
        /// plays, by the solver's moves, through the coin if it is on the board to the goal.
        /// </summary>
        [Fact]
        public void PathFileIndexAndCoinMaskAreTheLoadersLayout()
        {
            // Strides are 1 for x, the width for y, width·height for facing, and
            // width·height·facings for the mask. With x 2, y 1, facing 3 and mask 5 on a 5 by 4
            // board with 4 facings, that gives 2 + 1·5 + 3·20 + 5·80 = 467. The last argument does
            // not enter the sum.
            Assert.Equal(2 + 5 + 60 + 400, PathGenerator.IndexFormula(2, 1, 3, 5, 5, 4, 4, 8));
            // Bit i is set where entry i is false: [true, false, true] gives 2, and a single true
            // gives 0.
            Assert.Equal(2, PathLoader.CoinTakenArrayToInt(new[] { true, false, true }));
            Assert.Equal(0, PathLoader.CoinTakenArrayToInt(new[] { true }));
            JsonElement paths = Paths("Level2.json");
            // 4 columns · 4 rows · 4 facings · 2 coin states = 128 entries.
            Assert.Equal(128, paths.GetArrayLength());
            var board = new AStar.GameContext(4, 4, new(), new() { new AStar.Position(1, 1) }, new(), new AStar.Position(0, 3), AStar.Enums.Direction.North, new AStar.Position(3, 0));
            for (int i = 0; i < 128; i++)
            {
                // This is the index read backwards: i = 98 gives x 2, y 0, facing 98 / 16 % 4 = 2
                // and mask 1.
                int x = i % 4, y = i / 4 % 4, mask = i / 64;
                JsonElement[] cells = paths[i].GetProperty("Positions").EnumerateArray().ToArray();
                // The obstacle cell (1,1) has no path, so its entries hold no positions.
                if (x == 1 && y == 1)
                {
                    Assert.Empty(cells);
                    continue;
                }
                var status = new AStar.GizmoStatus(new AStar.Position(x, y), (AStar.Enums.Direction)(i / 16 % 4));
                // Mask 1 means the coin is already taken, so that path need not pass it.
                bool coin = mask == 1;
                int step = 0;
                Assert.Equal((x, y), (cells[0].GetProperty("X").GetInt32(), cells[0].GetProperty("Y").GetInt32()));
                foreach (JsonElement card in paths[i].GetProperty("Cards").EnumerateArray())
                {
                    var next = board.MoveGizmo(status, new AStar.Card((AStar.Enums.Rotation)card.GetProperty("Rotation").GetInt32(), card.GetProperty("ForwardPosition").GetInt32()));
                    // The coin counts if a move ends on (2,1) or passes over it, as F3 up column 2
                    // does.
                    coin |= next.PositionGizmo.Equals(new AStar.Position(2, 1)) || status.PositionGizmo.GetPositionsInBetween(next.PositionGizmo).Contains(new AStar.Position(2, 1));
                    status = next;
                    // Positions holds the start cell and then one cell per card, so it is one
                    // entry longer than Cards.
                    JsonElement cell = cells[++step];
                    Assert.Equal((status.PositionGizmo.X, status.PositionGizmo.Y), (cell.GetProperty("X").GetInt32(), cell.GetProperty("Y").GetInt32()));
                }
                // Every path must hold the coin and end on the goal (3,0). The message names the
                // failing index.
                Assert.True(coin && status.PositionGizmo.Equals(board.GoalPosition), $"path {i}");
            }
        }

        [Fact]
        public void OptimalPathBatteryFindsTheSegmentOfThePlayedCount()
        {
            var loader = new PathLoader();
            // With no optimal paths loaded, the lookup gives -1.
            Assert.Equal(-1, loader.GetOptimalPathBattery(0));
            string card = "{\"Rotation\":3,\"ForwardPosition\":1}";
            string segment(int cards) => "{\"Cards\":[" + string.Join(",", Enumerable.Repeat(card, cards)) + "],\"Positions\":[]}";
            // The optimal paths become two segments of four and three cards, seven cards in all.
            Kit.Set(loader, "_AllOptimalPaths", new AllPaths("{\"Paths\":[" + segment(4) + "," + segment(3) + "],\"XMax\":4,\"YMax\":4,\"DirMax\":4,\"CoinMax\":4}"));
            // Played counts 0 to 3 fall in segment 0, and 4 to 6 in segment 1. A count of 7 is
            // past both and gives -1.
            Assert.Equal(new[] { 0, 0, 1, 1, -1 }, new[] { 0, 3, 4, 6, 7 }.Select(loader.GetOptimalPathBattery));
            // With segments of four and three cards, GetOptimalPathOfCards yields three.
            Assert.Equal(3, loader.GetOptimalPathOfCards().Count);
        }

        [Fact]
        public void CardsConvertBothWaysAndTheSolversDeckAddsUpTheSameCards()
        {
            Card Make(string code, int id)
            {
                Card card = IxletraLevels.CardAsset(code);
                // Each deck card is a copy of the asset with its own ID, so the identity checks
                // below tell deck cards apart from assets.
                card = UnityEngine.Object.Instantiate(card);
                card.ID = id;
                return card;
            }
            Card[] deck = { Make("F1", 0), Make("F2", 1), Make("F3", 2), Make("B1", 3), Make("B2", 4), Make("R", 5), Make("L", 6), Make("U", 7) };
            var manager = new GameManager();
            Kit.Set(manager, "_allCards", deck);
            // The static _instance field is set by reflection, so code reaching GameManager's
            // instance sees this deck.
            typeof(GameManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, manager);
            var context = ScriptableObject.CreateInstance<AIGameContext>();
            foreach (Card card in deck)
            {
                AStar.Card solver = context.ConvertCard(card);
                // Converting back must return the very same deck object, not an equal copy.
                Assert.Same(card, context.ConvertCard(solver));
            }
            Assert.Equal(new AStar.Card(AStar.Enums.Rotation.NoRotation, -2), context.ConvertCard(deck[4]));
            Assert.Equal(new AStar.Card(AStar.Enums.Rotation.Uturn, 0), context.ConvertCard(deck[7]));
            // ML1 is not in the deck but still converts, to a card with no move and no turn.
            Assert.Equal(new AStar.Card(AStar.Enums.Rotation.NoRotation, 0), context.ConvertCard(IxletraLevels.CardAsset("ML1")));
            // No deck card has no move and no turn, so a new game card is built with move 0,
            // Forward and no rotation.
            Card unknown = context.ConvertCard(new AStar.Card(AStar.Enums.Rotation.NoRotation, 0));
            Assert.DoesNotContain(unknown, deck);
            Assert.Equal((0, Direction.Forward, Rotation.None), (unknown.MoveAmount, unknown.Direction, unknown.Rotation));

            // F1 appears twice in the container, with 2 and 3 copies, and Init adds them into one
            // solver entry of 5.
            Kit.Set(context, "_cardsContainer", new[] { ("F1", 2), ("R", 1), ("F1", 3) }.Select(e => new CardDeckContainer { Card = IxletraLevels.CardAsset(e.Item1), CardAmount = e.Item2 }).ToArray());
            // Init gets empty coin and obstacle lists, so only the deck matters here.
            Kit.Set(context, "_coinGridPositions", new Vector2Int[0]);
            Kit.Set(context, "_obstaclePositions", new Vector2Int[0]);
            context.Init();
            Assert.Equal(5, context.GameContext.Cards[new AStar.Card(AStar.Enums.Rotation.NoRotation, 1)]);
            Assert.Equal(1, context.GameContext.Cards[new AStar.Card(AStar.Enums.Rotation.Right, 0)]);
        }
    }
}
