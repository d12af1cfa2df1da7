/*
 * On entering its state, nudges the player's stored move and starts the burn smoke, sound and
 * _gravity change through PlayerAnimator.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class BurnState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().BurstMove();
            animator.GetComponent<PlayerAnimator>().Burn();
        }
    }
}
