/*
 * Base for list item widgets. Index calls OnIndexChanged only when the stored index actually
 * changes; it starts at -1, so a first assignment of 0 fires it. _applicationQuitting records that
 * OnApplicationQuit has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public abstract class UIAbstractObservableListItem : MonoBehaviour
    {
        public abstract void SetSelected(bool value);

        public int Index
        {
            get => _index;
            set
            {
                if (_index != value) {
                    _index = value;
                    OnIndexChanged();
                }
            }
        }

        protected virtual void OnIndexChanged() {}

        protected int _index = -1;

        protected bool _applicationQuitting;
        
        private void OnApplicationQuit()
        {
            _applicationQuitting = true;
        }
    }
}
