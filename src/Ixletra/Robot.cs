/*
 * Moves a networked robot across a grid, one card at a time. A caller polls Move with a card: the
 * first call starts the card's turn and walk as coroutines, and later calls return true once both
 * have finished. The walk checks each step against the level bounds and obstacle cells and stops
 * before the first blocked one. It drives a NavMeshAgent there and then snaps to the exact cell.
 * ForceStop cuts the coroutines short, Teleport moves the robot and resets its followers, and two
 * animation flags are streamed to other clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using QuirkyCircuitsAstar.Enums;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;


namespace AlvoVio.Ixletra
{
    public class Robot : MonoBehaviourPun, IPunObservable
    {
        [SerializeField] Animator[] _animators;
        [SerializeField] private NavMeshAgent _navMeshAgent = null;
        [SerializeField] AudioSource _audioSource;

        /// <summary>
        /// Base turn time. Each turn lasts this minus 0.1 seconds, 0.9 with the default.
        /// </summary>
        [SerializeField] private float TimePerMove = 1f;

        /// <summary>
        /// Pause after each turn and each walk before it counts as finished; a blocked walk pauses
        /// twice.
        /// </summary>
        [SerializeField] private float PauseTimePerMove = 0.5f;

        GameManager _gameManager;
        /// <summary>
        /// This and the reversed flag are exchanged with other clients in OnPhotonSerializeView.
        /// </summary>
        bool _isRunning;
        bool _animationReversed;

        bool _startedMoving;
        bool _doneMoving;
        bool _doneRotating;
        /// <summary>
        /// Read by both coroutines. The turn coroutine clears it when it acts on it, and the start
        /// of the next card clears it too.
        /// </summary>
        bool _forceStop;

        public Vector2Int GridPosition
        {
            get
            {
                // World X to column: with rounded x 7, left edge 1 and cell width 2, (7 - 1) / 2
                // gives column 3. Integer division drops any remainder.
                int posX = (Mathf.RoundToInt(transform.position.x) -
                            Mathf.RoundToInt(_gameManager.GameContext.LevelLeftTopCoords.x)) /
                           Mathf.RoundToInt(_gameManager.Grid.CellSize.x);

                // Z is negated, so rows count up as the robot goes toward negative Z.
                int posY = (Mathf.RoundToInt(-transform.position.z) -
                            Mathf.RoundToInt(_gameManager.GameContext.LevelLeftTopCoords.y)) /
                           Mathf.RoundToInt(_gameManager.Grid.CellSize.z);
                return new Vector2Int(posX, posY);
            }
        }

        public QuirkyCircuitsAstar.Enums.Direction Direction
        {
            get
            {
                // Rounding the facing gives a unit axis. A heading not close to one of the four
                // axes falls through to the error log and South.
                Vector3Int direction = Vector3Int.RoundToInt(transform.forward);

                if (direction == new Vector3Int(0, 0, 1))
                    return QuirkyCircuitsAstar.Enums.Direction.North;

                if (direction == Vector3Int.right)
                    return QuirkyCircuitsAstar.Enums.Direction.East;

                if (direction == Vector3Int.left)
                    return QuirkyCircuitsAstar.Enums.Direction.West;

                if (direction == new Vector3Int(0, 0, -1))
                    return QuirkyCircuitsAstar.Enums.Direction.South;

                Debug.LogError("Robot::Direction >> Getting the direction Didn't work, returning backward by default");
                return QuirkyCircuitsAstar.Enums.Direction.South;
            }
        }

        private void Awake()
        {
            _gameManager = GameManager.Instance;
        }

        public void ForceStop()
        {
            _forceStop = true;
        }

        public void StartMoveAnimation()
        {
            if (_audioSource)
                _audioSource.Play();

            foreach (Animator animator in _animators)
                animator.SetTrigger("StartMove");
        }

        public bool Move(Card card)
        {
            // The first call for a card starts the work; later calls only check the two done
            // flags. This must be polled until it returns true before a new card is passed in.
            if (!_startedMoving)
            {
                _forceStop = false;
                if (card.Rotation != Rotation.None)
                {
                    // The turn coroutine's first frame still writes the start rotation. The walk
                    // below therefore uses the heading from before this card's turn, and both run
                    // at the same time.
                    Rotate(card.Rotation);
                }
                else
                {
                    _doneRotating = true;
                }

                if (card.MoveAmount > 0)
                {
                    switch (card.Direction)
                    {
                        case AlvoVio.Ixletra.Direction.Forward:
                            _animationReversed = false;
                            Move(card.MoveAmount, transform.forward);
                            break;
                        case AlvoVio.Ixletra.Direction.Left:
                            _animationReversed = false;
                            Move(card.MoveAmount, -transform.right);
                            break;
                        case AlvoVio.Ixletra.Direction.Right:
                            _animationReversed = false;
                            Move(card.MoveAmount, transform.right);
                            break;
                        case AlvoVio.Ixletra.Direction.Backward:
                            // Only walking backward sets the reversed flag; it is otherwise only
                            // sent to other clients.
                            _animationReversed = true;
                            Move(card.MoveAmount, -transform.forward);
                            break;
                    }
                }
                else
                {
                    _doneMoving = true;
                }

                _startedMoving = true;

                return false;
            }

            
            // Clearing the flags here readies the robot for the next card.
            if (_doneMoving && _doneRotating)
            {
                _startedMoving = false;
                _doneMoving = false;
                _doneRotating = false;
                _forceStop = false;

                return true;
            }

            return false;
        }

        private void Move(int amount, Vector3 direction)
        {
            Vector3 cellSize = _gameManager.Grid.CellSize;
            // Starts from the rounded current position, which keeps its height. Only steps that
            // pass the checks are added.
            Vector3Int destPos = Vector3Int.RoundToInt(transform.position);

            bool hitObstacle = false;

            for (int i = 0; i < amount; i++)
            {
                // Every step is one cell long, using the cell's Z size whatever the direction.
                var worldDirection = Vector3Int.RoundToInt(direction) * Mathf.RoundToInt(cellSize.z);
                // The cell i + 1 steps ahead of the current position. Its height is zeroed only
                // for the comparisons below.
                Vector3 posToCheck = Vector3Int.RoundToInt(transform.position + worldDirection * (i + 1));
                Debug.DrawLine(transform.position, posToCheck, Color.red, 5f);
                posToCheck.y = 0;

                // Check outside the level
                float posX = _gameManager.GameContext.LevelLeftTopCoords.x;
                float posY = _gameManager.GameContext.LevelLeftTopCoords.y;
                float width = _gameManager.GameContext.Columns * _gameManager.Grid.CellSize.x;
                float height = _gameManager.GameContext.Rows * _gameManager.Grid.CellSize.z;

                // The negative height makes the rectangle extend toward lower Z from the top edge.
                // With top-left (0, 0), 5 columns, 4 rows and cell size 2, a cell is inside when 0
                // <= x < 10 and -8 < z <= 0.
                Rect outsideLevel = new Rect(posX, posY, width, -height);
                bool isOutsideLevel = true;
                if (posToCheck.x >= outsideLevel.x && posToCheck.x < outsideLevel.x + outsideLevel.width &&
                    posToCheck.z <= outsideLevel.y && posToCheck.z > outsideLevel.y + outsideLevel.height)
                {
                    isOutsideLevel = false;
                }

                // Undo movement and quit out of the loop if it doesn't fit inside
                if (isOutsideLevel)
                {
                    worldDirection = Vector3Int.zero;
                    EventManager.Instance.OnRobotCollided();
                    hitObstacle = true;
                    break;
                }

                // Check obstacles
                foreach (var obstacle in _gameManager.GameContext.ObstaclePositions)
                {
                    // Converts the obstacle's grid cell to world X and Z with the level origin and
                    // cell size. An obstacle at cell (2, 1), with origin (0, 0) and size 2, sits
                    // at (4, 0, -2).
                    if
                    (
                        new Vector3
                        (
                            (int)_gameManager.GameContext.LevelLeftTopCoords.x +
                            obstacle.x * (int)_gameManager.Grid.CellSize.x,
                            0,
                            -((int)_gameManager.GameContext.LevelLeftTopCoords.y +
                              obstacle.y * (int)_gameManager.Grid.CellSize.z)
                        ) == posToCheck
                    )
                    {
                        // Undo movement and quit if it doesn't fit inside
                        worldDirection = Vector3Int.zero;
                        EventManager.Instance.OnRobotCollided();
                        hitObstacle = true;
                        break;
                    }
                }

                if (hitObstacle)
                {
                    break;
                }

                // Reached only for a free cell. With three steps and an obstacle on the second,
                // destPos moves one cell, and the robot walks there and staggers.
                destPos += worldDirection;
            }

            StartCoroutine(StartMovement(destPos, hitObstacle));
        }

        IEnumerator StartMovement(Vector3 destPosition, bool hitObstacle)
        {
            _navMeshAgent.SetDestination(destPosition);
            _isRunning = true;
            // Keeps waiting while a path is being computed, the target is beyond the stopping
            // distance, a path is still held or the agent is still moving.
            while (_navMeshAgent.pathPending ||
                   _navMeshAgent.remainingDistance > _navMeshAgent.stoppingDistance ||
                   _navMeshAgent.hasPath ||
                   _navMeshAgent.velocity.sqrMagnitude != 0f
            )
            {
                // A force stop ends the walk early; the snap below then leaves the robot where a
                // replay has teleported it.
                if (_forceStop)
                {
                    _navMeshAgent.ResetPath();
                    _navMeshAgent.velocity = Vector3.zero;
                    break;
                }

                yield return null;
            }

            _isRunning = false;

            if (hitObstacle)
            {
                // The stagger plays on every client, followed by an extra pause.
                photonView.RPC("StaggerAnimation", RpcTarget.All);
                yield return new WaitForSeconds(PauseTimePerMove);
            }

            yield return new WaitForSeconds(PauseTimePerMove);

            // Removes any drift left by the agent so the next grid read is exact. After a force
            // stop, in the walk or the pause, the robot stays where a replay has teleported it;
            // the next card's start clears the request.
            if (_forceStop)
                destPosition = transform.position;
            transform.position = destPosition;

            // Clears the agent's path after the snap.
            _navMeshAgent.ResetPath();

            // Move(Card) reports the card finished once this and _doneRotating are both set.
            _doneMoving = true;
            yield return null;
        }

        public void Rotate(Rotation rot)
        {
            switch (rot)
            {
                case Rotation.Cw:
                    StartCoroutine(SlerpRotation(TimePerMove - 0.1f, transform.rotation,
                        transform.rotation * Quaternion.Euler(0, 90, 0)));
                    foreach (Animator animator in _animators)
                        if (animator.GetBool("TurningRight") == false)
                            animator.SetBool("TurningRight", true);
                    break;
                case Rotation.Ccw:
                    StartCoroutine(SlerpRotation(TimePerMove - 0.1f, transform.rotation,
                        transform.rotation * Quaternion.Euler(0, -90, 0)));
                    foreach (Animator animator in _animators)
                        if (animator.GetBool("TurningLeft") == false)
                            animator.SetBool("TurningLeft", true);
                    break;
                // The U-turn reuses the left-turn animation.
                case Rotation.UTurn:
                    StartCoroutine(SlerpRotation(TimePerMove - 0.1f, transform.rotation,
                        transform.rotation * Quaternion.Euler(0, 180, 0)));
                    foreach (Animator animator in _animators)
                        if (animator.GetBool("TurningLeft") == false)
                            animator.SetBool("TurningLeft", true);
                    break;
            }
        }

        public IEnumerator SlerpRotation(float time, Quaternion beginRot, Quaternion endRot)
        {
            float normalizedTime = 0;
            // Progress grows by frame time over the duration; 0.9 s at 60 fps adds about 0.0185
            // per frame. The last Slerp can fall just short of 1, which the snap below covers.
            while (normalizedTime <= 1f)
            {
                if (_forceStop)
                {
                    // Clears the flag as it stops the turn. The animation reset, snap and pause
                    // below still run.
                    _forceStop = false;
                    break;
                }

                transform.rotation = Quaternion.Slerp(beginRot, endRot, normalizedTime);
                normalizedTime += Time.deltaTime / time;
                yield return null;
            }

            // Reset turning animation
            foreach (Animator animator in _animators)
            {
                if (animator.GetBool("TurningLeft"))
                    animator.SetBool("TurningLeft", false);
                if (animator.GetBool("TurningRight"))
                    animator.SetBool("TurningRight", false);
            }

            // Make sure it's perfectly aligned
            Vector3 eulerAngles = transform.eulerAngles;
            // Rounds each angle to the nearest multiple of 90: yaw 89.6 becomes 90, and 359.7
            // becomes 360, the same heading as 0.
            eulerAngles.x = Mathf.Round(eulerAngles.x / 90) * 90;
            eulerAngles.y = Mathf.Round(eulerAngles.y / 90) * 90;
            eulerAngles.z = Mathf.Round(eulerAngles.z / 90) * 90;
            transform.eulerAngles = eulerAngles;

            // Wait for extra time
            yield return new WaitForSeconds(PauseTimePerMove);

            _doneRotating = true;
        }

        [PunRPC]
        protected void StaggerAnimation()
        {
            foreach (Animator animator in _animators)
                animator.SetTrigger("Stagger");
        }

        [PunRPC]
        private void Teleport(float posX, float posY, float posZ, float forX, float forY, float forZ)
        {
            // Rebuilds position and facing from the six values; the facing is applied with world
            // up as the roll reference.
            Vector3 pos = new Vector3(posX, posY, posZ);
            Vector3 forward = new Vector3(forX, forY, forZ);

            transform.position = pos;
            transform.rotation = Quaternion.LookRotation(forward, Vector3.up);

            ResetFollowers();
        }

        private void ResetFollowers()
        {
            // Searches the whole parent hierarchy, this robot included. Every follower is reset to
            // the first follower's leader position and facing.
            AIFollower[] followers = transform.parent.GetComponentsInChildren<AIFollower>();
            if (followers.Length > 0)
            {
                Vector3 leaderActualPos = followers[0].LeaderTransform.position;
                Vector3 leaderActualFor = followers[0].LeaderTransform.forward;

                foreach (AIFollower follower in followers)
                {
                    follower.ForceResetPosition(leaderActualPos, leaderActualFor);
                }
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Serialize writes while the stream is writing and reads otherwise, so the fields must
            // stay in this order on every client.
            stream.Serialize(ref _isRunning);
            stream.Serialize(ref _animationReversed);
        }
    }
}
