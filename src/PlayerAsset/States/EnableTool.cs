/*
 * Shows the cosmetic at index cosmeticTool while its state runs, through ToggleCosmetics on entry
 * and exit. Index 3 switches the armour instead, and indices past the array do nothing.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class EnableTool : StateMachineBehaviour
    {
        public int cosmeticTool;
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().ToggleCosmetics(cosmeticTool, true);
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().ToggleCosmetics(cosmeticTool, false);
        }
    }
}
