using System;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using AlvoVio;
using static Host.Kit;

namespace Host
{
    /// <summary>
    /// The app's scene list, in build order, each scene built from the real classes with their
    /// fields set as the editor would. Both games have the same list; the game decides which scene
    /// the waiting room starts (NetworkManager.GameScene).
    /// </summary>
    public static partial class Scenes
    {
        public const string IxletraGameScene = "LevelSelect";
        public const string TuringGameScene = "GameScene_Turing";

        private static string _game;

        public static void Register(string game)
        {
            _game = game;
            Scene("Lobby", Lobby);
            Scene("WaitingRoom", WaitingRoom);
            RegisterIxletra();
            RegisterTuring();
            RegisterLevelDesign();
        }

        /// <summary>
        /// The Ixletra level select and levels (IxletraScenes.cs).
        /// </summary>
        static partial void RegisterIxletra();

        /// <summary>
        /// GameScene_Turing (TuringScene.cs).
        /// </summary>
        static partial void RegisterTuring();

        /// <summary>
        /// The level-design scenes with PathCalcTest and PathTest (LevelDesignScenes.cs).
        /// </summary>
        static partial void RegisterLevelDesign();

        private static void Scene(string name, Action build)
        {
            Engine.RegisterScene(name, () =>
            {
                Client.StatusLines.Clear();
                build();
            });
        }

