/*
 * Styles a Selectable in two layers. The Selectable's color block comes from the main style, and a
 * set of content graphics is tinted from a separate content style. The content graphics are direct
 * children named Icon, Image or Text, or else an explicit override list. The content key depends
 * on hover state and interactability, and Update re-tints the content whenever the Selectable's
 * interactable state flips. Outside play mode the Selectable is looked up on demand, because
 * otherwise _target is set only in OnInit. Pointer enter and exit set Hovered and reapply both
 * layers.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.UIStyle
{
    // Apply a style on a selectable object and its content
    public class UISelectableStyle: UIGraphicStyle, IPointerEnterHandler, IPointerExitHandler
    {
        public string ContentStyleKey
        {
            get => _contentStyleKey;
            set
            {
                _contentStyleKey = value;
            }
        }

        public string HoverContentStyle
        {
            get => _hoverContentStyle;
            set
            {
                _hoverContentStyle = value;
            }
        }
        
        public bool Hovered { get; private set; }

        [SerializeField] protected string _contentStyleKey = "";  // Content style by default is "[styleKey]_content".
        [SerializeField] protected string _hoverContentStyle = "";  // Content style when the object is hovered.
        /// <summary>
        /// Explicit content list. When it is non-empty, it replaces the child search completely.
        /// </summary>
        [SerializeField] public Graphic[] _contentOverride = null;  // Gameobjects that we want to color with the content style (if null we look in the children)
        /// <summary>
        /// When false, FindContentInChildren adds nothing, so without an override the content list
        /// stays empty.
        /// </summary>
        [SerializeField] private bool _findGraphicChildren = true;
        
        /// <summary>
        /// Cached result of FindContent. The override editors set it to null so that the next
        /// UpdateContentStyle rebuilds it.
        /// </summary>
        private List<Graphic> _content;
        private Selectable _target;

        /// <summary>
        /// Last seen IsInteractable value, which Update compares against to detect a change.
        /// </summary>
        private bool _interactableState;
        
        /// <summary>
        /// Base OnInit is called last, so its UpdateStyle runs after _target and the content have
        /// been found.
        /// </summary>
        protected override void OnInit()
        {
            _target = GetComponent<Selectable>();
            
            if (_target == null)
            {
                Utils.LogWarning("No Selectable component on : " + transform.GetHierarchyNames());
            }
            else
            {
                _interactableState = _target.IsInteractable();
                CheckEditorTarget();
                FindContent();
            }
            
            base.OnInit();
        }

        /// <summary>
        /// Replaces the base behavior completely: the Graphic is not tinted directly. Instead the
        /// Selectable's color transition block gets the style's four colors, and the selected state
        /// uses the highlighted color.
        /// </summary>
        public override void ApplyStyle(Style style)
        {
            CheckEditorTarget();
            if (style != null && _target != null)
            {
                // ColorBlock is a struct, so it is copied, edited and assigned back for the change
                // to take effect.
                var colors = _target.colors;
                colors.normalColor = style.NormalColor;
                colors.highlightedColor = style.HighlightedColor;
                colors.selectedColor = style.HighlightedColor;
                colors.pressedColor = style.PressedColor;
                colors.disabledColor = style.DisabledColor;
                _target.colors = colors;
            }
        }
        
        public override void UpdateStyle()
        {
            base.UpdateStyle();
            UpdateContentStyle();
        }

        public void SetContentStyleKey(string contentStyleKey)
        {
            _contentStyleKey = contentStyleKey;
            UpdateContentStyle();
        }

        private void Update()
        {
            if (_target != null && _target.IsInteractable() != _interactableState)
            {
                _interactableState = _target.IsInteractable();
                UpdateContentStyle();
            }
        }

        public void UpdateContentStyle()
        {
            CheckEditorTarget();
            if (_target != null)
            {
                if (_content == null)
                {
                    FindContent();
                }

                var style = StyleManager.Instance.GetStyle(GetContentKey());
                if (style != null && _content.Count > 0)
                {
                    // Content uses only the NormalColor or DisabledColor of the content style.
                    // Hover is shown by choosing a different key, not through the style's
                    // highlighted color.
                    var col = _target.IsInteractable() ? style.NormalColor : style.DisabledColor;
                    foreach (var graphic in _content)
                    {
                        if (graphic != null)
                        {
                            graphic.color = col;
                        }
                        else
                        {
                            Debug.LogWarning("Null item in _content: " + transform.GetHierarchyNames());
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Example: with style key "main" and no overrides, the key is "main_content", or
        /// "main_content_hover" when hovered and interactable. With _hoverContentStyle set to
        /// "accent", a hover gives "accent" instead.
        /// </summary>
        protected virtual string GetContentKey()
        {
            var contentKey = _contentStyleKey;
            if (string.IsNullOrEmpty(contentKey))
            {
                contentKey = _styleKey + "_content";
            }

            if (Hovered && _target.IsInteractable())
            {
                if (string.IsNullOrEmpty(_hoverContentStyle))
                {
                    contentKey += "_hover";
                }
                else
                {
                    contentKey = _hoverContentStyle;
                }
            }
            
            return contentKey;
        }

        /// <summary>
        /// Unlike the base, this looks up the Selectable and rebuilds the content list on every
        /// call, so the result reflects the current hierarchy and override list.
        /// </summary>
        public override void GetChangedComponents(List<Object> objects)
        {
            base.GetChangedComponents(objects);
            var target = GetComponent<Selectable>();
            if (target != null)
            {
                objects.Add(target);
                objects.AddNotNull(target.targetGraphic);
            }
            CheckEditorTarget();
            FindContent();
            objects.AddRange(_content.ConvertAll(c => (Object) c));
        }

        private void CheckEditorTarget()
        {
            if (_target == null && !Application.isPlaying)
            {
                _target = GetComponent<Selectable>();
            }
        }
        
        private void FindContent()
        {
            if (_contentOverride != null && _contentOverride.Length > 0)
            {
                _content = new List<Graphic>(_contentOverride);
                return;
            }

            _content = new List<Graphic>();
            FindContentInChildren(transform);

            // For a TMP_InputField, the children of its text viewport are searched too; the
            // Contains check keeps a graphic from being added twice.
            if (_target is TMP_InputField field)
            {
                FindContentInChildren(field.textViewport);
            }
        }

        private void FindContentInChildren(Transform t)
        {
            if (!_findGraphicChildren)
            {
                return;
            }
            
            // Only direct children are checked, not deeper descendants. The Selectable's own
            // target graphic is excluded, so the color block and the content tint never both drive
            // it.
            foreach (Transform child in t)
            {
                var content = child.GetComponent<Graphic>();
                if (content != null && content != _target.targetGraphic && !_content.Contains(content))
                {
                    if (content.name.StartsWith("Icon") || content.name.StartsWith("Image") || content.name.StartsWith("Text"))
                    {
                        _content.Add(content);
                    }
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Hovered = true;
            UpdateStyle();
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            Hovered = false;
            UpdateStyle();
        }

        /// <summary>
        /// Rebuilds the override array and clears the cache so the content is recomputed on the
        /// next UpdateContentStyle. A graphic already in the list is ignored.
        /// </summary>
        public void AddContentOverride(Graphic graphic)
        {
            if (graphic == null)
            {
                return;
            }
            
            var list = new List<Graphic>(_contentOverride);
            if (!list.Contains(graphic))
            {
                list.Add(graphic);

                _contentOverride = list.ToArray();
                _content = null;
            }
        }
        
        public void RemoveContentOverride(Graphic graphic)
        {
            if (graphic == null)
            {
                return;
            }

            var list = new List<Graphic>(_contentOverride);
            if (list.Contains(graphic))
            {
                list.Remove(graphic);
            
                _contentOverride = list.ToArray();
                _content = null;
            }
        }
    }
}
