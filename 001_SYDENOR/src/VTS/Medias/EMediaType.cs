/*
 * Bit flags for media kinds; All equals 15, while None is its own bit, 16.
 */
using System;
using UnityEngine;

namespace SYDENOR.VTS.Medias
{
    [System.Flags]
    public enum EMediaType
    {
        Image = 1,
        Movie = 2,
        Sound = 4,
        PDF = 8,
        All = Image | Movie | Sound | PDF,
        None = 16
    }
}