        /// <summary>
        /// A canvas root with an event system, as every scene's UI has.
        /// </summary>
        public static Transform Canvas(string name = "Canvas")
        {
            GameObject canvas = UiGo(name);
            canvas.AddComponent<Canvas>();
            Go("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            return canvas.transform;
        }

        /// <summary>
        /// A scene view with the ID the scene gives it on every client, observing the components.
        /// </summary>
        public static PhotonView View(GameObject go, int viewID, params Component[] observed)
        {
            PhotonView view = go.AddComponent<PhotonView>();
            view.ViewID = viewID;
            view.ObservedComponents.AddRange(observed);
            return view;
        }

        private static void Lobby()
        {
            Set(Go("NetworkManager").AddComponent<NetworkManager>(), "_gameScene", _game == "turing" ? TuringGameScene : IxletraGameScene);
            Transform canvas = Canvas();
            var ui = Add<LobbyUIManager>("LobbyUI", canvas);
            var lobby = Add<Lobby>("Lobby", canvas);

            Transform aiPanel = UiGo("RoomOptionsPanel", canvas, false).transform;
            var aiOptions = Add<AIGameRoomOptions>("AIGameRoomOptions", aiPanel, false);
            Set(aiOptions, "_roomNameField", InputField("RoomNameField", aiOptions.transform, aiOptions, nameof(AIGameRoomOptions.OnRoomnameChanged)));
            Button("CreateRoomButton", aiOptions.transform, "Create room", ui, nameof(LobbyUIManager.OnCreateRoomButton));

            Transform turingPanel = UiGo("TuringRoomOptionsPanel", canvas, false).transform;
            var turingOptions = Add<TuringRoomOptions>("TuringRoomOptions", turingPanel, false);
            Set(turingOptions, "_roomNameField", InputField("RoomNameField", turingOptions.transform, turingOptions, nameof(TuringRoomOptions.OnRoomnameChanged)));
            Set(turingOptions, "_roundTimeField", Text("RoundTime", turingOptions.transform));
            Set(turingOptions, "_roundTimeSlider", Slider("RoundTimeSlider", turingOptions.transform, 60, 900, 300, turingOptions, nameof(TuringRoomOptions.OnRoundTimeChanged)));
            Set(turingOptions, "_amounfOfPlayersField", Text("Players", turingOptions.transform));
            Set(turingOptions, "_amounfOfPlayersSlider", Slider("PlayersSlider", turingOptions.transform, 4, 8, 4, turingOptions, nameof(TuringRoomOptions.OnAmounfOfPlayersChanged)));
            var moderator = Add<Toggle>("ModeratorPlaysToggle", turingOptions.transform);
            moderator.isOn = true;
            Persist(moderator.onValueChanged, turingOptions, nameof(TuringRoomOptions.OnModeratorToggleChange));
            Set(turingOptions, "_moderatorToggle", moderator);
            Button("CreateRoomButton", turingOptions.transform, "Create room", ui, nameof(LobbyUIManager.OnCreateRoomButton));

            ui.VubAIRoomOptionsUI = aiOptions;
            ui.TuringRoomOptionsUI = turingOptions;
            ui.ErrorMessage = Text("ErrorMessage", canvas);
            Set(ui, "_noRoomsText", Text("NoRoomsText", canvas, "No rooms yet"));

            Set(lobby, "_roomListParent", UiGo("RoomList", canvas).transform);
            Set(lobby, "_roomListingPrefab", RoomListingPrefab());
        }

        private static RoomListing _roomListingPrefab;

        private static RoomListing RoomListingPrefab()
        {
            if (_roomListingPrefab == null)
            {
                Button row = Button("RoomListing", null);
                _roomListingPrefab = row.gameObject.AddComponent<RoomListing>();
                Set(_roomListingPrefab, "_nameField", Text("Name", row.transform));
                Set(_roomListingPrefab, "_playercountField", Text("PlayerCount", row.transform));
                Set(_roomListingPrefab, "_button", row);
                Prefab(row.gameObject);
            }
            return _roomListingPrefab;
        }

        public static TMP_InputField InputField(string name, Transform parent, UnityEngine.Object target, string onChanged)
        {
            var field = Add<TMP_InputField>(name, parent);
            Persist(field.onValueChanged, target, onChanged);
            return field;
        }

        public static Slider Slider(string name, Transform parent, float min, float max, float value, UnityEngine.Object target, string onChanged)
        {
            var slider = Add<Slider>(name, parent);
            slider.wholeNumbers = true;
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            Persist(slider.onValueChanged, target, onChanged);
            return slider;
        }

        private static void WaitingRoom()
        {
            Transform canvas = Canvas();
            var room = Add<WaitingRoom>("WaitingRoom", canvas);
            Set(room, "_pv", View(room.gameObject, 1, room));
            Set(room, "_playeroverviewParent", UiGo("PlayerList", canvas).transform);
            Set(room, "_playerPanelPrefab", PlayerPanelPrefab());
            GameObject waiting = UiGo("WaitingForPlayersPanel", canvas);
            Text("Header", waiting.transform, "Waiting for players");
            Set(room, "_waitingForPlayersPanel", waiting);
            Set(room, "_waitingPanelPlayerCount", Text("PlayerCount", waiting.transform));
            Set(room, "_headerText", Text("Header", canvas));
            Set(room, "_timerText", Text("Timer", canvas));
            Button ready = Button("ReadyButton", canvas, null, room, nameof(AlvoVio.WaitingRoom.SetReady));
            Set(room, "_readybuttonText", Text("Label", ready.transform, "Gereed"));
            Set(room, "_readyButton", ready);
            Set(room, "_forceStartButton", Button("ForceStartButton", canvas, "Force start", room, nameof(AlvoVio.WaitingRoom.ForceStart), false));
            Button("LeaveButton", canvas, "Leave", room, nameof(AlvoVio.WaitingRoom.LeaveRoom));
        }

        private static GameObject _playerPanelPrefab;

        private static GameObject PlayerPanelPrefab()
        {
            if (_playerPanelPrefab == null)
            {
                GameObject panel = UiGo("PlayerPanel");
                ((RectTransform)panel.transform).sizeDelta = new Vector2(400, 50);
                var playerPanel = panel.AddComponent<WaitingroomPlayerPanel>();
                Set(playerPanel, "_nameField", Text("Name", panel.transform));
                Set(playerPanel, "_readyIndication", Text("Ready", panel.transform, "ready").gameObject);
                Prefab(panel);
                _playerPanelPrefab = panel;
            }
            return _playerPanelPrefab;
        }
    }
}
