/*
 * Hides a fog effect once a Robot enters its trigger and shares the taken flag over Photon so
 * other clients hide it too.
 */
using Photon.Pun;
using UnityEngine;

namespace AlvoVio.Ixletra
{
	public class FogTile : MonoBehaviourPun, IPunObservable
	{
		[SerializeField] private bool _taken = false;
		[SerializeField] private GameObject _disableObject;

		private ParticleSystem _particleSystem;

		private void Start()
        {
			_particleSystem = GetComponent<ParticleSystem>();
        }

        private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.TryGetComponent<Robot>(out var robot))
			{
				_taken = true;

				if (_particleSystem)
					_particleSystem.Stop();
				else
					_disableObject.SetActive(false);
			}
		}


		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			// Only a tile not yet taken reacts to a received true value; once taken, the flag is
			// still exchanged but nothing is hidden again.
			if (_taken == false)
			{
				stream.Serialize(ref _taken);

				if (_taken)
				{
					if (_particleSystem)
						_particleSystem.Stop();
					else
						_disableObject.SetActive(false);
				}
			}
			else
            {
				stream.Serialize(ref _taken);
			}

			Debug.Log(_taken);
		}
	}
}
