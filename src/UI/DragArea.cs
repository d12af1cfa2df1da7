using System;
using UnityEngine;

namespace MyBlocks.UI
{
    /// <summary>
    /// A panel dragged open by some units; at none it is minimized.
    /// </summary>
    public class DragArea : MonoBehaviour
    {
        public enum DragAreaState
        {
            Minimized,
            Open
        }

        [SerializeField] private float _dragProgressUnits;

        public event Action<DragAreaState> StateChanged = _ => { };

        public float DragProgressUnits => _dragProgressUnits;
        public DragAreaState State => _dragProgressUnits > 0 ? DragAreaState.Open : DragAreaState.Minimized;

        /// <summary>
        /// Opens the panel to units; StateChanged is raised when that changes the state.
        /// </summary>
        public void SetDragProgressUnits(float units)
        {
            DragAreaState previousState = State;
            _dragProgressUnits = Mathf.Max(0f, units);

            if (State != previousState)
                StateChanged(State);
        }
    }
}
