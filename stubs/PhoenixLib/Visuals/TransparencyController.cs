// Stand-in for the maker's visuals library (PhoenixLib.Visuals), written from its callers.
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixLib.Visuals
{
    /// <summary>
    /// Fades the materials of the renderers of its object and children, and puts back the colours
    /// they had before.
    /// </summary>
    public class TransparencyController : MonoBehaviour
    {
        private readonly Dictionary<Material, Color> _originalColors = new Dictionary<Material, Color>();

        public void SetTransparency(float alpha)
        {
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.materials)
                {
                    if (!_originalColors.TryGetValue(material, out Color color))
                        _originalColors[material] = color = material.color;

                    color.a = alpha;
                    material.color = color;
                }
            }
        }

        public void RestoreOriginalValues()
        {
            foreach (KeyValuePair<Material, Color> original in _originalColors)
                original.Key.color = original.Value;

            _originalColors.Clear();
        }
    }
}
