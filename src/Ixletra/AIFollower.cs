/*
 * Moves a follower after a NavMeshAgent leader by writing its transform each frame, keeping a
 * fixed offset and easing its facing toward the leader's. Start randomises animation speed and
 * phase and, unless _forceIdle is set, turns off the follower's own agent and snaps it onto the
 * leader. Update then walks toward the offset point, or snaps and plays random idles once the
 * leader has arrived; with _forceIdle it only cycles idles.
 */
using UnityEngine;
using UnityEngine.AI;

namespace AlvoVio.Ixletra
{
    public class AIFollower : MonoBehaviour
    {
        public Transform LeaderTransform { get { return _leader.transform; } }
        [SerializeField] private NavMeshAgent _leader;
        [SerializeField] private Animator _animator;
        [SerializeField] private ParticleSystem _walkingParticle;
        NavMeshAgent _agent;

        [SerializeField] private Vector3 _offsetFromLeader = Vector3.zero;
        [SerializeField] private float _idleChangeTime = 5f;
        [SerializeField] private int _idleAnimsCount = 4;
        /// <summary>
        /// Starts at 5 whatever _idleChangeTime holds; it resets to _idleChangeTime after each idle
        /// switch.
        /// </summary>
        private float _idleAnimTimer = 5;
        [SerializeField] private float _snapRadius = 0.075f;
        [SerializeField] private float _moveSpeed = 3.5f;

        [SerializeField] private bool _forceIdle = false;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            
        }

        private void Start()
        {
            if (!_forceIdle)
            {
                _agent.enabled = false;
            }

            _animator.speed = Random.Range(0.9f, 1.1f);
            _animator.SetFloat("Speed", Random.Range(0.9f, 1.1f));
            _animator.SetFloat("CycleOffset", Random.Range(0f, 0.1f));

            if (!_forceIdle)
            {
                transform.position = _leader.transform.position + _offsetFromLeader;
                transform.forward = _leader.transform.forward;
            }
        }

        private void Update()
        {
            if (!_forceIdle)
            {
                Vector3 expectedPosition = _leader.transform.position + _offsetFromLeader;

                // One step is speed times frame time, e.g. 3.5 × 0.02 s = 0.07 units, so a target
                // farther than that is approached one step per frame.
                if (Vector3.Distance(transform.position, expectedPosition) > Time.deltaTime * _moveSpeed)
                {
                    transform.position = Vector3.MoveTowards(transform.position, expectedPosition, Time.deltaTime * _moveSpeed);

                    if (!_walkingParticle.isPlaying)
                    {
                        _walkingParticle.Play();
                    }

                    _animator.SetFloat("Velocity", _moveSpeed);
                    _animator.SetFloat("Speed", 1);
                }
                else if (Vector3.Distance(LeaderTransform.position, _leader.pathEndPosition) < Time.deltaTime * _moveSpeed)
                {
                    // Reached only with the follower within one step and the leader within one
                    // step of its path end; while the leader still moves, neither branch runs and
                    // the animator keeps its walking values.
                    transform.position = expectedPosition;
                    _animator.SetFloat("Velocity", 0f);

                    if (_walkingParticle.isPlaying)
                    {
                        _walkingParticle.Stop();
                    }

                    _idleAnimTimer -= Time.deltaTime;

                    if (_idleAnimTimer <= 0f)
                    {
                        // The int Random.Range excludes its upper bound, so a count of 4 fires
                        // Idle0Trigger to Idle3Trigger.
                        _animator.SetTrigger("Idle" + Random.Range(0, _idleAnimsCount) + "Trigger");
                        _idleAnimTimer = _idleChangeTime;
                    }
                }
            }
            else
            {
                _idleAnimTimer -= Time.deltaTime;

                if (_idleAnimTimer <= 0f)
                {
                    _animator.SetTrigger("Idle" + Random.Range(0, _idleAnimsCount) + "Trigger");
                    _idleAnimTimer = _idleChangeTime;
                }
            }

            // Runs in every mode and moves the facing 10% of the way toward the leader's per
            // frame.
            transform.forward = Vector3.Lerp(transform.forward, _leader.transform.forward, 0.1f);
        }

        public void ForceResetPosition(Vector3 position, Vector3 forward)
        {
            transform.position = position + _offsetFromLeader;
            transform.forward = forward;
        }
    }
}
