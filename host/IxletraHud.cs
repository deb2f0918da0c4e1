/*
 * Builds an Ixletra level's interface out of plain objects and reports its state as text. CardFace
 * renames each card object every LateUpdate after the card it shows, so commands and the screen
 * tree can address cards by code. MakePrefabs builds the card, confirm, deck-entry, player-panel,
 * life, bird and PlayerContext prefabs once and keeps them in static fields. Hud then creates the
 * HUD under the scene canvas and gives the game's components those prefabs and new child objects
 * with Set, keyed by field name, so MakePrefabs must run before Hud. Status renders the manager,
 * robot, camera and board as lines of text ending in a character map of the grid.
 */
using System.Linq;
using System.Text;
using AlvoVio;
using AlvoVio.Ixletra;
using Photon.Pun;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// Stands in for a card's art: names the card object after the card it shows ("Card F2",
    /// "Played ?" face down, "Suggested R" for the AI's hint; codes as IxletraLevel says).
    /// </summary>
    public class CardFace : MonoBehaviour
    {
        /// <summary>
        /// This is set by MakeCard to the name the card object was created with, such as "Card",
        /// "Played", "PanelCard" or "Deck".
        /// </summary>
        public string Prefix;

        private void LateUpdate()
        {
            // Renaming happens only while the card holds a card and its Image is enabled;
            // otherwise the last name stays. LateUpdate runs after the frame's Update calls, so
            // the name follows the card they left. A face-up F2 under prefix Card becomes "Card
            // F2", and a face-down one "Card ?".
            CardUI card = GetComponent<CardUI>();
            if (card.Card && GetComponent<Image>().enabled)
            {
                name = (transform.parent && transform.parent.name == "SuggestedCardSocket" ? "Suggested" : Prefix) + " " + (card.ShowBack ? "?" : IxletraLevels.Code(card.Card));
            }
        }
    }

    public static partial class IxletraLevels
    {
        /// <summary>
        /// These are filled once by MakePrefabs and shared by every later Hud build in the same
        /// load context.
        /// </summary>
        private static CardUI _card, _playedCard, _panelCard;
        private static PlayerPanelUI _playerPanel;
        private static ConfirmPanelUI _confirm;
        private static CardAmountUI _deckEntry;
        private static Image _life;
        private static GameObject _bird, _playerContext;

        /// <summary>
        /// Each card is a 100 by 150 UI object with an Image and a LayoutElement, so layout groups
        /// can size it. CardFace receives the same prefix as the object name.
        /// </summary>
        private static CardUI MakeCard(string prefix, Transform parent)
        {
            GameObject go = UiGo(prefix, parent);
            ((RectTransform)go.transform).sizeDelta = new Vector2(100, 150);
            go.AddComponent<Image>();
            go.AddComponent<LayoutElement>();
            CardUI card = Fill(go.AddComponent<CardUI>());
            go.AddComponent<CardFace>().Prefix = prefix;
            return card;
        }

        /// <summary>
        /// The component's object is registered as a prefab, and the component is returned so it
        /// can be assigned inline.
        /// </summary>
        private static T Asset<T>(T component) where T : Component
        {
            Prefab(component.gameObject);
            return component;
        }

        /// <summary>
        /// A plain Button is wrapped in a ButtonUI, whose _button field points back at it.
        /// </summary>
        private static ButtonUI ButtonUI(string name, Transform parent, string label)
        {
            Button button = Button(name, parent, label);
            return Fill(Set(button.gameObject.AddComponent<ButtonUI>(), "_button", button));
        }

        /// <summary>
        /// The panel holds one child Text. Passing active as false creates hidden markers such as
        /// LockedIn, which the owning component can show later.
        /// </summary>
        private static GameObject Panel(string name, Transform parent, string text, bool active = true)
        {
            GameObject go = UiGo(name, parent, active);
            Text("Text", go.transform, text);
            return go;
        }

        /// <summary>
        /// The _card check makes the prefab build run once. The PlayerContext registration after
        /// the branch runs on every call, putting the prefab into whatever DefaultPool
        /// PhotonNetwork.PrefabPool currently is.
        /// </summary>
        private static void MakePrefabs()
        {
            if (_card == null)
            {
                _card = Asset(MakeCard("Card", null));
                _playedCard = Asset(MakeCard("Played", null));
                _panelCard = Asset(MakeCard("PanelCard", null));

                // The Question/Yes/No panel is reused by the quit button, the end screens, the
                // pause panel and the notification slot in Hud.
                GameObject confirm = UiGo("ConfirmPanel");
                _confirm = confirm.AddComponent<ConfirmPanelUI>();
                Set(_confirm, "_text", Text("Question", confirm.transform));
                Set(_confirm, "_confirmButton", Button("ConfirmButton", confirm.transform, "Yes"));
                Set(_confirm, "_denyButton", Button("DenyButton", confirm.transform, "No"));
                Prefab(confirm);

                // Each deck entry pairs a card named "Deck …" with an amount text, for the deck
                // panel built in Hud.
                _deckEntry = Add<CardAmountUI>("DeckEntry");
                Set(_deckEntry, "_cardUI", MakeCard("Deck", _deckEntry.transform));
                Set(_deckEntry, "_amountText", Text("Amount", _deckEntry.transform));
                Asset(_deckEntry);

                _playerPanel = Add<PlayerPanelUI>("PlayerPanel");
                Transform panel = _playerPanel.transform;
                // The player panel gets a name, a Cards row that uses the PanelCard prefab, hidden
                // lock-in and team-stop markers, a chat button and message, and a hidden chat menu
                // with Poke and Lock in buttons.
                _playerPanel.ColorBackgrounds = Blanks(5);
                Set(_playerPanel, "_nameField", Text("Name", panel));
                Set(_playerPanel, "_cardsParent", UiGo("Cards", panel).transform);
                Set(_playerPanel, "_cardPrefab", _panelCard);
                Set(_playerPanel, "_playerStopImage", Panel("LockedIn", panel, "locked in", false).AddComponent<Image>());
                Set(_playerPanel, "_groupStopImage", Panel("TeamStop", panel, "asks everyone to lock in", false).AddComponent<Image>());
                Set(_playerPanel, "_chatMenuButton", Button("ChatMenuButton", panel, "Chat"));
                Set(_playerPanel, "_chatMessageText", Panel("ChatMessage", panel, "", false));
                var chat = Add<ChatMenuUI>("ChatMenu", panel, false);
                Set(chat, "_pokeButton", ButtonUI("PokeButton", chat.transform, "Poke"));
                Set(chat, "_lockButton", ButtonUI("LockButton", chat.transform, "Lock in!"));
                Set(_playerPanel, "_chatMenuObject", chat);
                Asset(Fill(_playerPanel));

                _life = Asset(Add<Image>("Life"));
                _bird = Go("Bird");
                Prefab(_bird);
                _playerContext = Go("PlayerContext");
                // The PlayerContext object gets its network view from Scenes.View before being
                // made a prefab.
                var context = _playerContext.AddComponent<PlayerContext>();
                Set(context, "_pv", Scenes.View(_playerContext, 0, context));
                Prefab(_playerContext);
            }
            ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache["PlayerContext"] = _playerContext;
        }

        /// <summary>
        /// End screens start hidden and carry two texts, one for the host and one for other
        /// clients, plus the shared confirm prefab.
        /// </summary>
        private static T Screen<T>(string name, Transform parent, string host, string client) where T : MonoBehaviour
        {
            var screen = Add<T>(name, parent, false);
            Set(screen, "_hostText", Text("HostText", screen.transform, host));
            Set(screen, "_clientText", Text("ClientText", screen.transform, client));
            Set(screen, "_confirmPanelPrefab", _confirm);
            return Fill(screen);
        }

        private static void Hud(IxletraParts p)
        {
            // The HUD root is kept in p.Hud, because level code such as Solver adds its own panels
            // under it.
            Transform canvas = Scenes.Canvas();
            GameObject uiGo = UiGo("GameUI", canvas);
            uiGo.AddComponent<Animator>();
            GameUIManager ui = p.UI = uiGo.AddComponent<GameUIManager>();
            Transform hud = p.Hud = uiGo.transform;
            ui.PV = Scenes.View(uiGo, 3);
            Fill(Text("Timer", hud).gameObject.AddComponent<GameTimerUI>());
            var battery = Add<BatteryIndicator>("Battery", hud);
            Set(battery, "_lifePrefab", _life);
            Set(battery, "_livesParent", UiGo("Lives", battery.transform).transform);
            Set(ui, "_coinAmountText", Text("Coins", hud));
            Set(ui, "_cardsAmountText", Text("PlayedCount", hud));
            Set(ui, "_tutorialButton", Button("TutorialButton", hud, "Tutorial"));
            Set(ui, "_pauseButton", Button("PauseButton", hud, "Pause timer"));
            Set(ui, "_settingsButton", Button("SettingsButton", hud, "Settings"));
            Button quit = Button("QuitButton", hud, "Quit");
            // Quit does not act at once: a ConfirmPanelSpawner on the button receives the confirm
            // prefab, and its OnQuitButtonPressed is attached to onClick.
            Persist(quit.onClick, Set(quit.gameObject.AddComponent<ConfirmPanelSpawner>(), "_confirmPanelPrefab", _confirm), nameof(ConfirmPanelSpawner.OnQuitButtonPressed));

            var players = Add<PlayersContainerUI>("PlayersPanel", hud);
            players.gameObject.AddComponent<Animator>();
            Scenes.View(players.gameObject, 4);
            Set(players, "_playerUIPrefab", _playerPanel);
            Set(players, "_playerUIParent", UiGo("Players", players.transform).transform);
            Button("TogglePlayersButton", players.transform, "Show/hide players", players, nameof(PlayersContainerUI.TogglePanel));
            Set(ui, "_playerContainerUI", players);

            Set(ui, "_playedCardsParent", UiGo("PlayedRow", hud).transform);
            GameObject hand = UiGo("Hand", hud);
            hand.AddComponent<FanLayoutGroup>();
            Set(ui, "_cardsParent", hand.transform);
            Set(ui, "_cardPrefab", _card);
            Set(ui, "_cardPrefabSmall", _playedCard);
            // The object is named LockInButton but labelled "Lock in", so "click LockInButton" and
            // "click Lock in" both reach it through TryFind.
            Set(ui, "_readyButton", ButtonUI("LockInButton", hud, "Lock in"));
            Set(ui, "_stopGestureButton", Button("StopGestureButton", hud, "Team stop"));
            Set(ui, "_cardNotificationFrame", Panel("CardNotificationFrame", hud, "play a card", false).AddComponent<Image>());
            Set(ui, "_notificationPanelUI", _confirm);

            var deck = Add<CardsInLevelPanelUI>("DeckPanel", hud);
            Text("Header", deck.transform, "Cards in this level (coins to collect below)");
            Set(deck, "_playedCardsParent", UiGo("Cards", deck.transform).transform);
            Set(deck, "_cardPrefab", _deckEntry);
            Set(deck, "_text", Text("CoinsToCollect", deck.transform));
            Button("CloseButton", deck.transform, "OK", deck.gameObject.AddComponent<PopupMessage>(), nameof(PopupMessage.CloseMessageOnInteract));
            Set(ui, "_cardsInLevelPanelUI", deck);

            var tutorial = Add<TutorialPanelUI>("TutorialPanel", hud);
            // Each page is a Text object named Page1 to Page3. Page 2 quotes the level's minimum,
            // for example 8 cards on Level2_3.
            Set(tutorial, "_pages", new[]
            {
                "Play cards from your hand: each card turns and/or moves the robot.",
                $"Lock in once the team has played at least {p.Level.MinCards} cards; the robot then runs them in order.",
                "Collect every coin and stop on the goal before the battery runs out.",
            }.Select((text, i) => Text("Page" + (i + 1), tutorial.transform, text).transform).ToArray());
            Set(ui, "_tutorialPanel", Fill(tutorial));

            var pause = Add<PauseUIPanel>("PausePanel", hud);
            Set(pause, "_confirmPanel", _confirm);
            // The pause panel controls p.Sun and p.Birds, which Status reports as sun, shadows and
            // birds. After Fill, its shadows and animals toggles are read back and both set on.
            Set(pause, "_lights", new[] { p.Sun });
            Set(pause, "_extraAnimals", new[] { p.Birds });
            Fill(pause);
            ((Toggle)Get(pause, "_shadowsToggle")).isOn = ((Toggle)Get(pause, "_animalsToggle")).isOn = true;
            Set(ui, "_pausePanel", pause);

            Set(ui, "_winScreen", Screen<WinScreenUI>("WinScreen", hud, "Level complete! Pick what comes next.", "Level complete! The host picks what comes next.").transform);
            var scored = Screen<ScoredWinScreen>("ScoredWinScreen", hud, "Level complete!", "Level complete! The host picks what comes next.");
            Set(scored, "_cardPrefab", _playedCard);
            Set(ui, "_scoreWinScreen", scored);
            Set(ui, "_gameOverScreen", Screen<GameOverScreen>("GameOverScreen", hud, "Game over: the battery is empty.", "Game over: the host decides what comes next.").transform);
            // The reconnect panel uses Panel's default and so starts active. Fill(ui) comes after
            // every field of the manager has been set.
            Set(ui, "_reconnectPanel", Panel("ReconnectPanel", hud, "Waiting for players to reconnect"));
            Fill(ui);

            // The intro canvas is a separate root outside GameUI, with its own Canvas. Its Start
            // button calls TutorialActive with false through a persistent listener.
            GameObject tutorialCanvas = UiGo("TutorialCanvas");
            tutorialCanvas.AddComponent<Canvas>();
            tutorialCanvas.AddComponent<CanvasGroup>();
            tutorialCanvas.AddComponent<Animator>();
            var intro = tutorialCanvas.AddComponent<TutorialCanvas>();
            Set(intro, "_cutscene", p.Cutscene);
            Text("Text", tutorialCanvas.transform, "Program the robot together: play cards, lock in, and watch it run them. Press F6 or Start.");
            Engine.AddPersistentListener(Button("StartButton", tutorialCanvas.transform, "Start").onClick, intro, nameof(TutorialCanvas.TutorialActive), false);
        }

        private static string Status(IxletraParts p)
        {
            GameManager gm = p.Manager;
            Robot robot = p.Robot;
            // An empty string is returned until both the manager and the robot exist, tested with
            // Unity's bool conversion.
            if (!gm || !robot)
            {
                return "";
            }
            Vector2Int at = robot.GridPosition;
            Vector3 f = robot.transform.forward;
            // A forward vector along one axis makes x*z near zero. Mid-turn, for example (0.7, 0,
            // 0.7), the product is 0.49, so the robot is reported as turning.
            bool square = Mathf.Abs(f.x * f.z) < 0.01f;
            float time = gm.GameTime;
            // The timer shows minutes and zero-padded seconds: 125.4 seconds prints as 2:05.
            var text = new StringBuilder($"robot: cell ({at.x},{at.y}) facing {(square ? robot.Direction.ToString() : "turning")} | coins {gm.CollectedCoins}/{gm.MaxCoins} | battery {gm.BatteryLevel}/{gm.MaxBatteryLevel}"
                + $" | timer {(int)time / 60}:{(int)time % 60:00}{(gm.GamePaused ? " (paused)" : "")} | state {gm.GameState} | played {gm.PlayedCardsCount}/{gm.MinimumCardsToPlay}");
            Transform focus = (Transform)Get(p.Camera, "_focusPoint"), view = p.Camera.transform;
            // This moves from the camera along its forward vector to the ground plane y = 0. For a
            // camera at height 10 with forward.y of -0.5, it moves 20 units forward.
            Vector3 sight = view.position - view.forward * (view.position.y / view.forward.y);
            text.Append($"\ncamera: focus ({focus.position.x:0.0},{focus.position.z:0.0}) distance {Vector3.Distance(focus.position, view.position):0.0} looks at ({sight.x:0.0},{sight.z:0.0}) | night {p.Night.weight:0.00} | sun {p.Sun.intensity:0.00}"
                + $" | shadows {p.Sun.shadows} | birds {(p.Birds.activeSelf ? "on" : "off")} | fog cleared {p.Fog.Count(f => (bool)Get(f, "_taken"))}/{p.Fog.Length}");
            AIGameContext context = gm.GameContext;
            // Rows are printed by y and columns by x. Each cell starts as '#', 'G' or '.', an
            // uncollected coin overrides that with 'c', uncleared fog overrides the coin with '~',
            // and the robot overrides everything.
            for (int y = 0; y < context.Rows; y++)
            {
                text.Append("\n   ");
                for (int x = 0; x < context.Columns; x++)
                {
                    var cell = new Vector2Int(x, y);
                    char c = context.ObstaclePositions.Contains(cell) ? '#' : context.GoalPosition == cell ? 'G' : '.';
                    // Positions are compared with Unity's Vector3 ==, which treats points within a
                    // tiny distance as equal.
                    c = p.Coins.Any(coin => !coin.IsCollected && Cell(p.Level, cell) == coin.transform.position) ? 'c' : c;
                    c = p.Fog.Any(f => !(bool)Get(f, "_taken") && Cell(p.Level, cell) == f.transform.position) ? '~' : c;
                    // The numeric value of Direction picks the arrow, so values 0 to 3 map to ^,
                    // >, v and <; a turning robot shows as '*'.
                    text.Append(' ').Append(at == cell ? (square ? "^>v<"[(int)robot.Direction] : '*') : c);
                }
            }
            return text.Append("   (^>v< robot, c coin, # obstacle, G goal, ~ fog; cards: F n forward, B n back, R/L turn right/left, U u-turn)").ToString();
        }
    }
}
