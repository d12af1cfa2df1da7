/*
 * Moves its RectTransform to the shared stored position each time it is enabled. When destroyed,
 * it writes its current height back, with x fixed at -10 and z at 0.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.Demo
{
    public class DropdownLocationSetter : MonoBehaviour
    {
        private RectTransform rect;
        [SerializeField] private DropdownLocation location;

        private void OnEnable()
        {
            rect = GetComponent<RectTransform>();
            rect.position = location.GetLastPosition();
        }

        private void OnDestroy()
        {
            location.SetLastPosition((Vector3.up * rect.position.y) + (Vector3.right * -10));
        }
    }
}
