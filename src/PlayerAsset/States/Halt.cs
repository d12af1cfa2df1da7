/*
 * Overrides the state entry and exit callbacks with empty bodies, so no work is done when its
 * state starts or ends.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class Halt : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
