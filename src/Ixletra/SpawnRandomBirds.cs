/*
 * Spawns a bird prefab at random intervals. The timer counts down each frame, and once it falls
 * below zero, a bird is created. The timer is then reset to a random span between the minimum and
 * maximum seconds.
 */
using AlvoVio.Ixletra;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;

namespace AlvoVio.Ixletra
{
    public class SpawnRandomBirds : MonoBehaviour
    {
        [SerializeField] private GameObject _birdPrefab;
        [SerializeField] private Rect _deadZone;
        [SerializeField] private float _spawnMinTimer = 10;
        [SerializeField] private float _spawnMaxTimer = 60;

        GameManager _gameManager;
        private float _timer;

        // Start is called before the first frame update
        void Start()
        {
            _gameManager = GameManager.Instance;
        }

        // Update is called once per frame
        void Update()
        {
            // The timer starts at zero, so the first bird appears on the first frame.
            _timer -= Time.deltaTime;

            if (_timer < 0)
            {
                Instantiate(_birdPrefab);
                _timer = Random.Range(_spawnMinTimer, _spawnMaxTimer);
            }
        }

        private void OnDrawGizmos()
        {
            // In the editor, shows a box 5 units tall at this position, sized to half the dead
            // zone's width and height.
            Gizmos.DrawCube(transform.position, new Vector3(_deadZone.width/2, 5, _deadZone.height/2));
        }
    }
}
