/*
 * Restarts the idle timer when its state is entered. It restarts it again on each update while
 * "velocity" is above 0.01 or the skate layer has weight, so "idling" grows only while standing
 * still off the skateboard.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class IdleState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().ResetIdleTimer();
        }

        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (animator.GetFloat("velocity") > 0.01f || animator.GetLayerWeight(1) > 0)
            {
                animator.GetComponent<PlayerAnimator>().ResetIdleTimer();
            }
        }
    }
}
