/*
 * Turns a tutorial step number into matching info-panel content for the local player, using the
 * GameManager passed to the constructor. SendTutorialMessage is the entry point: it maps the step
 * ID through a switch to one of eleven private senders and, by default, advances the caller's ID
 * by one. Most senders pick a card from the game UI (background, trait or question card), hand it
 * with its current parent to SetInfoPanelCardInfo, then set the panel text with EnableInfoPanel.
 * Several steps branch three ways: master client while GeneralSettings.IsModeratorPlaying is
 * false, master client while it is true, and every other client.
 */
using AlvoVio.Turing;
using UnityEngine;

namespace AlvoVio.Turing
{
    /// <summary>
    /// Plain C# class, not a component; it reaches the game only through the stored GameManager.
    /// </summary>
    public class TutorialMessages
    {
        private GameManager _gameManager;
        /// <summary>
        /// Compared against 11, the number of cases in SendMessage, after every message; any other
        /// value only logs an error.
        /// </summary>
        public int MessagesAmount = 11;
        public TutorialMessages(GameManager gameManager)
        {
            this._gameManager = gameManager;
        }

        /// <summary>
        /// Negative IDs do nothing and are left unchanged. Otherwise the step is shown and, when
        /// updateMessageID is true, the caller's variable is advanced: passing 3 shows step 3 and
        /// leaves the variable at 4. Passing false shows a step again without moving on.
        /// </summary>
        public void SendTutorialMessage(ref int messageID, bool updateMessageID = true)
        {
            if(messageID >= 0)
            {
                if(!updateMessageID)
                {
                    SendMessage(messageID);
                }
                else
                {
                    SendMessage(messageID);
                    messageID++;
                }
            }
        }

        /// <summary>
        /// Steps 0 to 10 each map to one sender. IDs of 11 or more show nothing, yet
        /// SendTutorialMessage still advances them.
        /// </summary>
        private void SendMessage(int messageID)
        {
            switch (messageID)
            {
                case 0:
                    SendSetupPhase1_1Message();
                    break;
                case 1:
                    SendSetupPhase1_2Message();
                    break;
                case 2:
                    SendSetupPhase2_1_Message();
                    break;
                case 3:
                    SendSetupPhase2_2_Message();
                    break;
                case 4:
                    SendSetupPhase3_1_Message();
                    break;
                case 5:
                    SendSetupPhase3_2_Message();
                    break;
                case 6:
                    SendSetupPhase3_3_Message();
                    break;
                case 7:
                    SendSetupPhase4Message();
                    break;
                case 8:
                    SendStartHunchesMessage();
                    break;
                case 9:
                    SendSecondSetupMessage();
                    break;
                case 10:
                    SendStartSuspicionMessage();
                    break;
                default:
                    break;
            }

            // The literal 11 is compared, so changing MessagesAmount to match a new case still
            // logs the error.
            if (MessagesAmount != 11)
            {
                Debug.LogError("MessagesAmount is not correct, make sure to change this when adding new tutorial messages!");
            }
        }

        /// <summary>
        /// The two master-client branches share one text, and the other clients get a different
        /// one.
        /// </summary>
        private void SendSetupPhase1_1Message()
        {
            TuringCardUI foundCard = _gameManager.GameUI.BackgroundCardsUI.BackgroundCard;
            // Without a background card nothing is shown in any branch.
            if (!foundCard)
                return;
            // The master client without IsModeratorPlaying gets the text only, with no card placed
            // on the panel.
            if(Photon.Pun.PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                _gameManager.EnableInfoPanel("Deze kaart bepaalt welk personage je speelt tijdens het spel. Jij moet ervoor zorgen dat alle speler zich voorstellen en inleven in hun personage. Je kan op de kaart klikken om de info terug te zien. Druk op Ok om dit venster te sluiten. Nadat iedereen zich heeft voorgesteld, druk je op volgende.", true);
            }
            else if(Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                // The card is passed with its current parent, the same pairing every card step
                // uses.
                _gameManager.GameUI.SetInfoPanelCardInfo(foundCard, foundCard?.transform.parent);
                _gameManager.EnableInfoPanel("Deze kaart bepaalt welk personage je speelt tijdens het spel. Jij moet ervoor zorgen dat alle speler zich voorstellen en inleven in hun personage. Je kan op de kaart klikken om de info terug te zien. Druk op Ok om dit venster te sluiten. Nadat iedereen zich heeft voorgesteld, druk je op volgende.", true);
            }
            else
            {
                _gameManager.GameUI.SetInfoPanelCardInfo(foundCard, foundCard?.transform.parent);
                _gameManager.EnableInfoPanel("Deze kaart bepaalt welk personage je speelt tijdens het spel. Stel jezelf zo meteen kort voor aan de andere deelnemers van de trouwreceptie. Je moet je zo goed mogelijk in je personage inleven. Je kan op de kaart klikken om de info terug te zien.", true);
            }
        }

