/*
 * Raises Jumped when Space is pressed on the local player's object while it stands on a non-air
 * block; subscribers perform the jump.
 */
using System;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// The local player's controls.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public event Action Jumped = () => { };

        private void Update()
        {
            Player player = GetComponent<Player>();
            if (player == Player.GetLocalPlayer() && Input.GetKeyDown(KeyCode.Space) && player.SharedPlayer.IsGrounded)
                Jumped();
        }
    }
}
