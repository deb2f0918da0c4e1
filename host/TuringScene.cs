/*
 * Builds the Turing game scene out of code for the host, with no scene asset. The first build
 * makes the prefabs and placeholder card decks, and static fields keep them. Each Build then wires
 * up a GameManager, the GameUIManager with its panels and a debug card gallery, giving every
 * component the objects its serialized fields expect. Sprites hold only a name, and TuringStatus
 * reads those names back to turn what the screen shows as pictures into text lines.
 * MakeTuringPrefabs must run before anything uses a prefab. Inside it, the background card prefab
 * and the rank panel must exist before the player row that uses them.
 */
using System.Collections.Generic;
using AlvoVio;
using AlvoVio.Turing;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Links the Turing scene name to Build, so loading that scene runs Build to create its
        /// objects.
        /// </summary>
        static partial void RegisterTuring()
        {
            Scene(TuringGameScene, TuringScene.Build);
        }

        /// <summary>
        /// GameScene_Turing: the GameManager with its cards, the GameUIManager with the envelope,
        /// info panels, player list, card panels, timer and confirm panels, the debug card gallery.
        /// </summary>
        private static class TuringScene
        {
            /// <summary>
            /// Placeholder cards for the largest room the lobby allows (8 players): 2n-1 human and
            /// n+1 AI trait cards, a background each and three questions each for both rounds.
            /// </summary>
            private const int LargestRoom = 8;

            /// <summary>
            /// These statics are filled once by MakeTuringPrefabs and reused by every later Build.
            /// They outlive the scene objects, so a second game in the same process gets the same
            /// prefabs and the same card assets.
            /// </summary>
            private static PlayerController _playerPrefab;
            private static PlayerUI _playerRowPrefab;
            private static GameObject _groupSpacerPrefab;
            private static ConfirmPanelUI _confirmPrefab;
            private static BackgroundCardUI _backgroundCardPrefab;
            private static TraitCardUI _traitCardPrefab;
            private static QuestionCardUI _questionCardPrefab;
            private static List<TraitCard> _humanTraits;
            private static List<TraitCard> _aiTraits;
            private static List<QuestionCard> _questions;
            private static List<BackgroundCard> _backgrounds;

            /// <summary>
            /// The sprite has no picture, only a name. That name is what TuringStatus prints, so a
            /// role shown as an image reads as text, for example "Your role: AI".
            /// </summary>
            private static Sprite Art(string name)
            {
                Sprite sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
                sprite.name = name;
                return sprite;
            }

            /// <summary>
            /// Makes count cards titled "title 1" to "title count". Each card's text and sprite
            /// name are derived from that title. The optional fill then sets fields specific to the
            /// card kind. For example, Cards&lt;TraitCard&gt;("AI trait", 9, c =&gt; c.IsAI = true)
            /// gives "AI trait 1" to "AI trait 9", all marked as AI. A count of zero gives an empty
            /// list.
            /// </summary>
            private static List<T> Cards<T>(string title, int count, System.Action<T> fill = null) where T : CardBase
            {
                var cards = new List<T>();
                for (int i = 1; i <= count; i++)
                {
                    T card = ScriptableObject.CreateInstance<T>();
                    card.Title = $"{title} {i}";
                    card.MainText = $"{title} {i} text";
                    card.CardSprite = Art(card.Title);
                    fill?.Invoke(card);
                    cards.Add(card);
                }
                return cards;
            }

            public static void Build()
            {
                // This must come first, because every field read below is set there. After the
                // first call it returns at once.
                MakeTuringPrefabs();
                ((DefaultPool)PhotonNetwork.PrefabPool).ResourceCache[_playerPrefab.name] = _playerPrefab.gameObject;

                var manager = Go("GameManager").AddComponent<GameManager>();
                Set(manager, "_pv", View(manager.gameObject, 1, manager));
                Set(manager, "_controllerPrefab", _playerPrefab);
                // Each Set hands over a new list holding the same card objects. Whatever the
                // manager does to its list leaves the static decks, and the gallery's copies,
                // untouched.
                Set(manager, "_unshuffledAITraitCards", new List<TraitCard>(_aiTraits));
                Set(manager, "_unshuffledHumanTraitCards", new List<TraitCard>(_humanTraits));
                Set(manager, "_unshuffledQuestionCards", new List<QuestionCard>(_questions));
                Set(manager, "_unshuffledBackgroundCards", new List<BackgroundCard>(_backgrounds));
                Set(manager, "_allPlayers", new PlayerController[0]);

                Transform canvas = Canvas();
                var ui = Add<GameUIManager>("GameUI", canvas);
                ui.gameObject.AddComponent<Animator>();

                // The round timer with the host's play/pause and stop buttons.
                Transform timerPanel = UiGo("TimerPanel", ui.transform).transform;
                // The timer text object also carries the GameTimerUI component, so the component
                // and its label share one object.
                Text("Timer", timerPanel).gameObject.AddComponent<GameTimerUI>();
                Button play = Button("StartPauseTimerButton", timerPanel, "Play/Pause");
                Set(ui, "_startPauseTimerButton", play);
                Set(ui, "_startPauseButtonImage", play.GetComponent<Image>());
                Set(ui, "_stopTimerButton", Button("StopTimerButton", timerPanel, "Stop"));
                Set(ui, "_playButtonTutorialArrow", Arrow("PlayButtonTutorialArrow", timerPanel, "--> start the round here"));

                // The player list, grouped, sorted or plain.
                var list = Add<PlayerListUI>("PlayerListPanel", ui.transform);
                Set(list, "_playerUIPrefab", _playerRowPrefab);
                Set(list, "_spacerPrefab", _groupSpacerPrefab);
                Set(list, "_parent", UiGo("Players", list.transform).transform);
                Set(list, "_blackPanel", Add<Image>("BlackPanel", list.transform, false));
                ui.PlayerListUI = list;

                // The local player's own cards and role.
                Transform cards = UiGo("CardsPanel", ui.transform).transform;
                // The three card holders share the CardsPanel parent, and each gets the prefab for
                // its own kind of card.
                ui.BackgroundCardsUI = CardHolder<PlayerBackgroundCardsUI>("BackgroundCard", cards, "_backgroundCardPrefab", _backgroundCardPrefab);
                ui.TraitCardsUI = CardHolder<PlayerTraitCardsUI>("TraitCards", cards, "_traitCardPrefab", _traitCardPrefab);
                ui.QuestionCardsUI = CardHolder<PlayerQuestionCardsUI>("QuestionCards", cards, "_questionCardPrefab", _questionCardPrefab);
                Set(ui, "_playerRoleImage", Add<Image>("RoleImage", ui.transform));
                Set(ui, "_humanRoleSprite", Art("Human"));
                Set(ui, "_aiRoleSprite", Art("AI"));
                Set(ui, "_undefinedRoleSprite", Art("Undecided"));
                Set(ui, "_startTimerSprite", Art("Play"));
                Set(ui, "_pauseTimerSprite", Art("Pause"));
                Set(ui, "_hideRoleSprite", Art("Show cards"));
                Set(ui, "_unhideRoleSprite", Art("Hide cards"));
                // The hide button calls FlipCards on the UI. Its Image is handed over as well, so
                // the UI has an image to put the hide and unhide sprites on.
                Button hide = Button("HideCardsButton", ui.transform, "Hide cards", ui, nameof(GameUIManager.FlipCards));
                Set(ui, "_hideRoleImage", hide.GetComponent<Image>());
                Set(ui, "_hideCardsTutorialArrow", Arrow("HideCardsTutorialArrow", ui.transform, "--> hide your cards here"));
                Button("InfoButton", ui.transform, "Info", manager, nameof(GameManager.OnInformationButtonClicked));
                Set(ui, "_lockInButton", Button("LockInButton", ui.transform, "Lock in", manager, nameof(GameManager.OnLockinButtonClicked), false));

                // Back to the lobby after the reveal, with its confirm panel.
                Button exit = Button("ExitButton", ui.transform, "Back to lobby");
                // With the argument true, pressing the exit button calls SetExitConfirmPanel(true)
                // on the UI. The Yes and No buttons built below live on that panel.
                Engine.AddPersistentListener(exit.onClick, ui, nameof(GameUIManager.SetExitConfirmPanel), true);
                Transform exitPanel = UiGo("ExitConfirmPanel", ui.transform, false).transform;
                Text("Question", exitPanel, "Terug naar de lobby?");
                Button("YesButton", exitPanel, "Yes", ui, nameof(GameUIManager.OnExitConfirmYesButtonClicked));
                Button("NoButton", exitPanel, "No", ui, nameof(GameUIManager.OnExitConfirmNoButtonClicked));
                Set(ui, "_exitButton", exit);
                Set(ui, "_exitConfirmPanel", exitPanel);
                // The UI gets the confirm panel prefab itself, not a copy placed in this scene.
                Set(ui, "_confirmPanel", _confirmPrefab);

                GameObject reconnect = UiGo("ReconnectPanel", ui.transform);
                Text("Text", reconnect.transform, "Wachten op een speler die opnieuw verbindt...");
                Set(ui, "_reconnectPanel", reconnect);
                Set(ui, "_overlayCamera", Go("OverlayCamera", ui.transform).AddComponent<Camera>());

                // Both info panels route their confirm button to GameManager.OnReadyButtonClicked.
                // Only this general panel gets the previous and next tutorial buttons, and its
                // text starts empty.
                Set(ui, "_infoPanel", InfoPanel("InfoPanel", ui.transform, "", "OkButton", "Ok", manager, true));
                Set(ui, "_backgroundIntroductionPanel", InfoPanel("BackgroundIntroductionPanel", ui.transform, "Stel je personage voor aan de andere spelers.", "IntroNextButton", "Volgende", manager, false));
                // The animator Envelope returns, not the envelope object, becomes the UI's
                // Envelope. Triggers the UI sets on it therefore reach the handler written in
                // Envelope.
                ui.Envelope = Envelope(ui.transform);
                Fill(ui);

                // The debug card gallery: every card once, shown when its button is pressed.
                var gallery = Add<Debug_AllCardsShown>("DebugCardGallery", null, false);
                Set(gallery, "_unshuffledAITraitCards", new List<TraitCard>(_aiTraits));
                Set(gallery, "_unshuffledHumanTraitCards", new List<TraitCard>(_humanTraits));
                Set(gallery, "_unshuffledQuestionCards", new List<QuestionCard>(_questions));
                Set(gallery, "_unshuffledBackgroundCards", new List<BackgroundCard>(_backgrounds));
                Set(gallery, "_backgroundPrefab", _backgroundCardPrefab);
                Set(gallery, "_traitPrefab", _traitCardPrefab);
                Set(gallery, "_questionPrefab", _questionCardPrefab);
                Engine.AddPersistentListener(Button("DebugCardGalleryButton", ui.transform, "Debug: all cards").onClick, gallery.gameObject, nameof(GameObject.SetActive), true);

                // A new status function is added on every Build. One whose UI has since been
                // destroyed returns an empty string, so older entries add nothing once their scene
                // is gone.
                Client.StatusLines.Add(() => TuringStatus(ui));
            }

            /// <summary>
            /// What the screen shows as pictures: the local role, the hidden cards, each row's
            /// revealed role and the rank panel's colours.
            /// </summary>
            private static string TuringStatus(GameUIManager ui)
            {
                // This uses Unity's object test, which is false for a destroyed component as well
                // as for null. A status entry left over from an unloaded scene therefore returns
                // nothing instead of throwing.
                if (!ui)
                {
                    return "";
                }
                var lines = new List<string>();
                var role = (Image)Get(ui, "_playerRoleImage");
                // The role is reported only while its image is active in the hierarchy and has a
                // sprite. The name is one of the role sprites given to the UI in Build: "Human",
                // "AI" or "Undecided".
                if (role.gameObject.activeInHierarchy && role.sprite)
                {
                    lines.Add("Your role: " + role.sprite.name);
                }
                if ((bool)Get(ui, "_hideCards"))
                {
                    lines.Add("Your cards are hidden");
                }
                // Without includeInactive, only the PlayerUI components of active rows are listed.
                // Group spacers have no PlayerUI and are passed over.
                foreach (PlayerUI row in ui.PlayerListUI.GetComponentsInChildren<PlayerUI>())
                {
                    PlayerController player = row.PlayerController;
                    var revealed = (Image)Get(row, "_roleRevealSocket");
                    // A row whose controller is missing or destroyed adds no line. A row with a
                    // controller reads like "Row P2 (you) as Background 3: role hidden". The name
                    // part is empty when the view has no owner, and "?" stands in until a
                    // background card is dealt.
                    if (player)
                    {
                        lines.Add($"Row {player.PhotonView.Owner?.NickName}{(player.PhotonView.AmOwner ? " (you)" : "")} as {(player.BackgroundCard ? player.BackgroundCard.Title : "?")}: {(revealed.sprite ? revealed.sprite.name : "role hidden")}");
                    }
                }
                // This finds one active rank panel, if any is open at that moment.
                SuspicionSelectionPanelUI panel = Object.FindObjectOfType<SuspicionSelectionPanelUI>();
                if (panel)
                {
                    // A button's image colour is mapped to a word: gray to "used", cyan to "given
                    // here", and any other colour to "free". So "1:used 2:free 3:given here" means
                    // rank 1 is used up and rank 3 sits on this row.
                    string Rank(Button b, int n) => $"{n}:{(b.image.color == Color.gray ? "used" : b.image.color == Color.cyan ? "given here" : "free")}";
                    lines.Add($"Rank panel: {Rank(panel.Option1Button, 1)} {Rank(panel.Option2Button, 2)} {Rank(panel.Option3Button, 3)}");
                }
                return string.Join("\n", lines);
            }

            /// <summary>
            /// The holder's own transform becomes the card parent, so cards it spawns appear as its
            /// children.
            /// </summary>
            private static T CardHolder<T>(string name, Transform parent, string prefabField, TuringCardUI prefab) where T : Component
            {
                var holder = Add<T>(name, parent);
                Set(holder, prefabField, prefab);
                Set(holder, "_cardParent", holder.transform);
                return holder;
            }

            private static InfoPanelUI InfoPanel(string name, Transform parent, string text, string button, string label, GameManager manager, bool arrows)
            {
                var panel = Add<InfoPanelUI>(name, parent, false);
                Set(panel, "_infoText", Text("InfoText", panel.transform, text));
                Set(panel, "_cardSocket", UiGo("CardSocket", panel.transform).transform);
                Set(panel, "_confirmButton", Button(button, panel.transform, label, manager, nameof(GameManager.OnReadyButtonClicked)));
                if (arrows)
                {
                    Set(panel, "_prevTutorialButton", Button("PrevTutorialButton", panel.transform, "<"));
                    Set(panel, "_nextTutorialButton", Button("NextTutorialButton", panel.transform, ">"));
                }
                return panel;
            }

            /// <summary>
            /// The intro envelope: clicking it opens the letter, whose pages the arrows turn; "Close"
            /// removes the envelope, as its closing animation does.
            /// </summary>
            private static Animator Envelope(Transform parent)
            {
                // The Animator here drives the envelope through its TriggerSet event, not through
                // animation clips. The handler below turns each trigger name into a change to the
                // objects.
                GameObject envelope = UiGo("Envelope", parent);
                var animator = envelope.AddComponent<Animator>();
                var intro = envelope.AddComponent<IntroPanelUI>();
                Button open = Button("EnvelopeButton", envelope.transform, "Envelope", intro, nameof(IntroPanelUI.OnEnvelopeClicked));
                Set(intro, "_openText", Text("OpenText", envelope.transform, "Klik op de envelop om hem te openen."));
                GameObject letter = UiGo("LetterPanel", envelope.transform, false);
                // The letter has three pages and only the first starts active. The previous and
                // next buttons call IntroPanelUI to change which page shows.
                var pages = new GameObject[3];
                for (int i = 0; i < pages.Length; i++)
                {
                    pages[i] = Text("Page" + (i + 1), letter.transform, $"Intro page {i + 1} of {pages.Length}").gameObject;
                    pages[i].SetActive(i == 0);
                }
                Set(intro, "_textPanels", pages);
                Set(intro, "_prevButton", Button("PrevButton", letter.transform, "<", intro, nameof(IntroPanelUI.OnPrevButton)));
                Set(intro, "_nextButton", Button("NextButton", letter.transform, ">", intro, nameof(IntroPanelUI.OnNextButton)));
                Set(intro, "_confirmButton", Button("CloseButton", letter.transform, "Close", intro, nameof(IntroPanelUI.OnConfirmButton)));
                Set(intro, "_envelopeAnim", animator);
                // "Open" hides the envelope button and shows the letter. "Close" destroys the
                // whole envelope, taking the letter and its buttons with it. Any other trigger
                // name changes nothing.
                animator.TriggerSet += trigger =>
                {
                    if (trigger == "Open")
                    {
                        open.gameObject.SetActive(false);
                        letter.SetActive(true);
                    }
                    else if (trigger == "Close")
                    {
                        Object.Destroy(envelope);
                    }
                };
                return animator;
            }

            /// <summary>
            /// Every card prefab has the same base: an Animator, its own Canvas, an Image for the
            /// background, and title and main text fields. The Build steps for each kind add that
            /// kind's own parts on top.
            /// </summary>
            private static T CardPrefab<T>(string name) where T : TuringCardUI
            {
                GameObject go = UiGo(name);
                go.AddComponent<Animator>();
                go.AddComponent<Canvas>();
                var card = go.AddComponent<T>();
                Set(card, "_backgroundImage", go.AddComponent<Image>());
                Set(card, "_title", Text("Title", go.transform));
                Set(card, "_mainText", Text("Text", go.transform));
                return card;
            }

            private static void MakeTuringPrefabs()
            {
                // Unity's object test is used as a run-once guard. While the player prefab exists,
                // all the other statics set below exist too, and nothing is built again.
                if (_playerPrefab)
                {
                    return;
                }
                GameObject player = Go("PlayerController");
                _playerPrefab = player.AddComponent<PlayerController>();
                PhotonView view = player.AddComponent<PhotonView>();
                // The view lists the controller among its observed components and is also handed
                // to the controller. Network sync for this view therefore goes through the
                // controller.
                view.ObservedComponents.Add(_playerPrefab);
                Set(_playerPrefab, "_pv", view);
                Prefab(player);

                // The card assets live as long as the app, so their deck numbers outlast a scene load.
                _humanTraits = Cards<TraitCard>("Human trait", LargestRoom * 2 - 1);
                _aiTraits = Cards<TraitCard>("AI trait", LargestRoom + 1, card => card.IsAI = true);
                _questions = Cards<QuestionCard>("Question", LargestRoom * 6);
                // Each background gets two traits named after its title, for example "Background 2
                // trait a" and "Background 2 trait b".
                _backgrounds = Cards<BackgroundCard>("Background", LargestRoom, card => card.BackgroundTraits = new[] { card.Title + " trait a", card.Title + " trait b" });

                _backgroundCardPrefab = CardPrefab<BackgroundCardUI>("BackgroundCard");
                Set(_backgroundCardPrefab, "_background", Text("Traits", _backgroundCardPrefab.transform));
                Set(_backgroundCardPrefab, "_image", Add<Image>("Picture", _backgroundCardPrefab.transform));
                // The human and AI background sprites are told apart only by their names.
                Set(_backgroundCardPrefab, "_humanBackgroundSprite", Art("Human background"));
                Set(_backgroundCardPrefab, "_aiBackgroundSprite", Art("AI background"));
                _traitCardPrefab = CardPrefab<TraitCardUI>("TraitCard");
                Set(_traitCardPrefab, "_iconImage", Add<Image>("Icon", _traitCardPrefab.transform));
                Set(_traitCardPrefab, "_traitTypeText", Text("Kind", _traitCardPrefab.transform));
                Set(_traitCardPrefab, "_humanSprite", Art("Human trait"));
                Set(_traitCardPrefab, "_aiSprite", Art("AI trait"));
                Set(_traitCardPrefab, "_humanIconSprite", Art("Human icon"));
                Set(_traitCardPrefab, "_aiIconSprite", Art("AI icon"));
                // A question card needs nothing beyond the shared card base.
                _questionCardPrefab = CardPrefab<QuestionCardUI>("QuestionCard");
                Prefab(_backgroundCardPrefab.gameObject);
                Prefab(_traitCardPrefab.gameObject);
                Prefab(_questionCardPrefab.gameObject);

                // The rank panel a suspicion is placed with.
                var ranks = UiGo("SuspicionSelectionPanel").AddComponent<SuspicionSelectionPanelUI>();
                // The three rank buttons are fields that TuringStatus reads by colour, so all
                // three must be set before the panel becomes a prefab.
                ranks.Option1Button = Button("Rank1Button", ranks.transform, "Rank 1");
                ranks.Option2Button = Button("Rank2Button", ranks.transform, "Rank 2");
                ranks.Option3Button = Button("Rank3Button", ranks.transform, "Rank 3");
                Prefab(ranks.gameObject);

                // A row of the player list: the player's character, tokens, ready and rank marks.
                Button row = Button("PlayerRow", null);
                _playerRowPrefab = row.gameObject.AddComponent<PlayerUI>();
                Set(_playerRowPrefab, "_name", Text("Name", row.transform, "?"));
                Set(_playerRowPrefab, "_tokensText", Text("Tokens", row.transform, "0"));
                Set(_playerRowPrefab, "_roleRevealSuspicionSocket", Text("Suspicion", row.transform));
                Set(_playerRowPrefab, "_roleRevealSocket", Add<Image>("RoleReveal", row.transform));
                // These sprite names are what TuringStatus prints for a row whenever one of them
                // sits in the reveal socket.
                Set(_playerRowPrefab, "_humanSprite", Art("Human"));
                Set(_playerRowPrefab, "_AISprite", Art("AI"));
                Set(_playerRowPrefab, "_readyImage", Mark("Ready", row.transform, "ready"));
                Set(_playerRowPrefab, "_borderImage", Mark("Border", row.transform, "chosen by you"));
                Set(_playerRowPrefab, "_suspicion1Image", Mark("Rank1Mark", row.transform, "rank 1 from you"));
                Set(_playerRowPrefab, "_suspicion2Image", Mark("Rank2Mark", row.transform, "rank 2 from you"));
                Set(_playerRowPrefab, "_suspicion3Image", Mark("Rank3Mark", row.transform, "rank 3 from you"));
                Set(_playerRowPrefab, "_highlightGraphic", row.GetComponent<Image>());
                Set(_playerRowPrefab, "_susPanelPrefab", ranks);
                // Each row carries its own small background card holder, which spawns from the
                // same background card prefab as the player's card panel.
                Set(_playerRowPrefab, "_cardDisplaySocket", CardHolder<PlayerBackgroundCardsUI>("CardDisplaySocket", row.transform, "_backgroundCardPrefab", _backgroundCardPrefab));
                ((RectTransform)row.transform).sizeDelta = new Vector2(300, 40);
                Prefab(row.gameObject);

                // Used between groups in the player list; its Label child is a text object.
                _groupSpacerPrefab = UiGo("GroupSpacer");
                Text("Label", _groupSpacerPrefab.transform);
                Prefab(_groupSpacerPrefab);

                // As a prefab, this confirm panel adds a new listener on each SetOnConfirmEvent or
                // SetOnDenyEvent call, so the same instance can hold several listeners.
                _confirmPrefab = UiGo("ConfirmPanel").AddComponent<ConfirmPanelUI>();
                Set(_confirmPrefab, "_text", Text("Text", _confirmPrefab.transform));
                Set(_confirmPrefab, "_confirmButton", Button("ConfirmButton", _confirmPrefab.transform, "Yes"));
                Set(_confirmPrefab, "_denyButton", Button("DenyButton", _confirmPrefab.transform, "No"));
                Prefab(_confirmPrefab.gameObject);
            }

            /// <summary>
            /// Tutorial arrows are text objects that start inactive. Only the transform is
            /// returned, which is what the UI fields expect.
            /// </summary>
            private static Transform Arrow(string name, Transform parent, string text)
            {
                TMP_Text arrow = Text(name, parent, text);
                arrow.gameObject.SetActive(false);
                return arrow.transform;
            }

            /// <summary>
            /// An image mark that says what it stands for.
            /// </summary>
            private static Image Mark(string name, Transform parent, string text)
            {
                // The label is a child of the image, so it shows and hides together with the mark
                // it describes.
                var image = Add<Image>(name, parent, false);
                Text("Text", image.transform, text);
                return image;
            }
        }
    }
}
