/*
 * Three path roots; StreamingAssetsPath is zero and so the default value.
 */
using UnityEngine;

namespace ValneNix
{
    public enum GifPath { StreamingAssetsPath, PersistentDataPath, TemporaryCachePath }
}
