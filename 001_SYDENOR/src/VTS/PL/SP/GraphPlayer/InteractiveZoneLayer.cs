/*
 * Marks a zone layer object with its integer depth for ordering.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class InteractiveZoneLayer : MonoBehaviour
    {
        public int layerDepth;
    }
}
