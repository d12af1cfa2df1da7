/*
 * On entering its state, asks PlayerAnimator to play the death sound, index 7, if a
 * SoundController is present.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class DieState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Die();
        }
    }
}
