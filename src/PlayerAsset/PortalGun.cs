/*
 * Keeps the portal's active state in line with this object: it is set once in Awake, switched on
 * in OnEnable and switched off in OnDisable.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset
{
    public class PortalGun : MonoBehaviour
    {
        public GameObject portal;

        private void Awake()
        {
            portal.SetActive(gameObject.activeInHierarchy);
        }

        private void OnEnable()
        {
            portal.SetActive(true);
        }

        private void OnDisable()
        {
            portal.SetActive(false);
        }
    }
}