        /// <summary>
        /// Opens the background introduction panel; only the master client gets its button.
        /// </summary>
        private void SendSetupPhase1_2Message()
        {
            TuringCardUI foundCard = _gameManager.GameUI.BackgroundCardsUI.BackgroundCard;
            // The master client without IsModeratorPlaying opens the panel with no card and skips
            // the card check entirely; the other cases need a background card.
            if (Photon.Pun.PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                _gameManager.GameUI.SetBackgroundIntroductionPanel(true, null, null);
                _gameManager.GameUI.SetBackgroundIntroductionPanelButton(true);
            }
            else if (!foundCard)
                return;
            else if(Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                // The master client with IsModeratorPlaying set gets its own card on the panel
                // plus the button.
                _gameManager.GameUI.SetBackgroundIntroductionPanel(true, foundCard, foundCard?.transform.parent);
                _gameManager.GameUI.SetBackgroundIntroductionPanelButton(true);
            }
            else
            {
                _gameManager.GameUI.SetBackgroundIntroductionPanel(true, foundCard, foundCard?.transform.parent);
                // Other clients see the panel with their card but without the button.
                _gameManager.GameUI.SetBackgroundIntroductionPanelButton(false);
            }
        }

        /// <summary>
        /// Tints the background card for the local role, closes the introduction panel, and shows
        /// the first trait card.
        /// </summary>
        private void SendSetupPhase2_1_Message()
        {
            // With no local player, or a role that is neither AI nor Human, the background card is
            // left as it is and UpdateRoleUI is not called.
            if (_gameManager.LocalPlayer?.Role == PlayerRole.AI)
            {
                _gameManager.GameUI.BackgroundCardsUI.BackgroundCard.SetRoleBackground(true);
                _gameManager.GameUI.UpdateRoleUI();
            }
            else if (_gameManager.LocalPlayer?.Role == PlayerRole.Human)
            {
                _gameManager.GameUI.BackgroundCardsUI.BackgroundCard.SetRoleBackground(false);
                _gameManager.GameUI.UpdateRoleUI();
            }

            // Closing the introduction panel here ends what step 1 opened.
            _gameManager.GameUI.SetBackgroundIntroductionPanel(false, null, null);
            TuringCardUI firstTraitCard = null;
            // The null-conditional chain yields null when the trait UI or its list is missing, and
            // null never compares greater than 0, so index 0 is read only when it exists.
            if (_gameManager.GameUI.TraitCardsUI?.TraitCards?.Count > 0)
            {
                firstTraitCard = _gameManager.GameUI.TraitCardsUI?.TraitCards?[0];
            }
            // With no trait card, a null card and a null parent are passed.
            _gameManager.GameUI.SetInfoPanelCardInfo(firstTraitCard, firstTraitCard?.transform.parent);
            _gameManager.EnableInfoPanel("Je hebt je eerste kenmerk ontvangen. Deze kaarten zijn <color=red>rood</color> (“menselijke kenmerken”) of <color=blue>blauw</color> (“bot” kenmerken). Wanneer je 2 <color=red>rode</color> kenmerken ontvangt, dan ben je een “mens”. Ontvang je 2 <color=blue>blauwe</color> kenmerken dan ben je een “bot”.  ", true);
        }

