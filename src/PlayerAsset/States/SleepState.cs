/*
 * On entering its state, starts the sleeping particle system through PlayerAnimator, if one is
 * assigned.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class SleepState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Sleepy();
        }
    }
}
