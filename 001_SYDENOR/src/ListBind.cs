/*
 * List bind for identical element types that copies items unchanged, inserting and replacing at
 * the same index on the other list.
 */
namespace SYDENOR {
    public class ListBind<V> : AbstractListBind<V, V> {
        public ListBind(IObservableList<V> source, IObservableList<V> target) : base(source, target, EBindType.TwoWay) { }
        public ListBind(IObservableList<V> source, IObservableList<V> target, EBindType bindType) : base(source, target, bindType) { }

        /// <summary>
        /// The sender's index is reused, so a source insert at 1 becomes Target.Insert(1, item).
        /// </summary>
        protected override void OnSourceItemInsert(IObservableList<V> sender, int index, V item) { TryUpdateTarget(() => { Target.Insert(index, item); });  }
        protected override void OnSourceItemChanged(IObservableList<V> sender, int index, V oldItem, V newItem) { TryUpdateTarget(() => { Target[index] = newItem; }); }

        protected override void OnTargetItemInsert(IObservableList<V> sender, int index, V item) { TryUpdateSource(() => { Source.Insert(index, item); }); }
        protected override void OnTargetItemChanged(IObservableList<V> sender, int index, V oldItem, V newItem) { TryUpdateSource(() => { Source[index] = newItem; }); }
    }
}
