/*
 * Level assistant that suggests the next card from the solver's path each time a card is played.
 * _amountCardsRound serves as the suggestion index. The card just played is compared with the
 * suggestion at the previous index. After the first mismatch in a round, the assistant says so,
 * hides the suggestion, and stops suggesting until the round ends or a new display starts. Round
 * end, game start and rejoin reset the index and turn suggestions back on.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class Level2_2 : LevelBase
    {
        [SerializeField]
        protected AISolver _aiSolver = null;

        /// <summary>
        /// Counts every played-card event this round, including those with cardID -1. It is also
        /// the index of the next suggestion to show.
        /// </summary>
        protected int _amountCardsRound = 0;

        /// <summary>
        /// IDs of played cards recorded this round. Cards with ID -1, and cards played after a
        /// mismatch, are left out.
        /// </summary>
        protected List<int> _cardsPlayedRound = new List<int>();

        protected string _suggestedCardText = "Je kan best deze kaart spelen.";

        /// <summary>
        /// Set by the first mismatch in a round. While true, no new suggestion is shown.
        /// </summary>
        protected bool _playerPlayedWrongCard = false;

        protected string _ignoreSuggestionText = "Iemand heeft de suggestie kaart niet gevolgd. Dus de suggesties van deze ronde zijn niet nuttig meer.";

        protected string _pathEndText = "Dit is het einde van mijn suggestie berekening.";

        public void Start()
        {
            base.Start();

            EventManager.Instance.OnGameStartEvent.AddListener(OnGameStart);
            EventManager.Instance.OnGameRoundEndEvent.AddListener(OnGameRoundEnd);
            EventManager.Instance.OnNetworkCardPlayedEvent.AddListener(OnCardPlayed);
            EventManager.Instance.OnRejoinComplete.AddListener(OnRejoin);
        }

        public void OnGameStart()
        {
            _amountCardsRound = 0;
            _aiSolver.SetAssistantText(_suggestedCardText);
            _playerPlayedWrongCard = false;
            StartCoroutine(StartCardDisplay());
        }

        public void OnRejoin()
        {
            // On rejoin, the count is taken from the game manager, so the suggestion picks up at
            // the card the round has reached.
            _amountCardsRound = GameManager.Instance.AmountOfCardsPlayedCurrentRound;
            _aiSolver.SetAssistantText(_suggestedCardText);
            StartCoroutine(StartCardDisplay());
        }

        private IEnumerator StartCardDisplay()
        {
            while (!_aiSolver.ArePathsLoaded)
            {
                yield return null;
            }

            _aiSolver.DisplayAStarPath(true);
            _playerPlayedWrongCard = false;

            // Shows the suggestion at _amountCardsRound. If there is none, the end-of-path text
            // replaces the suggestion text set just before.
            bool suggestionSucceeded = _aiSolver.ShowSuggestedCard(true, _amountCardsRound);
            _aiSolver.SetAssistantText(_suggestedCardText);

            if (!suggestionSucceeded)
            {
                _aiSolver.SetAssistantText(_pathEndText);
            }
        }

        public void OnGameRoundEnd()
        {
            _aiSolver.DisplayAStarPath(true);
            _amountCardsRound = 0;
            _cardsPlayedRound.Clear();

            _playerPlayedWrongCard = false;

            _aiSolver.SetAssistantText(_suggestedCardText);

            if (!_aiSolver.ShowSuggestedCard(true, _amountCardsRound))
            {
                _aiSolver.SetAssistantText(_pathEndText);
            }
        }

        /// <summary>
        /// Example: on the first card of a round, _amountCardsRound becomes 1. The card is compared
        /// with suggestion 0, and if it matches, suggestion 1 is shown next.
        /// </summary>
        public virtual void OnCardPlayed(int cardsPlayed, int cardID)
        {
            _amountCardsRound++;
            GameManager.Instance.TotalPlayedCardsCount++;

            if (_amountCardsRound > 0)
            {
                // A suggested ID of -1 means the solver has no card at that index, so no
                // comparison is made.
                int suggestedCardID = _aiSolver.GetSuggestedCardIDAtIndex(_amountCardsRound - 1);

                if (suggestedCardID != -1 && cardID != -1)
                {
                    Card suggestedCard = GameManager.Instance.GetCardFromID(suggestedCardID);
                    Card playedCard = GameManager.Instance.GetCardFromID(cardID);

                    if (suggestedCard.MoveAmount != playedCard.MoveAmount ||
                        suggestedCard.Direction != playedCard.Direction ||
                        suggestedCard.Rotation != playedCard.Rotation)
                    {
                        // A mismatch is judged on move amount, direction and rotation, not on card
                        // ID. Two different cards with the same effect count as following the
                        // suggestion.
                        _playerPlayedWrongCard = true;

                        // Speler heeft kaart niet gevolgt
                        _aiSolver.SetAssistantText(_ignoreSuggestionText);
                        _aiSolver.ShowSuggestedCard(false, _amountCardsRound);

                    }
                }
            }

            // With cardID -1 no card is recorded, but the next suggestion is still shown unless a
            // mismatch already happened.
            if (cardID == -1)
            {
                // After a wrong card, suggestions stay stopped for the rest of the round.
                if (!_playerPlayedWrongCard && !_aiSolver.ShowSuggestedCard(true, _amountCardsRound))
                {
                    Debug.Log("Couldn't suggest a new card, make a popup for this");
                    _aiSolver.SetAssistantText(_pathEndText);
                }
            }
            else
            {
                if (!_playerPlayedWrongCard)
                {
                    _cardsPlayedRound.Add(cardID);
                    if (!_aiSolver.ShowSuggestedCard(true, _amountCardsRound))
                    {
                        _aiSolver.SetAssistantText(_pathEndText);
                    }
                }
            }
        }
    }
}
