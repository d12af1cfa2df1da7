/*
 * On entering its state, turns on both hand IK targets, so LateUpdate pins the hands to them until
 * RestoreCosmetics.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class DabState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Dab();
        }
    }
}
