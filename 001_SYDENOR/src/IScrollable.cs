/*
 * Read-only flag telling whether the implementer is currently being dragged.
 */
using UnityEngine;

namespace SYDENOR
{
    public interface IScrollable
    {
        bool Dragging { get; }
    }
}
