/*
 * Holds one networked player's hand of cards and readiness flags on a PhotonView. Each frame the
 * owning client derives DoneTutorial and DoneCardsInGame from whether the tutorial and
 * cards-in-level panels are showing. OnPhotonSerializeView syncs those flags and DonePlacingCards
 * to other clients. PlayCard broadcasts RPCs that queue the card, remove it from this hand on
 * every client and refresh the card displays. AddCard, RemoveCard, SetIDRPC and ResetAfterRound
 * are the RPC targets that change the hand and state.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace AlvoVio.Ixletra
{
    public class PlayerContext : MonoBehaviour, IPunObservable
    {
        public bool CanRemoveCards;
        public bool DonePlacingCards;
        public bool DoneTutorial;
        public bool DoneCardsInGame;

        [SerializeField] PhotonView _pv;
        [SerializeField] List<Card> _cards;
        Level2_3 _levelScript;

        int _id;
        public int ID { get { return _id; } set { _id = value; } }
        public PhotonView PhotonView { get { return _pv; } }
        /// <summary>
        /// Returns a new array on each call, so callers cannot change the hand through it.
        /// </summary>
        public Card[] Cards { get { return _cards.ToArray(); } }

        void Start()
        {
            _levelScript = FindObjectOfType<Level2_3>();
        }

        void Update()
        {
            // Only the owning client computes these flags; other clients receive them through
            // OnPhotonSerializeView.
            if (PhotonView.IsMine)
            {
                // A missing panel counts as done, so a scene without that panel never waits on it.
                if(GameManager.Instance.GameUI.CardsInLevelPanelUI)
                {
                    if (GameManager.Instance.GameUI.CardsInLevelPanelUI.gameObject.activeInHierarchy == true)
                    {
                        DoneCardsInGame = false;
                    }
                    else
                    {
                        DoneCardsInGame = true;
                    }
                }
                else
                {
                    DoneCardsInGame = true;
                }
                
                if (GameManager.Instance.GameUI.TutorialPanelUI)
                {
                    if (GameManager.Instance.GameUI.TutorialPanelUI.gameObject.activeInHierarchy == true)
                    {
                        DoneTutorial = false;
                    }
                    else
                    {
                        DoneTutorial = true;
                    }
                }
                else
                {
                    DoneTutorial = true;
                }

            }
        }

        public void PlayCard(int cardIndex, Vector3 cardPosition)
        {
            // Only the owner may play, only before placing is done, and only with an index inside
            // the hand.
            if (_pv.IsMine && !DonePlacingCards && cardIndex >= 0 && cardIndex < _cards.Count)
            {
                //Temporary solution so that its just for level 2_4: attack strat competition.
                bool cardPlayable = true;
                if(_levelScript != null)
                {
                    cardPlayable = _levelScript.CheckCardPlayability(_cards[cardIndex].ID);

                    if(!cardPlayable)
                    {
                        Debug.Log("Level 2_4: Not playing card since it wasn't suggested");
                    }
                }

                if(cardPlayable)
                {
                    GameManager.Instance.PhotonView.RPC("AddCardToPlayedQueue", RpcTarget.All, _cards[cardIndex].ID, cardPosition, ID);
                    // Removal goes by index on every client, so it relies on all clients holding
                    // the hand in the same order.
                    _pv.RPC("RemoveCard", RpcTarget.All, cardIndex);
                    GameManager.Instance.PhotonView.RPC("RefreshCards", RpcTarget.All, true);
                    EventManager.Instance.OnLocalCardPlayed();
                }
            }
        }

        [PunRPC]
        void SetIDRPC(int id)
        {
            ID = id;
        }

        [PunRPC]
        public void AddCard(int cardID)
        {
            Card card = GameManager.Instance.GetCardFromID(cardID);
            if (!_cards.Contains(card))
            {
                _cards.Add(card);
                card.PlayerID = ID;
            }
            GameManager.Instance.RefreshCards(true);
        }

        [PunRPC]
        public void AddCard(int cardID, bool returnedCard = false)
        {
            Card card = GameManager.Instance.GetCardFromID(cardID);
            // On the master client the card is added even if it is already held, so the master's
            // list can contain it twice.
            if (!_cards.Contains(card) || PhotonNetwork.IsMasterClient)
            {
                _cards.Add(card);
                card.PlayerID = ID;
            }
            else
            {
                Debug.Log(_cards.Count);
            }

            GameManager.Instance.RefreshCards(true);

            // The bounceback popup shows only on the client whose local player owns this context.
            if (GameManager.Instance.LocalPlayer.ID == ID)
            {
                if (returnedCard == true)
                {
                    GameManager.Instance.GameUI.CardBouncebackPopup();
                }
            }
        }

        [PunRPC]
        void RemoveCard(int cardIndex)
        {
            // Indices at or past the end of the hand are ignored.
            if (_cards.Count > cardIndex)
            {
                _cards.RemoveAt(cardIndex);
            }
        }

        [PunRPC]
        void ResetAfterRound()
        {
            DonePlacingCards = false;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Photon writes these fields when sending and reads them when receiving, so both ends
            // must keep these three in this order.
            stream.Serialize(ref DonePlacingCards);
            stream.Serialize(ref DoneTutorial);
            stream.Serialize(ref DoneCardsInGame);
        }
    }
}
