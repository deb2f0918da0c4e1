/*
 * Hides this tutorial canvas while a cutscene object is active, fades it in otherwise, and keeps
 * the game UI faded out while the tutorial runs. Update sets both animators' "FadeIn" flags every
 * frame. TutorialActive(false) ends the tutorial, deactivates this object and lets the game UI
 * fade back in.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
	public class TutorialCanvas : MonoBehaviour
	{
		[SerializeField] private GameUIManager _gameUIManager;
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private Animator _animator;
		[SerializeField] private bool _tutorialActive = true;
		[SerializeField] private GameObject _cutscene;

		private Animator _gameUIManagerAnimator;
		private void Start()
		{
			// The GameUI from GameManager replaces any inspector value, and its animator is looked
			// up only when that UI exists.
			_gameUIManager = GameManager.Instance.GameUI;
			_animator = GetComponent<Animator>();
			_canvasGroup = GetComponent<CanvasGroup>();

			if (_gameUIManager)
			{
				_gameUIManagerAnimator = _gameUIManager.gameObject.GetComponent<Animator>();
			}
			
		}

		public void Update()
		{
			if (_canvasGroup && _cutscene)
			{
				// Check if the cutscene is active. If it is, disable interaction with the canvas group and set its alpha to 0.
				if (_cutscene.activeInHierarchy)
				{
					_canvasGroup.interactable = false;
					_canvasGroup.alpha = 0;
					_animator.SetBool("FadeIn", false);
					if (_gameUIManager)
					{
						_gameUIManagerAnimator.SetBool("FadeIn", false);
					}
				}
				else
				{
					// Cutscene is not active.
					_canvasGroup.interactable = true;
					_animator.SetBool("FadeIn", true);
					if (Input.GetKeyDown(KeyCode.F6))
					{
						TutorialActive(false);
					}
				}
			}

			// While the tutorial is active, this forces the game UI's FadeIn to false every frame,
			// overriding any other setting.
			if (_tutorialActive && _gameUIManager)
			{
				_gameUIManagerAnimator.SetBool("FadeIn", !_tutorialActive);
			}
		}

		public void TutorialActive(bool tutorialActive)
		{
			_tutorialActive = tutorialActive;
			gameObject.SetActive(tutorialActive);
			if (_gameUIManager)
			{
				_gameUIManagerAnimator.SetBool("FadeIn", !_tutorialActive);
			}
		}

		/// <summary>
		/// Disabling the object by any route ends the tutorial, so the game UI fades back in.
		/// </summary>
		public void OnDisable()
		{
			TutorialActive(false);
		}
	}
}
