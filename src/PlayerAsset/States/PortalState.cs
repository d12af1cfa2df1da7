using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    /// <summary>
    /// On entering, plays the portal sound and turns the player to a full side profile. On exit,
    /// returns to the three-quarter angle and reactivates the root hidden by Disappear.
    /// </summary>
    public class PortalState : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().OpenPortal();
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().ClosePortal();
            animator.GetComponent<PlayerAnimator>().Reappear();
        }
    }
}
