/*
 * Holds one shared position for dropdown panels, reset to (-10, 0, 0) in Start, so a panel shown
 * later can reopen where the last one was.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.Demo
{
    public class DropdownLocation : MonoBehaviour
    {
        [SerializeField] private Vector3 lastPosition;

        private void Start()
        {
            lastPosition = new Vector3(-10, 0, 0);
        }

        public Vector3 GetLastPosition()
        {
            return lastPosition;
        }

        public void SetLastPosition(Vector3 lp)
        {
            lastPosition = lp;
        }
    }
}
