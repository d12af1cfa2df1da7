/*
 * On entering its state, activates the left-hand IK target, so LateUpdate moves the left hand
 * there until RestoreCosmetics.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class FacepalmState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Facepalm();
        }
    }
}
