/*
 * Sets "action" back to None. On exit it also drops its layer's weight to zero and restores the
 * cosmetics hidden by PlayAnimation.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class ShowcaseReset : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // On entry the reset happens only for the state named "Feeder", so an emote request is
            // consumed once that state is reached.
            if (stateInfo.IsName("Feeder"))
            {
                animator.SetInteger("action", (int)PlayerAnimator.PlayerAnimation.None);
            }
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetInteger("action", (int)PlayerAnimator.PlayerAnimation.None);
            animator.SetLayerWeight(layerIndex, 0);
            animator.GetComponent<PlayerAnimator>().RestoreCosmetics();
        }
    }
}
