using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Something in a world that has an Animator.
    /// </summary>
    public class Entity : MonoBehaviour
    {
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Plays the named state of the entity's Animator.
        /// </summary>
        public void PlayAnimation(string animationStateName)
        {
            _animator.Play(animationStateName);
        }
    }
}
