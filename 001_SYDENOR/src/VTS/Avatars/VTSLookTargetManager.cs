/*
 * Picks a transform for avatars to look at, at random by weight. SetTalk replaces all weights,
 * giving the speaker 4 and the listener 1. GetLookTarget then draws one target, so the speaker is
 * chosen four times in five.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public static class VTSLookTargetManager
    {
        private static Dictionary<Transform, int> _targets = new Dictionary<Transform, int>(); // Transform => Weight
        
        public static void SetTalk(VTSAvatar from, VTSAvatar to)
        {
            _targets.Clear();

            Add(from.LookTarget, 4);
            Add(to.LookTarget, 1);
        }

        private static void Add(Transform target, int weight)
        {
            // The same transform may be added twice, for example when from and to share a look
            // target. Its weights then add up, 4 + 1 = 5.
            if (_targets.ContainsKey(target))
               {
                   _targets[target] += weight;
                   return;
               }
               
               _targets.Add(target, weight);
        }
        
        /// <summary>
        /// Return the look target who will be selected
        /// </summary>
        public static Transform GetLookTarget()
        {
            int totalWeight = 0;
            foreach (var entry in _targets)
            {
                totalWeight += entry.Value;
            }

            // Random.Range with ints excludes the maximum, so the +1 gives a value from 1 to
            // totalWeight. With weights 4 and 1 the value is 1–5. The first entry whose running
            // sum reaches the value is returned, so an entry's chance matches its weight whatever
            // the enumeration order.
            int randomValue = UnityEngine.Random.Range(0, totalWeight) + 1;
            totalWeight = 0;
            foreach (var entry in _targets)
            {
                totalWeight += entry.Value;
                if (totalWeight >= randomValue)
                    return entry.Key;
            }

            // Should not happen except if there are no VTSLookTargets in the scene
            return null;
        }
    }  
}
