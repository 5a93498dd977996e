/*
 * Base for list items that display a named data object and are created with their position in the
 * list.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR.VTS.PL
{
    public class UINamedItem<T> : MonoBehaviour where T : NamedDataObject
    {
        public T Item { get; private set; }

        [SerializeField] protected TMP_Text _nameField = null;
        
        public virtual void Init(T item, int index)
        {
            Item = item;

            // A null item is stored but leaves the label as it was.
            if (item != null)
            {
                var name = item.Name.GetText(true).Value.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    // A blank or whitespace name falls back to the localized type name plus a
                    // 1-based number: index 0 gives suffix 1.
                    SetName(VTSEngine.GetProjectText(item.GetType().Name) + " " + (index + 1));
                }
                else
                {
                    SetName(name);
                }
            }
        }

        protected void SetName(string name)
        {
            _nameField.VariableTextBind(name);
            gameObject.name = _nameField.text;
        }
    }
}