        private void SendSetupPhase2_2_Message()
        {
            TuringCardUI secondTraitCard = null;
            // Count > 1 guards index 1; with only one trait card the panel gets null.
            if (_gameManager.GameUI.TraitCardsUI?.TraitCards?.Count > 1)
            {
                secondTraitCard = _gameManager.GameUI.TraitCardsUI.TraitCards[1];
            }
            _gameManager.GameUI.SetInfoPanelCardInfo(secondTraitCard, secondTraitCard?.transform.parent);
            _gameManager.EnableInfoPanel("Je hebt je tweede kenmerk ontvangen. Heb je geen twee kenmerken van dezelfde kleur, dan wordt jouw rol in de volgende ronde bepaalt. Integreer wat op deze kaarten staat telkens in al jouw antwoorden. Vertel nooit welke rol je hebt!", true);
        }

        /// <summary>
        /// Steps 4 to 6 show question cards 0, 1 and 2 in turn, each only when the list holds
        /// enough cards.
        /// </summary>
        private void SendSetupPhase3_1_Message()
        {
            TuringCardUI firstQuestionCard = null;
            if (_gameManager.GameUI.QuestionCardsUI.QuestionCards?.Count > 0)
            {
                firstQuestionCard = _gameManager.GameUI.QuestionCardsUI.QuestionCards[0];
            }
            _gameManager.GameUI.SetInfoPanelCardInfo(firstQuestionCard, firstQuestionCard?.transform.parent);
            _gameManager.EnableInfoPanel("Je hebt je eerste vraag ontvangen. In totaal krijg je drie vraag kaarten. Deze vragen kan je stellen aan jouw tegenspelers wanneer de ronde start.", true);
        }
        
        private void SendSetupPhase3_2_Message()
        {
            TuringCardUI secondQuestionCard = null;
            if (_gameManager.GameUI.QuestionCardsUI.QuestionCards?.Count > 1)
            {
                secondQuestionCard = _gameManager.GameUI.QuestionCardsUI.QuestionCards[1];
            }
            _gameManager.GameUI.SetInfoPanelCardInfo(secondQuestionCard, secondQuestionCard?.transform.parent);
            _gameManager.EnableInfoPanel("Integreer altijd wat er op de kenmerk kaarten staat in jouw antwoord en luister goed naar hoe andere mensen jouw vragen beantwoorden. ", true);
        }

        private void SendSetupPhase3_3_Message()
        {
            TuringCardUI thirdQuestionCard = null;
            // Count > 2 is needed for index 2; with two or fewer cards the panel shows the text
            // with no card.
            if (_gameManager.GameUI.QuestionCardsUI.QuestionCards?.Count > 2)
            {
                thirdQuestionCard = _gameManager.GameUI.QuestionCardsUI.QuestionCards[2];
            }
            _gameManager.GameUI.SetInfoPanelCardInfo(thirdQuestionCard, thirdQuestionCard?.transform.parent);
            _gameManager.EnableInfoPanel("Dit is je laatste vraag, zo meteen kan je elkaar ondervragen. Als mens moet je de AI's ontmaskeren, als AI moet je proberen dit te voorkomen.", true);
        }

        /// <summary>
        /// This step starts by clearing any card from the info panel.
        /// </summary>
        private void SendSetupPhase4Message()
        {
            _gameManager.GameUI.SetInfoPanelCardInfo(null, null);
            // The master client without IsModeratorPlaying gets a waiting text; everyone else gets
            // the other text and has the hide-cards tutorial arrow turned on.
            if(Photon.Pun.PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                _gameManager.EnableInfoPanel("Wacht tot alle spelers gereed zijn.", true);
            }
            else if(Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                _gameManager.EnableInfoPanel("Om snel al je kaarten te verbergen voor de andere spelers kan je op de knop rechts onderaan drukken. Druk op Ok om in een groep verdeeld te worden.", true);
                _gameManager.GameUI.SetHideCardsTutorialArrow(true);
            }
            else
            {
                _gameManager.EnableInfoPanel("Om snel al je kaarten te verbergen voor de andere spelers kan je op de knop rechts onderaan drukken. Druk op Ok om in een groep verdeeld te worden. ", true);
                _gameManager.GameUI.SetHideCardsTutorialArrow(true);
            }
        }

