/*
 * Holds the game's shared events and raises most of them through Photon RPCs sent to all clients,
 * so listeners run on every client, the sender included. Each public method sends an RPC by name,
 * and the matching private RPC method invokes the UnityEvent. The local-card-played and
 * animation-state events are raised only on the calling client. Of the two play counters, the
 * network one rises on every client per RPC, while the local one counts only this client's calls.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

namespace AlvoVio.Ixletra
{
    /// <summary>
    /// This script holds, invokes and handles game event calls
    /// To subscribe to an event do: EventManager.Instance.*EVENT_NAME*.AddListener(*METHOD_TO_CALL*);
    /// </summary>
    public class EventManager : MonoBehaviour
    {
        private static EventManager _instance;
        /// <summary>
        /// The first instance to wake becomes the singleton; later instances leave it unchanged.
        /// </summary>
        public static EventManager Instance { get { return _instance; } }

        public PhotonView PhotonView { get { return _pv; } }

        [SerializeField] private PhotonView _pv;

        private int _localCardsPlayed;
        private int _networkCardsPlayed;
        private int _cutsceneMessageID;

        #region EVENTS
        [Serializable] public class UnityEventInt : UnityEvent<int> { }
        [Serializable] public class UnityEventIntInt : UnityEvent<int, int> { }

        /// <summary>
        /// Listeners receive the running local count, so the first local play passes 1.
        /// </summary>
        public UnityEventInt OnLocalCardPlayedEvent = new UnityEventInt();
        public UnityEventIntInt OnCardRemovedEvent = new UnityEventIntInt();
        public UnityEventIntInt OnNetworkCardPlayedEvent = new UnityEventIntInt();
        public UnityEvent OnGameStartEvent = new UnityEvent();
        public UnityEvent OnGameRoundEndEvent = new UnityEvent();
        public UnityEvent OnRobotCollidedEvent = new UnityEvent();
        public UnityEvent OnBatteryLevelChangedEvent = new UnityEvent();
        public UnityAnimationEvent OnAnimationStateEnteredEvent = new UnityAnimationEvent();
        public UnityEvent OnGameWonEvent = new UnityEvent();
        public UnityEvent OnRejoinComplete = new UnityEvent();
        public UnityEventInt OnRevealNextCardEvent = new UnityEventInt();

        public class UnityAnimationEvent : UnityEvent<Animator, AnimatorStateInfo, int> { }
        #endregion EVENTS

        private void Awake()
        {
            if (Instance == null)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// Called when an attempt to play a card is made
        /// </summary>
        public void OnLocalCardPlayed()
        {
            _localCardsPlayed++;
            // Raised only on this client, with no RPC sent.
            OnLocalCardPlayedEvent.Invoke(_localCardsPlayed);
        }

        #region CARD_REMOVED
        public void OnCardRemoved(int indexInList, int cardID)
        {
            // The string must match the RPC method's name exactly, and the same holds for every
            // RPC call below.
            _pv.RPC("OnCardRemovedRPC", RpcTarget.All, indexInList, cardID);
        }

        [PunRPC]
        private void OnCardRemovedRPC(int indexInList, int cardID)
        {
            OnCardRemovedEvent.Invoke(indexInList, cardID);
        }
        #endregion CARD_REMOVED

        public void OnNetworkCardPlayed(int cardID)
        {
            _pv.RPC("OnNetworkCardPlayedRPC", RpcTarget.All, cardID);
        }

        [PunRPC]
        private void OnNetworkCardPlayedRPC(int cardID)
        {
            _networkCardsPlayed++;
            // Listeners receive the running network count and the played card's ID.
            OnNetworkCardPlayedEvent.Invoke(_networkCardsPlayed, cardID);
        }

        #region GAME_START
        public void OnGameStart()
        {
            _pv.RPC("OnGameStartRPC", RpcTarget.All);
        }

        [PunRPC]
        private void OnGameStartRPC()
        {
            OnGameStartEvent.Invoke();
        }
        #endregion GAME_START

        #region GAME_ROUND_END
        public void OnGameRoundEnd()
        {
            _pv.RPC("OnGameRoundEndRPC", RpcTarget.All);
        }

        [PunRPC]
        private void OnGameRoundEndRPC()
        {
            OnGameRoundEndEvent.Invoke();
        }
        #endregion GAME_ROUND_END

        #region ROBOT_COLLISION
        public void OnRobotCollided()
        {
            _pv.RPC("OnRobotCollidedRPC", RpcTarget.All);
        }

        [PunRPC]
        private void OnRobotCollidedRPC()
        {
            OnRobotCollidedEvent.Invoke();
        }
        #endregion ROBOT_COLLISION

        #region BATTERY_CHANGE
        public void OnBatteryLevelChanged()
        {
            _pv.RPC("OnBatteryLevelChangedRPC", RpcTarget.All);
        }

        [PunRPC]
        private void OnBatteryLevelChangedRPC()
        {
            OnBatteryLevelChangedEvent.Invoke();
        }
        #endregion BATTERY_CHANGE
        public void OnAnimationStateEntered(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Passes animator state entries straight to listeners on this client only.
            OnAnimationStateEnteredEvent.Invoke(animator, stateInfo, layerIndex);
        }

        #region GAME_WON
        public void OnGameWon()
        {
            _pv.RPC("OnGameWonRPC", RpcTarget.All);
        }

        [PunRPC]
        private void OnGameWonRPC()
        {
            OnGameWonEvent.Invoke();
        }
        #endregion GAME_WON

        #region REJOIN_COMPLETED
        [PunRPC]
        private void OnRejoinCompleteRPC()
        {
            // Raised when an OnRejoinCompleteRPC call reaches this client.
            OnRejoinComplete.Invoke();
        }
        #endregion REJOIN_COMPLETED
    }
}
