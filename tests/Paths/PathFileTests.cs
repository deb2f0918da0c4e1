using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvoVio.Ixletra;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Card = AlvoVio.Ixletra.Card;

namespace Tests.Paths
{
    /// <summary>
    /// The level tools' code run directly on the engine stand-in of the test process.
    /// </summary>
    [Collection("Engine of the test process")]
    public class PathFileTests
    {
        static Card GameCard(int move, Direction direction, AlvoVio.Ixletra.Rotation rotation)
        {
            // Cards are ScriptableObjects, so they come from CreateInstance rather than a
            // constructor, and their ID and PlayerID stay at the default values.
            Card card = ScriptableObject.CreateInstance<Card>();
            card.MoveAmount = move;
            card.Direction = direction;
            card.Rotation = rotation;
            return card;
        }

        // 3 columns by 2 rows: a coin at (2,0), an obstacle at (1,1), the goal at (2,1).
        static AIGameContext TinyLevel()
        {
            AIGameContext context = ScriptableObject.CreateInstance<AIGameContext>();
            context.name = "Tiny";
            // Kit.Set writes the named fields directly, so the level needs no asset.
            Kit.Set(context, "_columns", 3);
            Kit.Set(context, "_rows", 2);
            Kit.Set(context, "_coinGridPositions", new[] { new Vector2Int(2, 0) });
            Kit.Set(context, "_obstaclePositions", new[] { new Vector2Int(1, 1) });
            Kit.Set(context, "_goalPosition", new Vector2Int(2, 1));
            // The deck holds four forward-one cards, two clockwise turns and one counterclockwise
            // turn.
            Kit.Set(context, "_cardsContainer", new[]
            {
                new CardDeckContainer { Card = GameCard(1, Direction.Forward, AlvoVio.Ixletra.Rotation.None), CardAmount = 4 },
                new CardDeckContainer { Card = GameCard(0, Direction.Forward, AlvoVio.Ixletra.Rotation.Cw), CardAmount = 2 },
                new CardDeckContainer { Card = GameCard(0, Direction.Forward, AlvoVio.Ixletra.Rotation.Ccw), CardAmount = 1 },
            });
            return context;
        }

        [Fact]
        public void AllPathsFileReadsBackThroughThePathLoader()
        {
            // A fresh temporary folder for each run keeps a file left by an earlier run from
            // satisfying the File.Exists check below.
            Engine.DataPath = Path.Combine(Path.GetTempPath(), "paths-" + Guid.NewGuid().ToString("N"), "Assets");
            AIGameContext level = TinyLevel();
            level.Init();
            List<PathEntry> generated = null;
            // CalculateAllPaths is an enumerator, so pumping MoveNext until it ends runs the
            // generation synchronously, and the callback stores the resulting list.
            IEnumerator run = PathGenerator.CalculateAllPaths(level, TimeSpan.FromSeconds(5), paths => generated = paths, default, 1);
            while (run.MoveNext()) { }

            // The file is named after the level and written in the parent folder of DataPath,
            // beside Assets.
            string file = Path.Combine(Path.GetDirectoryName(Engine.DataPath), "Tiny.json");
            Assert.True(File.Exists(file));
            // The expected 48 entries are 3 × 2 cells, times 4 facings, times 2 states of the
            // single coin.
            Assert.Equal(3 * 2 * 4 * 2, generated.Count);

            // Loading takes frames, so the test assigns the JSON as a TextAsset and steps the
            // engine five times before checking IsPathLoaded.
            var loader = new GameObject("Paths").AddComponent<PathLoader>();
            loader._paths = new TextAsset(File.ReadAllText(file));
            for (int i = 0; i < 5; i++)
            {
                Engine.Step();
            }
            Assert.True(loader.IsPathLoaded);

            // From (0,1) facing North with the coin on the board: up, right, right (taking the
            // coin), then down to the goal.
            List<QuirkyCircuitsAstar.Card> cards = loader.GetPathOfCards(0, 1, QuirkyCircuitsAstar.Enums.Direction.North, new[] { true });
            // The bool array holds one flag per coin, and true means the coin is still on the
            // board.
            List<QuirkyCircuitsAstar.Position> positions = loader.GetPathOfPositions(0, 1, QuirkyCircuitsAstar.Enums.Direction.North, new[] { true });
            Assert.Equal(new QuirkyCircuitsAstar.Position(0, 1), positions[0]);
            Assert.Equal(new QuirkyCircuitsAstar.Position(2, 1), positions.Last());
            Assert.Contains(new QuirkyCircuitsAstar.Position(2, 0), positions);
            // The positions include the start cell, so they outnumber the cards by one.
            Assert.Equal(positions.Count, cards.Count + 1);

            // With the coin taken, from (2,0) facing South the goal is one step away.
            Assert.Equal(new[] { new QuirkyCircuitsAstar.Card(QuirkyCircuitsAstar.Enums.Rotation.NoRotation, 1) },
                loader.GetPathOfCards(2, 0, QuirkyCircuitsAstar.Enums.Direction.South, new[] { false }));
        }

        [Fact]
        public void GameDataAndCardsSurviveTheirSerialization()
        {
            // Every field gets a non-default value, so a field that serialization drops would fail
            // the comparison.
            var data = new GameData { GameState = GameState.ExecuteCardsPhase, BatteryLevel = 7, GameTimer = 12.5f, CollectedCoins = 2, PlayedCardsCount = 4, TotalPlayedCardsCount = 9, GamePaused = true, RobotReachedDestination = true };
            data.PlayerCoins[0] = 1;
            data.PlayerCoins[1] = 3;
            var back = (GameData)GameData.Deserialize(GameData.Serialize(data));
            Assert.Equal((data.GameState, data.BatteryLevel, data.GameTimer, data.CollectedCoins, data.PlayedCardsCount, data.TotalPlayedCardsCount, data.GamePaused, data.RobotReachedDestination),
                (back.GameState, back.BatteryLevel, back.GameTimer, back.CollectedCoins, back.PlayedCardsCount, back.TotalPlayedCardsCount, back.GamePaused, back.RobotReachedDestination));
            Assert.Equal(data.PlayerCoins, back.PlayerCoins);

            Card card = GameCard(2, Direction.Backward, AlvoVio.Ixletra.Rotation.UTurn);
            card.ID = 5;
            card.PlayerID = 1;
            // The card round trip also carries ID and PlayerID, not only the move, direction and
            // rotation.
            var copy = (Card)Card.Deserialize(Card.Serialize(card));
            Assert.Equal((2, Direction.Backward, AlvoVio.Ixletra.Rotation.UTurn, 5, 1), (copy.MoveAmount, copy.Direction, copy.Rotation, copy.ID, copy.PlayerID));
        }
    }
}
