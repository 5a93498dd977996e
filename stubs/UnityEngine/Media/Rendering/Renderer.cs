// Stand-in for the Unity engine: renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer) and Mesh.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Mesh data; the stand-in keeps only the names of its blend shapes.
    /// </summary>
    public class Mesh : Object
    {
        private readonly List<string> _blendShapeNames = new List<string>();

        public int blendShapeCount
        {
            get { return _blendShapeNames.Count; }
        }

        public string GetBlendShapeName(int shapeIndex)
        {
            return _blendShapeNames[shapeIndex];
        }

        /// <summary>
        /// Index of the named blend shape, or -1.
        /// </summary>
        public int GetBlendShapeIndex(string blendShapeName)
        {
            return _blendShapeNames.IndexOf(blendShapeName);
        }
    }

    /// <summary>
    /// Draws something with materials. Nothing is drawn: the materials and settings are kept.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private bool _materialsInstanced;

        public bool receiveShadows { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>
        /// The first material, copied for this renderer alone at first use.
        /// </summary>
        public Material material
        {
            get
            {
                Material[] own = materials;
                return own.Length > 0 ? own[0] : null;
            }
            set
            {
                sharedMaterial = value;
                _materialsInstanced = true;
            }
        }

        /// <summary>
        /// The materials, copied for this renderer alone at first use.
        /// </summary>
        public Material[] materials
        {
            get
            {
                if (!_materialsInstanced)
                {
                    for (int i = 0; i < _sharedMaterials.Length; i++)
                    {
                        if (_sharedMaterials[i] != null)
                        {
                            _sharedMaterials[i] = new Material(_sharedMaterials[i]);
                        }
                    }
                    _materialsInstanced = true;
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                _materialsInstanced = true;
            }
        }

        /// <summary>
        /// Refreshes the global illumination of the materials; there is no lighting to refresh.
        /// </summary>
        public void UpdateGIMaterials()
        {
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A renderer of a deformable mesh, with blend shape weights.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _blendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        public void SetBlendShapeWeight(int index, float value)
        {
            _blendShapeWeights[index] = value;
        }
    }

    /// <summary>
    /// Draws a sprite in the scene.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
