/*
 * Extends selectable styling with a second main style, used while the Toggle is on or while
 * ForceOnStyle is set, and an optional on-variant of the content style. TargetToggle finds the
 * Toggle on demand and, in play mode, registers a listener so every value change reapplies the
 * style.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.UIStyle
{
    public class UIToggleStyle : UISelectableStyle
    {
        public string OnStyleKey
        {
            get => _onStyleKey;
            set
            {
                _onStyleKey = value;
            }
        }
        
        public string OnContentStyleKey
        {
            get => _onContentStyleKey;
            set
            {
                _onContentStyleKey = value;
            }
        }
        
        [SerializeField] protected string _onStyleKey = ""; // On style by default is "[styleKey]_toggle_on".
        [SerializeField] protected string _onContentStyleKey = ""; // On content style by default is the content style + "_toggle_on" (if it exists).

        private Toggle _targetToggle;
        /// <summary>
        /// The listener is registered by the lookup that finds the Toggle, and only in play mode;
        /// no listener is added in edit mode.
        /// </summary>
        private Toggle TargetToggle
        {
            get
            {
                if (_targetToggle == null)
                {
                    _targetToggle = GetComponent<Toggle>();

                    if (Application.isPlaying)
                    {
                        _targetToggle.AddListener(b => UpdateStyle());
                    }
                }

                return _targetToggle;
            }
        }
        
        public bool ForceOnStyle { get; set; }
        
        /// <summary>
        /// Applies the style before base OnInit looks up the Selectable and the content; base
        /// OnInit then applies it again through UpdateStyle.
        /// </summary>
        protected override void OnInit()
        {
            UpdateStyle();
            
            base.OnInit();
        }

        public override void UpdateStyle()
        {
            var onStyle = _onStyleKey;
            if (string.IsNullOrEmpty(onStyle))
            {
                onStyle = _styleKey + "_toggle_on";
            }
            
            // Example: with style key "main", the toggle on and no override, the key is
            // "main_toggle_on". If that key is not registered, GetStyle returns null and
            // ApplyStyle leaves the colors unchanged.
            ApplyStyle(StyleManager.Instance.GetStyle(TargetToggle.isOn || ForceOnStyle ? onStyle : _styleKey));
            UpdateContentStyle();
        }

        protected override string GetContentKey()
        {
            var contentKey = base.GetContentKey();

            var contentOnStyleKey = _onContentStyleKey;
            if (string.IsNullOrEmpty(contentOnStyleKey))
            {
                contentOnStyleKey = contentKey + "_toggle_on";
            }
            
            // Falls back to the regular content key when the on-variant is not registered; for
            // example, a missing "main_content_toggle_on" gives "main_content". Only the toggle's
            // state picks the on content, not ForceOnStyle.
            return TargetToggle.isOn && StyleManager.Instance.GetStyle(contentOnStyleKey) != null ? contentOnStyleKey : contentKey;
        }
    }
}
