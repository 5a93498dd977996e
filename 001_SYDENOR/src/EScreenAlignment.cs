/*
 * Nine screen anchors in row order, top row first, left to right within each row.
 */
using UnityEngine;

namespace SYDENOR
{
    public enum EScreenAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
}
