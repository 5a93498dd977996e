/*
 * Exposes a serialized texture-mask material statically through the persistent singleton instance.
 */
using UE = UnityEngine;

namespace SYDENOR
{
    public class MaskAssets : PersistentSingleton<MaskAssets>
    {
        [UE.SerializeField] private UE.Material _textureMaskMaterial;
        public static UE.Material TextureMaskMaterial => Instance._textureMaskMaterial;
    }
}
