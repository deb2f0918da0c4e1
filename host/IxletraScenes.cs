using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AlvoVio.Ixletra;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.StandIn;
using static Host.Kit;
using AStar = QuirkyCircuitsAstar;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterIxletra()
        {
            Scene(IxletraGameScene, IxletraLevels.LevelSelect);
            foreach (IxletraLevel level in IxletraLevels.All)
            {
                // foreach gives each pass its own variable, so each scene lambda builds its own
                // level.
                Scene(level.Name, () => IxletraLevels.Build(level));
            }
        }
    }

    /// <summary>
    /// One Ixletra level scene: its scripts, its AIGameContext data and its chapter flags. Cells are
    /// (x, y) with y counting down from the top row; cards are codes: an optional turn R, L or U and
    /// an optional move F n or B n ("F2", "R", "RF1"); a deck is "F1x2 F3 R L".
    /// </summary>
    public class IxletraLevel
    {
        public string Name;
        public Type Manager = typeof(GameManager);
        public Type Script;     // a LevelBase subclass, or null
        public int Columns = 5, Rows = 5, CellSize = 2;
        public Vector2Int Start, Goal;
        public AStar.Enums.Direction Facing = AStar.Enums.Direction.North;
        public Vector2Int[] Coins = { }, Obstacles = { }, Fog = { };
        public string Deck;
        /// <summary>The AIGameContext's name, which its paths files take (Data/NAME.json, Data/NAME_Optimal.json); null: the level's name.</summary>
        public string Paths;
        public bool LastInChapter, ReturnSameCards;
        public int Battery = 11, MinCards = 5;
        public float Timer = 30;
        /// <summary>Sets up what the level's own scripts need (AI solver, assistant, chapter 3 fields).</summary>
        public Action<IxletraParts> Extra;
    }

    /// <summary>The objects of a built level, for IxletraLevel.Extra and the status lines.</summary>
    public class IxletraParts
    {
        public IxletraLevel Level;
        public GameManager Manager;
        public LevelBase Script;
        public AIGameContext Context;
        public GameUIManager UI;
        public Transform Hud, Board;
        public Robot Robot;
        public Coin[] Coins;
        public FogTile[] Fog;
        public CameraController Camera;
        public Volume Night;
        public Light Sun;
        public GameObject Cutscene, Birds;
    }

    /// <summary>
    /// The Ixletra level select and level scenes, all levels from one builder.
    /// </summary>
    public static partial class IxletraLevels
    {
        /// <summary>
        /// Level1_1 is won in one round by F3 (stops at the rock, first coin), R, F3 (through the
        /// fog), L, F3 (second coin, stops at the edge on the goal).
        /// </summary>
        public static readonly List<IxletraLevel> All = new List<IxletraLevel>
        {
            new IxletraLevel
            {
                Name = "Level1_1", Script = typeof(Level1_1), LastInChapter = true,
                Start = new Vector2Int(0, 4), Goal = new Vector2Int(3, 0),
                Coins = new[] { new Vector2Int(0, 2), new Vector2Int(3, 1) },
                Obstacles = new[] { new Vector2Int(0, 1) },
                Fog = new[] { new Vector2Int(1, 2), new Vector2Int(2, 2), new Vector2Int(3, 2), new Vector2Int(4, 2) },
                Deck = "F1x2 F2x2 F3x3 B1 R L U",
            },
        };

        static IxletraLevels()
        {
            // All's initializer runs before this body, so Level1_1 stays first and AddLevels
            // appends. With no implementing declaration, the partial call does nothing.
            AddLevels(All);
        }

        /// <summary>Levels added after Level1_1 in build order (Level2_1 …), from a file of their own.</summary>
        static partial void AddLevels(List<IxletraLevel> levels);

        public static void LevelSelect()
        {
            Transform canvas = Scenes.Canvas();
            var manager = Add<LevelSelectionManager>("LevelSelectionManager", canvas);
            Set(manager, "_levelPrefix", "Level");
            Set(manager, "_pv", Scenes.View(manager.gameObject, 1));
            GameObject host = UiGo("HostPanel", canvas);
            Text("Header", host.transform, "Choose a level");
            foreach (IxletraLevel level in All)
            {
                // Substring(5) drops "Level", the _levelPrefix set above, so "Level1_1" sends
                // "1_1". Every level name needs at least five characters, or this throws.
                Engine.AddPersistentListener(Button(level.Name, host.transform, level.Name).onClick, manager, nameof(LevelSelectionManager.OnLevelButtonClick), level.Name.Substring(5));
            }
            GameObject wait = UiGo("WaitForHostPanel", canvas);
            Text("Header", wait.transform, "Waiting for the host to choose a level");
            Set(manager, "_hostPanel", host);
            Set(manager, "_waitForHostPanel", wait);
            Button("ExitButton", canvas, "Leave room", manager, nameof(LevelSelectionManager.OnExitButton));
        }

        /// <summary>
        /// Order matters. Prefabs come before Hud, and the manager before World, which sets its
        /// _robotToControl. Cutscene and World come before Hud, which needs Sun and Birds. Extra
        /// runs last so it sees every part, HUD included.
        /// </summary>
        public static IxletraParts Build(IxletraLevel level)
        {
            MakePrefabs();
            var p = new IxletraParts { Level = level };
            GameObject managerGo = Go("GameManager");
            // level.Manager must derive from GameManager, or the cast throws.
            p.Manager = (GameManager)managerGo.AddComponent(level.Manager);
            Set(p.Manager, "_pv", Scenes.View(managerGo, 1, p.Manager));
            GameObject cutscene = p.Cutscene = Go("Cutscene", null, false);
            GameObject script = Go("Level");
            // With no Script, p.Script stays null, but SkipCutscene is still added.
            p.Script = level.Script == null ? null : (LevelBase)script.AddComponent(level.Script);
            Set(script.AddComponent<SkipCutscene>(), "_cutscene", cutscene);
            var events = Go("EventManager").AddComponent<EventManager>();
            Set(events, "_pv", Scenes.View(events.gameObject, 2));

            GameObject gridGo = Go("Grid");
            Grid grid = gridGo.AddComponent<Grid>();
            // The cell size matches Cell(): cell (x, y) sits at (x·CellSize, 0, −y·CellSize).
            grid.cellSize = new Vector3(level.CellSize, 1, level.CellSize);
            p.Manager.Grid = Set(gridGo.AddComponent<GridContext>(), "_grid", grid);
            p.Manager.GameContext = p.Context = Context(level);
            p.Manager.IsLastLevelInChapter = level.LastInChapter;
            p.Manager.ReturnSameCards = level.ReturnSameCards;
            Set(p.Manager, "_maxBatteryLevel", level.Battery);
            Set(p.Manager, "_minimumCardsToPlay", level.MinCards);
            Set(p.Manager, "_timerMax", level.Timer);

            World(p);
            Hud(p);
            level.Extra?.Invoke(p);
            Client.StatusLines.Add(() => Status(p));
            return p;
        }

        internal static AIGameContext Context(IxletraLevel level)
        {
            var context = ScriptableObject.CreateInstance<AIGameContext>();
            context.name = level.Paths ?? level.Name;
            Set(context, "_columns", level.Columns);
            Set(context, "_rows", level.Rows);
            Set(context, "_coinGridPositions", level.Coins);
            Set(context, "_obstaclePositions", level.Obstacles);
            Set(context, "_startDirection", level.Facing);
            Set(context, "_startPosition", level.Start);
            Set(context, "_goalPosition", level.Goal);
            // "F1x2 F3 R L" gives F1 twice, then F3, R and L once each. A non-number after x
            // throws FormatException.
            Set(context, "_cardsContainer", level.Deck.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(entry =>
            {
                string[] parts = entry.Split('x');
                return new CardDeckContainer { Card = CardAsset(parts[0]), CardAmount = parts.Length > 1 ? int.Parse(parts[1]) : 1 };
            }).ToArray());
            return context;
        }

        /// <summary>
        /// One asset per code, so repeated codes share a Card instance.
        /// </summary>
        private static readonly Dictionary<string, Card> _cardAssets = new Dictionary<string, Card>();

        /// <summary>The card asset of a code ("RF1": turn right, then forward 1).</summary>
        public static Card CardAsset(string code)
        {
            if (!_cardAssets.TryGetValue(code, out Card card))
            {
                // A code the pattern rejects still yields a cached card with no turn, forward,
                // move 0. "F" alone also moves 0, and ML and MR move left and right.
                Match m = Regex.Match(code, "^([RLU]?)(F|B|ML|MR)?([0-9]*)$");
                card = ScriptableObject.CreateInstance<Card>();
                card.name = code;
                card.Rotation = m.Groups[1].Value switch { "R" => Rotation.Cw, "L" => Rotation.Ccw, "U" => Rotation.UTurn, _ => Rotation.None };
                card.Direction = m.Groups[2].Value switch { "B" => Direction.Backward, "ML" => Direction.Left, "MR" => Direction.Right, _ => Direction.Forward };
                card.MoveAmount = m.Groups[3].Length > 0 ? int.Parse(m.Groups[3].Value) : 0;
                card.UIImage = Blanks(5);
                card.BackUIImage = Blanks(5);
                _cardAssets[code] = card;
            }
            return card;
        }

        public static string Code(Card card)
        {
            string turn = card.Rotation switch { Rotation.Cw => "R", Rotation.Ccw => "L", Rotation.UTurn => "U", _ => "" };
            // Reverses CardAsset for moves above 0, indexing by Direction's value, which needs
            // Forward, Left, Right, Backward as 0 to 3. Moves of 0 drop the letter: "RF0" comes
            // back as "R", and a blank card as "".
            return turn + (card.MoveAmount > 0 ? new[] { "F", "ML", "MR", "B" }[(int)card.Direction] + card.MoveAmount : "");
        }

        private static Sprite[] Blanks(int count)
        {
            return Enumerable.Range(0, count).Select(_ => Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        }

        private static Vector3 Cell(IxletraLevel level, Vector2Int cell)
        {
            // y counts down from the top row, so z is negative. With CellSize 2, cell (3,1) sits
            // at (6, 0, −2).
            return new Vector3(cell.x * level.CellSize, 0, -cell.y * level.CellSize);
        }

        /// <summary>A trigger box on a cell, half a cell wide, standing on the ground.</summary>
        private static GameObject OnCell(string name, Transform parent, IxletraLevel level, Vector2Int cell, bool trigger)
        {
            // Names carry the cell ("Coin 0,2"), so click and show can tell cells apart.
            GameObject go = Go($"{name} {cell.x},{cell.y}", parent);
            go.transform.position = Cell(level, cell);
            var box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 0.5f, 0);
            box.isTrigger = trigger;
            return go;
        }

        private static void World(IxletraParts p)
        {
            IxletraLevel level = p.Level;
            int cs = level.CellSize;
            // The centre of the board: 5 columns and 5 rows of size 2 give (4, 0, −4).
            Vector3 centre = new Vector3((level.Columns - 1) * cs / 2f, 0, -(level.Rows - 1) * cs / 2f);
            p.Board = Go("Board").transform;
            GameObject ground = Go("Ground", p.Board);
            ground.tag = "Ground";
            ground.transform.position = centre;
            var groundBox = ground.AddComponent<BoxCollider>();
            groundBox.center = new Vector3(0, -0.5f, 0);
            // The box spans y −1 to 0, so its top is the ground plane. It reaches half a cell past
            // the outer cell centres: 10 by 10 for 5×5 of size 2.
            groundBox.size = new Vector3(level.Columns * cs, 1, level.Rows * cs);
            foreach (Vector2Int cell in level.Obstacles)
            {
                Go($"Obstacle {cell.x},{cell.y}", p.Board).transform.position = Cell(level, cell);
            }
            p.Coins = level.Coins.Select((cell, i) =>
            {
                GameObject go = OnCell("Coin", p.Board, level, cell, true);
                Go("Model", go.transform);
                var coin = go.AddComponent<Coin>();
                coin.DespawnDelay = 1;
                // Scenes.View numbers in a level are 1 manager, 2 events, 3 GameUI, 4 players
                // panel, 5 robot, 10+i coins and 100+i fog. Past 90 coins, the coin numbers would
                // reach the fog's.
                Scenes.View(go, 10 + i, coin);
                return coin;
            }).ToArray();
            GameObject goal = OnCell("Goal", p.Board, level, level.Goal, true);
            goal.AddComponent<Goal>();
            Text("GoalLabel", goal.transform, "Goal").gameObject.AddComponent<Text3DBillboard>();
            p.Fog = level.Fog.Select((cell, i) =>
            {
                GameObject go = OnCell("Fog", p.Board, level, cell, true);
                var fog = go.AddComponent<FogTile>();
                Set(fog, "_disableObject", Go("Cloud", go.transform));
                Scenes.View(go, 100 + i, fog);
                return fog;
            }).ToArray();

            Transform group = Go("RobotGroup").transform;
            GameObject robotGo = OnCell("Robot", group, level, level.Start, false);
            robotGo.name = "Robot";
            var agent = robotGo.AddComponent<NavMeshAgent>();
            p.Robot = robotGo.AddComponent<Robot>();
            Set(p.Robot, "_animators", new[] { robotGo.AddComponent<Animator>() });
            Set(p.Robot, "_navMeshAgent", agent);
            Set(p.Robot, "_audioSource", robotGo.AddComponent<AudioSource>());
            Scenes.View(robotGo, 5, p.Robot, robotGo.AddComponent<PhotonTransformView>());
            Set(p.Manager, "_robotToControl", p.Robot);
            GameObject followerGo = Go("Follower", group);
            followerGo.AddComponent<NavMeshAgent>();
            var follower = followerGo.AddComponent<AIFollower>();
            Set(follower, "_leader", agent);
            Set(follower, "_animator", followerGo.AddComponent<Animator>());
            Set(follower, "_walkingParticle", Go("Dust", followerGo.transform).AddComponent<ParticleSystem>());
            Set(follower, "_offsetFromLeader", new Vector3(-0.5f, 0, 0.5f));
            followerGo.AddComponent<ObjectGrounding>();

            GameObject cameraGo = Go("MainCamera");
            cameraGo.tag = "MainCamera";
            // The camera sits 9 up and 6 toward −z from the centre and looks at the focus object.
            cameraGo.transform.position = centre + new Vector3(0, 9, -6);
            var camera = cameraGo.AddComponent<Camera>();
            cameraGo.AddComponent<Volume>();
            // Two Volumes sit on the camera; only the second is kept as p.Night, starting at
            // weight 0.
            p.Night = cameraGo.AddComponent<Volume>();
            p.Night.weight = 0;
            cameraGo.AddComponent<Animator>();
            Transform focus = Go("CameraFocus").transform;
            focus.position = centre;
            cameraGo.transform.LookAt(focus);
            p.Camera = cameraGo.AddComponent<CameraController>();
            Set(p.Camera, "_camera", camera);
            Set(p.Camera, "_focusPoint", focus);
            // The bounds span the cell centres: x 0 to 8 and y −8 to 0 for 5×5 of size 2, the z
            // range Cell() gives.
            Set(p.Camera, "_bounds", new Rect(0, -(level.Rows - 1) * cs, (level.Columns - 1) * cs, (level.Rows - 1) * cs));

            p.Sun = Go("Sun").AddComponent<Light>();
            // Soft shadows match the pause panel's shadows toggle, which starts on.
            p.Sun.shadows = LightShadows.Soft;
            var dayNight = Go("DayNightCycle").AddComponent<DayNightCycleManager>();
            Set(dayNight, "_mainLight", p.Sun);
            Set(dayNight, "_camera", camera);
            Set(dayNight, "_firefliesParticles", Go("Fireflies", dayNight.transform).AddComponent<ParticleSystem>());
            GameObject sound = Go("SoundManager");
            Set(sound.AddComponent<SoundManager>(), "_buttonSource", sound.AddComponent<AudioSource>());
            p.Birds = Go("Birds");
            Set(p.Birds.AddComponent<SpawnRandomBirds>(), "_birdPrefab", _bird);
        }
    }
}
