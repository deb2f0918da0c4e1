/*
 * Animator state behaviour that passes every entry into the state it is attached to on to the
 * EventManager, along with the animator, state info and layer.
 */
using UnityEngine;

namespace AlvoVio.Ixletra
{
    public class OnAnimationTransitionEvent : StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            EventManager.Instance.OnAnimationStateEntered(animator, stateInfo, layerIndex);
        }

    }
}
