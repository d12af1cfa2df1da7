/*
 * Holds six materials assigned in the Unity inspector and exposes them through read-only
 * properties; TextureManager loads the first such asset found in Resources and binds each material
 * to its atlas.
 */
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// The asset menu entry creates the instance these six properties are read from.
    /// </summary>
    [CreateAssetMenu(fileName = "New Material Data", menuName = "MyBlocks/Texture Material Data")]
    public class TextureMaterialData : ScriptableObject
    {
        [SerializeField]
        private Material _opaqueMaterial;
        public Material OpaqueMaterial => _opaqueMaterial;

        [SerializeField]
        private Material _transparentMaterial;
        public Material TransparentMaterial => _transparentMaterial;

        [SerializeField]
        private Material _liquidMaterial;
        public Material LiquidMaterial => _liquidMaterial;

        [SerializeField]
        private Material _itemsMaterial;
        public Material ItemsMaterial => _itemsMaterial;

        [SerializeField]
        private Material _uiMaterial;
        public Material UIMaterial => _uiMaterial;

        [SerializeField]
        private Material _uiMaskedMaterial;
        public Material UIMaskedMaterial => _uiMaskedMaterial;
    }
}
