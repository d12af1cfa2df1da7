using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// The crack overlay of one damaged block or panel: the damage texture of the stage that damage
    /// over hardness reaches.
    /// </summary>
    public class BlockDamageRenderer : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _spriteRenderer;

        private int _hardness;

        public void SetPosition(Vector2Int position)
        {
            transform.localPosition = new Vector3(position.x, position.y);
        }

        public void SetBlock(BlockDefinition block)
        {
            _hardness = block?.Hardness ?? 0;
        }

        public void SetPanel(Panel panel)
        {
            _hardness = panel?.Hardness ?? 0;
        }

        /// <summary>
        /// With four damage textures and hardness 4, each punch shows the next texture.
        /// </summary>
        public void SetDamage(int damage)
        {
            string[] textureIds = WorldBlockDamageRenderer.DamageTextureIds;
            int stage = _hardness > 0 ? Mathf.Clamp((damage * textureIds.Length - 1) / _hardness, 0, textureIds.Length - 1) : 0;
            _spriteRenderer.sprite = TextureManager.Instance.GetSprite(TextureManager.TextureType.Transparent, textureIds[stage]);
        }
    }
}
