using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    /// <summary>
    /// Sets "action" back to None as its state starts, so a request does not repeat. When the state
    /// exits, it gives its layer full weight; IsShowcasing treats any weight on layer 3 as
    /// showcasing.
    /// </summary>
    public class ShowcaseSet : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetInteger("action", (int)PlayerAnimator.PlayerAnimation.None);
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetLayerWeight(layerIndex, 1);
        }
    }
}
