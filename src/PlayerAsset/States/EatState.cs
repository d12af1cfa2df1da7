/*
 * On entering its state, plays the eating sound, index 5, through PlayerAnimator.Eat.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class EatState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Eat();
        }
    }
}
