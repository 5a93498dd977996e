/*
 * Shows a tooltip while the pointer hovers over this object. It appears at once, after ShowDelay,
 * or almost at once when any tooltip hid within SHORT_DELAY, since _lastHideTime is static and
 * shared. Show uses the first available source: a fixed target that is activated, a prefab created
 * by name, or a text tooltip built from the text, the localized keys, AdditionalText and
 * TextGetter. Created tooltips carry a TooltipObject, so showing one hides the others in the
 * container. Hide deactivates or destroys the tooltip, after 0.5 seconds when the hide delay is
 * on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class UITooltipTrigger : MonoBehaviour, ILocalizationKeyContainer, IPointerEnterHandler, IPointerExitHandler 
    {
        /// <summary>
        /// Seconds of hover, measured with Time.time, before a tooltip appears.
        /// </summary>
        public const float DEFAULT_SHOW_DELAY = 0.5f;
        public const int NB_CHAR_BEFORE_SWITCH_LINE = 80;
        /// <summary>
        /// Seconds after any tooltip hides during which a newly hovered trigger shows without its
        /// normal delay.
        /// </summary>
        public const float SHORT_DELAY = 0.2F;

        [SerializeField] private GameObject _target;
        [SerializeField] private bool _setAtPointerPosition;
        [SerializeField] private string _prefabName;
        [SerializeField] private string _shortcut;
        [SerializeField] private string _shortcutKey;
        [SerializeField] private string _text;
        [SerializeField] private string _localizationKey;
        [SerializeField] private bool _instant;
        [SerializeField] private bool _useHideDelay;
        [SerializeField] private bool _allowShortDelay = true;

        public string PrefabName { get => _prefabName; set => _prefabName = value; }
        public Action<GameObject> OnTooltipDisplayed { get; set; }
        public string Shortcut { get => _shortcut; set => _shortcut = value; }
        public string ShortcutKey { get => _shortcutKey; set => _shortcutKey = value; }
        public string Text { get => _text; set => _text = value; }
        public string LocalizationKey { get => _localizationKey; set => _localizationKey = value; }
        public string AdditionalText { get; set; }
        /// <summary>
        /// Turns placement near the pointer on or off; the serialized _setAtPointerPosition only
        /// decides whether a fixed target is moved there too.
        /// </summary>
        public bool SetAtMousePosition { get; set; } = true;
        public bool AllowShortDelay { get => _allowShortDelay; set => _allowShortDelay = value; }
        public bool UseHideDelay { get => _useHideDelay; set => _useHideDelay = value; }
        public bool HasValue => !string.IsNullOrEmpty(_text) || !string.IsNullOrEmpty(_localizationKey);
        public float ShowDelay { get; set; } = DEFAULT_SHOW_DELAY;

        /// <summary> function to get position given to createdTarget </summary>
        public Func<Vector3> GetCustomPosition { get; set; }

        /// <summary> function to get text as string </summary>
        public Func<string> TextGetter { get; set; }

        /// <summary>
        /// Found once by tag and cached in a static field shared by all triggers. The lookup runs
        /// again after the cached object is destroyed, since Unity compares destroyed objects equal
        /// to null, and it falls back to the popup container.
        /// </summary>
        public static Transform TooltipContainer
        {
            get
            {
                if (_tooltipContainer == null)
                {
                    _tooltipContainer = GameObject.FindGameObjectWithTag("TooltipContainer")?.transform;
                }
                if (_tooltipContainer == null)
                {
                    _tooltipContainer = UIPopup.PopupContainer;
                }
                return _tooltipContainer;
            }
        }

        private GameObject _createdTarget;
        private static float _lastHideTime;
        private bool _waitDelay;
        private bool _visible;
        private float _hoverStartTime;
        private static Transform _tooltipContainer;

        /// <summary>
        /// Hides at start, so a fixed target left active in the scene begins hidden; this also
        /// stamps _lastHideTime.
        /// </summary>
        private void Start()
        {
            OnHover(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHover(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHover(false);
        }

        private void OnDestroy()
        {
            Hide();
        }

        private void OnDisable()
        {
            Hide();
        }

        /// <summary>
        /// Entering cancels any pending delayed hide, so coming back in time keeps the tooltip
        /// open. Leaving hides at once unless the tooltip is visible and the hide delay is on.
        /// </summary>
        public void OnHover(bool value)
        {
            if (value)
            {
                StopHideDelay();
                if (!_visible)
                {
                    if (_instant)
                    {
                        Show();
                    }
                    else
                    {
                        _waitDelay = true;
                        _hoverStartTime = Time.time;
                    }
                }
            }
            else
            {
                if (_visible && _useHideDelay)
                {
                    TryStartHideDelay();
                }
                else
                {
                    Hide();
                }
            }
        }

        public void TryStartHideDelay()
        {
            if (_useHideDelay)
            {
                // Unity's Invoke calls Hide by name after 0.5 seconds, and StopHideDelay cancels
                // it.
                Invoke(nameof(Hide), 0.5F);
            }
        }

        public void StopHideDelay()
        {
            CancelInvoke(nameof(Hide));
        }

        private void Update()
        {
            if (_waitDelay)
            {
                // Holding any key or mouse button during the wait cancels the tooltip, unless the
                // hide delay is on.
                if (Input.anyKey && !_useHideDelay)
                {
                    Hide();
                    return;
                }
                // Example: one tooltip hides at t = 10.0 and the pointer enters another control at
                // t = 10.1. Since 0.1 < SHORT_DELAY, it shows on the next frame.
                if (Time.time - _hoverStartTime > ShowDelay ||
                    (_allowShortDelay && Time.time - _lastHideTime < SHORT_DELAY))
                {
                    Show();
                    return;
                }
            }
            else if (_visible && Input.anyKey && CanHideOnClick())
            {
                Hide();
            }
        }

        private bool CanHideOnClick()
        {
            if (!_useHideDelay)
            {
                return true;
            }
            // With the hide delay on, a key press hides the tooltip only when the pointer is
            // outside the created tooltip. With only a fixed target, this returns false.
            return (_createdTarget != null && !_createdTarget.transform.IsPointerInside());
        }

        private void Show()
        {
            // Clearing the wait first keeps Update from calling Show again on the next frame.
            _waitDelay = false;
            if (_visible)
            {
                return;
            }
            _visible = true;
            GameObject tooltip = null;
            if (_target != null)
            {
                tooltip = _target;
                _target.SetActive(true);
            }
            else if (!string.IsNullOrEmpty(_prefabName))
            {
                _createdTarget = Prefabs.Instantiate(_prefabName);
                if (_createdTarget != null)
                {
                    tooltip = _createdTarget;
                    TooltipContainer.AddChildNormalized(_createdTarget);
                    OnTooltipDisplayed?.Invoke(_createdTarget);
                }
            }
            else if (!string.IsNullOrEmpty(_localizationKey) || !string.IsNullOrEmpty(_text) || 
                !string.IsNullOrEmpty(AdditionalText) || TextGetter != null)
            {
                var strings = new List<string>();
                if (!string.IsNullOrEmpty(_text))
                {
                    strings.Add(_text);
                }
                if (!string.IsNullOrEmpty(_localizationKey))
                {
                    foreach (var key in _localizationKey.Split('|'))
                    {
                        strings.Add(Loc.Get(key));
                    }
                }
                if (!string.IsNullOrEmpty(AdditionalText))
                {
                    strings.Add(AdditionalText);
                }
                if (TextGetter != null)
                {
                    var get = TextGetter.Invoke();
                    if (!string.IsNullOrEmpty(get))
                    {
                        strings.Add(get);
                    }
                }
                // The parts are joined with '\n', then wrapped so that no line passes
                // NB_CHAR_BEFORE_SWITCH_LINE unless a single word is longer.
                var text = strings.ToStringList('\n');
                if (!string.IsNullOrWhiteSpace(text))
                {
                    var textTooltip = Prefabs.Instantiate<UITextTooltip>();
                    TooltipContainer.AddChildNormalized(textTooltip);
                    textTooltip.SetText(AddSwitchLine(text, NB_CHAR_BEFORE_SWITCH_LINE), _shortcut, _shortcutKey);
                    textTooltip.ForceRebuildLayout();
                    textTooltip.transform.SetLocalZ(0);
                    _createdTarget = textTooltip.gameObject;
                    tooltip = _createdTarget;
                }
            }
            if (tooltip == null)
            {
                return;
            }
            // Runs before this tooltip gets its own marker, so the sweep hides the tooltips of
            // other triggers but not this new one.
            foreach (var child in TooltipContainer.GetComponentsInChildren<TooltipObject>(true))
            {
                child.Owner.Hide();
            }
            // Fixed targets get no marker, so other triggers' sweeps do not hide them.
            if (_target == null)
            {
                var obj = tooltip.AddComponent<TooltipObject>();
                obj.Owner = this;
                obj.Created = _createdTarget != null;
            }
            if (SetAtMousePosition)
            {
                var rt = tooltip.GetComponent<RectTransform>();
                // The base point is the control position moved 16 units down, converted to canvas
                // units.
                var position = CanvasCoords.ControlPos + CanvasCoords.ConvertVector(new Vector3(0, -16, 0));
                if (_setAtPointerPosition || _target == null)
                {
                    rt.position = position;
                }
                var old = rt.position;
                rt.KeepInScreen();
                // If KeepInScreen had to shift the tooltip by more than one unit, the pivot moves
                // to the top-right corner so the tooltip opens left of and below the point, and it
                // is kept on screen again.
                if ((old - rt.position).sqrMagnitude > 1.0F)
                {
                    rt.pivot = new Vector2(1, 1);
                    rt.position = position;
                    rt.KeepInScreen();
                }
            }
            if (_createdTarget != null && GetCustomPosition != null)
            {
                _createdTarget.transform.position = GetCustomPosition();
            }
        }

        private void Hide()
        {
            StopHideDelay();
            _waitDelay = false;
            _visible = false;
            // _lastHideTime is stamped only when something was actually hidden, and it feeds the
            // short-delay check of every trigger.
            if (_target != null)
            {
                _target.SetActive(false);
                _lastHideTime = Time.time;
            }
            else if (_createdTarget != null)
            {
                Destroy(_createdTarget);
                _createdTarget = null;
                _lastHideTime = Time.time;
            }
        }

        /// <summary>
        /// Yields each '|'-separated localization key, then always the shortcut key, whatever its
        /// value.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            if (!string.IsNullOrEmpty(_localizationKey))
            {
                foreach (var key in _localizationKey.Split('|'))
                {
                    yield return key;
                }
            }
            yield return _shortcutKey;
        }

        /// <summary>
        /// Greedy word wrap that keeps existing line breaks. Example with limit 10: "aaaa bbbb
        /// cccc" starts with "aaaa" (4). "bbbb" fits at 4 + 1 + 4 = 9, but "cccc" would reach 14,
        /// so a break goes before it: "aaaa bbbb\ncccc".
        /// </summary>
        public static string AddSwitchLine(string inputText, int nbCharSwitchLine = NB_CHAR_BEFORE_SWITCH_LINE)
        {
            string output = "";
            int charNumber = 0;
            var hardSplit = inputText.Split('\n');
            for (int i = 0; i < hardSplit.Length; i++)
            {
                if (i != 0)
                {
                    output += "\n";
                }
                var split = hardSplit[i].Split(' ');
                output += split[0];
                // The count restarts for each hard line, and a word is never split.
                charNumber = split[0].Length;
                for (int j = 1; j < split.Length; j++)
                {
                    if (charNumber + split[j].Length + 1 > nbCharSwitchLine)
                    {
                        output += "\n";
                        charNumber = split[j].Length;
                    }
                    else
                    {
                        output += " ";
                        charNumber += split[j].Length + 1;
                    }
                    output += split[j];
                }
            }
            return output;
        }
    }
}
