/*
 * Stateless helpers for avatar motion: a sine ease-in curve, the nearest transform two hierarchies
 * share, and angle wrapping through Utils.ModCentered with a 360 period.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SYDENOR.VTS.Avatars
{
    public class BlendShapeUtils
    {
        public static float EaseSineIn(float t, float b, float c, float d)
        {
            // Runs from b at t = 0 to b + c at t = d, because the cosine of pi/2 is 0 and leaves
            // -c*0 + c + b.
            return -c * Mathf.Cos((t / d) * (Mathf.PI / 2)) + c + b;
        }

        public static Transform GetCommonAncestor(Transform xform1, Transform xform2)
        {
            //if its on the same object
            List<Transform> parents = new List<Transform>()
            {
                xform1
            };

            while (xform1.parent != null)
            {
                xform1 = xform1.parent;
                parents.Add(xform1);
            }

            // Climbs from xform2 until it reaches xform1 or one of its ancestors; if xform2 is
            // already on that chain, it is returned unchanged.
            while (xform2.parent != null && !(parents.Contains(xform2)))
            {
                xform2 = xform2.parent;
            }
            if (!parents.Contains(xform2))
            {
                return null;
            }
            return xform2;
        }

        public static float NormalizedDegAngle(float degrees)
        {
            return Utils.ModCentered(degrees, 360F);
        }
    }
}
