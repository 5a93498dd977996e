/*
 * Type-agnostic abstract base exposing a list's widgets, count, deselection check and item-add
 * attempt.
 */
using System.Collections;
using UnityEngine;

namespace SYDENOR {
    public abstract class UIBaseObservableList {
        public abstract IList GetWidgets();
        public abstract void CheckDeselection();
        public abstract void TryAddItem();
        public abstract int Count { get; }
    }
}
