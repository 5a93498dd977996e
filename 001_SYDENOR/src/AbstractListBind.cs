/*
 * Mirrors two observable lists position by position, with item conversion left to subclasses.
 * Removals, moves and clears are forwarded with the same indices, so both lists must hold the same
 * number of items in the same order for these to reach the matching element. Insertions and item
 * changes are abstract, and all forwarding passes through the guarded TryUpdate helpers of the
 * base class.
 */
namespace SYDENOR {
    public abstract class AbstractListBind<SV, TV> : AbstractGenericBind<IObservableList<SV>, IObservableList<TV>> {
        protected AbstractListBind(IObservableList<SV> source, IObservableList<TV> target) : base(source, target, EBindType.TwoWay) { }
        protected AbstractListBind(IObservableList<SV> source, IObservableList<TV> target, EBindType bindType) : base(source, target, bindType) { }

        /// <summary>
        /// Rebuilds the non-authoritative list: clear it with the opposite guard lowered, then
        /// replay every item in order as an insert at its index. For a source of [a, b] this
        /// inserts a at 0, then b at 1, into the emptied target.
        /// </summary>
        protected override void UpdateBind() {
            if (BindType != EBindType.OneWayToSource) {
                _allowSourceUpdate = false;
                Target.Clear();
                _allowSourceUpdate = true;
                for (int i = 0; i < Source.Count; ++i)
                    OnSourceItemInsert(Source, i, Source[i]);
            } else {
                _allowTargetUpdate = false;
                Source.Clear();
                _allowTargetUpdate = true;
                for (int i = 0; i < Target.Count; ++i)
                    OnTargetItemInsert(Target, i, Target[i]);
            }
        }

        /// <summary>
        /// Subscription happens from the base constructor, after the initial UpdateBind.
        /// </summary>
        protected override void SubscribeToEvents() {
            Source.OnClear += OnSourceClear;
            Source.OnItemInserted += OnSourceItemInsert;
            Source.OnItemRemoved += OnSourceItemRemoved;
            Source.OnItemMoved += OnSourceItemMoved;
            Source.OnItemChanged += OnSourceItemChanged;

            Target.OnClear += OnTargetClear;
            Target.OnItemInserted += OnTargetItemInsert;
            Target.OnItemRemoved += OnTargetItemRemoved;
            Target.OnItemMoved += OnTargetItemMoved;
            Target.OnItemChanged += OnTargetItemChanged;
        }

        protected override void UnsubscribeFromEvents() {
            Source.OnClear -= OnSourceClear;
            Source.OnItemInserted -= OnSourceItemInsert;
            Source.OnItemRemoved -= OnSourceItemRemoved;
            Source.OnItemMoved -= OnSourceItemMoved;
            Source.OnItemChanged -= OnSourceItemChanged;

            Target.OnClear -= OnTargetClear;
            Target.OnItemInserted -= OnTargetItemInsert;
            Target.OnItemRemoved -= OnTargetItemRemoved;
            Target.OnItemMoved -= OnTargetItemMoved;
            Target.OnItemChanged -= OnTargetItemChanged;
        }

        /// <summary>
        /// Example: removing index 2 from the source removes index 2 from the target; a move from 0
        /// to 3 is repeated as Move(0, 3) on the other list.
        /// </summary>
        protected void OnSourceClear(IObservableList<SV> sender, System.Collections.Generic.List<SV> oldItems) { TryUpdateTarget(() => { Target.Clear(); }); }
        protected void OnSourceItemRemoved(IObservableList<SV> sender, int index, SV item) { TryUpdateTarget(() => { Target.RemoveAt(index); }); }
        protected void OnSourceItemMoved(IObservableList<SV> sender, int index, int newIndex, SV item) { TryUpdateTarget(() => { Target.Move(index, newIndex); }); }

        protected void OnTargetClear(IObservableList<TV> sender, System.Collections.Generic.List<TV> oldItems) { TryUpdateSource(() => { Source.Clear(); }); }
        protected void OnTargetItemRemoved(IObservableList<TV> sender, int index, TV item) { TryUpdateSource(() => { Source.RemoveAt(index); }); }
        protected void OnTargetItemMoved(IObservableList<TV> sender, int index, int newIndex, TV item) { TryUpdateSource(() => { Source.Move(index, newIndex); }); }

        /// <summary>
        /// Subclass handlers must call the guarded helpers, otherwise both the direction checks and
        /// the echo guard are bypassed.
        /// </summary>
        protected abstract void OnSourceItemInsert(IObservableList<SV> sender, int index, SV item);
        protected abstract void OnSourceItemChanged(IObservableList<SV> sender, int index, SV oldItem, SV newItem);

        protected abstract void OnTargetItemInsert(IObservableList<TV> sender, int index, TV item);
        protected abstract void OnTargetItemChanged(IObservableList<TV> sender, int index, TV oldItem, TV newItem);
    }
}
