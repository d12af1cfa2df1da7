/*
 * On entering its state, plays the fart particle system through PlayerAnimator, if one is
 * assigned.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class FartState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Fart();
        }
    }
}
