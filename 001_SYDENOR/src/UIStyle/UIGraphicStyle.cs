/*
 * Colors the Graphic on the same object with the normal color of the Style named by the style key.
 * Init runs only once, from Awake or from an earlier explicit call. Subclasses hook in through
 * OnInit, ApplyStyle and UpdateStyle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.UIStyle
{
    public class UIGraphicStyle : MonoBehaviour
    {
        /// <summary>
        /// The setter only stores the key; SetStyleKey stores it and also reapplies the style.
        /// </summary>
        public string StyleKey
        {
            get => _styleKey;
            set
            {
                _styleKey = value;
            }
        }
        
        [SerializeField] protected string _styleKey = "main";
        [SerializeField] protected bool _forceOpaque = false;
        private bool _initialized = false;

        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            
            OnInit();
        }
        
        protected virtual void OnInit()
        {
            UpdateStyle();
        }

        public virtual void ApplyStyle(Style style)
        {
            if (style != null)
            {
                var graphic = GetComponent<Graphic>();
                if (graphic != null)
                {
                    // The color is read by key from StyleManager instead of from
                    // style.NormalColor, so it matches the latest registered color even if the
                    // Style has not been recomputed.
                    var col = StyleManager.Instance.GetColor(style.normalColorKey);
                    graphic.color = _forceOpaque ? col.SetAlpha(1f) : col;
                }
            }
        }

        public virtual void UpdateStyle()
        {
            ApplyStyle(StyleManager.Instance.GetStyle(_styleKey));
        }
        
        public void SetStyleKey(string styleKey)
        {
            _styleKey = styleKey;
            UpdateStyle();
        }

        /// <summary>
        /// Collects the components this style changes; AddNotNull skips a missing Graphic.
        /// </summary>
        public virtual void GetChangedComponents(List<Object> objects)
        {
            objects.AddNotNull(GetComponent<Graphic>());
        }

        public Color GetStyleColor()
        {
            var style = StyleManager.Instance.GetStyle(_styleKey);
            return StyleManager.Instance.GetColor(style.normalColorKey);
        }
    }
}