        /// <summary>
        /// All three branches end on the same text, since the master-client-without-moderator
        /// branch overwrites its first one.
        /// </summary>
        private void SendStartHunchesMessage()
        {
            if (Photon.Pun.PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                // Both calls go to the same panel. The second call runs straight after the first,
                // so its text replaces the first one at once.
                _gameManager.EnableInfoPanel("Wacht tot alle spelers hun verdenking geplaatst hebben.", true);
                _gameManager.EnableInfoPanel("Nu hebben jullie even tijd om jullie bevindingen met de volledige groep te bespreken. Maak hier gerust andere mensen verdacht. Druk in de lijst op de persoon die jij verdenkt om hem/haar een hogere verdenking te geven. De AI’s kunnen hier tactisch spelen.", true);
            }
            else if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                _gameManager.EnableInfoPanel("Nu hebben jullie even tijd om jullie bevindingen met de volledige groep te bespreken. Maak hier gerust andere mensen verdacht. Druk in de lijst op de persoon die jij verdenkt om hem/haar een hogere verdenking te geven. De AI’s kunnen hier tactisch spelen.", true);
            }
            else
            {
                _gameManager.EnableInfoPanel("Nu hebben jullie even tijd om jullie bevindingen met de volledige groep te bespreken. Maak hier gerust andere mensen verdacht. Druk in de lijst op de persoon die jij verdenkt om hem/haar een hogere verdenking te geven. De AI’s kunnen hier tactisch spelen.", true);
            }
        }

        /// <summary>
        /// Every branch puts the third trait card on the panel through GameManager; only the text
        /// differs, and the master client without IsModeratorPlaying gets its own short text.
        /// </summary>
        private void SendSecondSetupMessage()
        {
            if (Photon.Pun.PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                _gameManager.ShowInfoPanelCardThirdTraitCard();
                _gameManager.EnableInfoPanel("Start de timer wanneer alle spelers gereed zijn.", true);
            }
            else if(Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                _gameManager.ShowInfoPanelCardThirdTraitCard();
                _gameManager.EnableInfoPanel("Dit is jouw derde kenmerk. Alle kaarten zijn nu gelegd en het is duidelijk wie welke rol heeft. \n Je hebt ook drie nieuwe vragen gekregen. Luister goed naar de antwoorden van je tegenspelers.", true);
            }
            else
            {
                _gameManager.ShowInfoPanelCardThirdTraitCard();
                _gameManager.EnableInfoPanel("Dit is jouw derde kenmerk. Alle kaarten zijn nu gelegd en het is duidelijk wie welke rol heeft. \n Je hebt ook drie nieuwe vragen gekregen. Luister goed naar de antwoorden van je tegenspelers.", true);
            }
        }

        /// <summary>
        /// Last step, 10. As in the hunches step, all three branches end on the same text, and none
        /// of them sets a card.
        /// </summary>
        private void SendStartSuspicionMessage()
        {
            if (Photon.Pun.PhotonNetwork.IsMasterClient && !GeneralSettings.IsModeratorPlaying)
            {
                // As in the hunches step, the second text replaces the first at once.
                _gameManager.EnableInfoPanel("Wacht tot alle spelers hun verdenkingen geplaatst hebben", true);
                _gameManager.EnableInfoPanel("Bespreek opnieuw jullie bevindingen in de volledige groep. Plaats drie verdenkingen op drie verschillende spelers. Je geeft drie aan de speler die je het meest verdenkt en één aan een speler die je het minst verdenkt. ", true);
            }
            else if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                _gameManager.EnableInfoPanel("Bespreek opnieuw jullie bevindingen in de volledige groep. Plaats drie verdenkingen op drie verschillende spelers. Je geeft drie aan de speler die je het meest verdenkt en één aan een speler die je het minst verdenkt. ", true);
            }
            else
            {
                _gameManager.EnableInfoPanel("Bespreek opnieuw jullie bevindingen in de volledige groep. Plaats drie verdenkingen op drie verschillende spelers. Je geeft drie aan de speler die je het meest verdenkt en één aan een speler die je het minst verdenkt. ", true);
            }
        }
    }
}
