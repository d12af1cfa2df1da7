using UnityEngine;

namespace MyBlocks.UI
{
    /// <summary>
    /// Keeps its object at a world target plus an offset.
    /// </summary>
    public class UIWorldAnchor : MonoBehaviour
    {
        private Vector3 _offset;

        public Transform Target { get; private set; }

        public void SetTarget(Transform target, Vector3 offset = default)
        {
            Target = target;
            _offset = offset;
        }

        private void LateUpdate()
        {
            if (Target != null)
                transform.position = Target.position + _offset;
        }
    }
}
