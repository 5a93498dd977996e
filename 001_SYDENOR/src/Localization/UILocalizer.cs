/*
 * Feeds localized text into a TextMeshPro text or input field on the same GameObject and registers
 * itself with LocalizationManager under a type. The text comes from TextGetter if set, otherwise
 * from StringDataGetter, otherwise from the manager's StringData for _type and _key. StringData is
 * attached as a bind to the target, while getters write the text once. Init runs once, from Start
 * or from whichever public method is called first, and every setter ends in Apply.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SYDENOR.Localization
{
    public class UILocalizer : MonoBehaviour, ILocalizationKeyContainer
    {
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool ToUpperCase => _toUpperCase;
        public Func<string> TextGetter { get; set; }
        public Func<StringData> StringDataGetter { get; set; }

        [SerializeField]
        private string _key;

        [SerializeField]
        private string _type = "APP";

        [SerializeField]
        private bool _toUpperCase;

        private Func<string> _replacementTextGetter;
        private string _replacementType = "APP";
        private BoundBehaviour _obsTarget;

        public BoundBehaviour ObsTarget
        {
            get
            {
                // Picks the target lazily, with an input field taking precedence over a plain
                // text. An existing Observable component is reused before a new one is added, and
                // null means neither TMP component is present.
                if (_obsTarget == null)
                {
                    if (gameObject.HasComponent<TMP_InputField>())
                    {
                        _obsTarget = gameObject.GetComponent<ObservableInput>() ?? gameObject.AddComponent<ObservableInput>();
                    }
                    else if (gameObject.HasComponent<TMP_Text>())
                    {
                        _obsTarget = gameObject.GetComponent<ObservableTMPText>() ?? gameObject.AddComponent<ObservableTMPText>();
                    }
                }
                
                return _obsTarget;
            }
        }

        private void Start()
        {
            Init();
        }

        private bool _initialized;
        public void Init()
        {
            if (_initialized)
                return;
                
            // The flag is set before Apply, so Apply's own call back into Init returns at once
            // instead of recursing.
            _initialized = true;

            // With no key set, the target's current text is used as the key, so text typed into
            // the component in the scene doubles as its key.
            if (string.IsNullOrEmpty(_key))
            {
                if (ObsTarget is ObservableInput input)
                    _key = input.Target.text;
                else if (ObsTarget is ObservableTMPText text)
                    _key = text.Target.text;
            }

            PersistentSingleton<LocalizationManager>.Instance.AddLocalizer(this, _type);
            Apply();
        }

        public void Apply()
        {
            Init();

            if (ObsTarget == null)
            {
                Utils.LogError("Localizer has no Text or InputField target: " + transform.GetHierarchyNames());
                return;
            }

            // Old binds are removed first, so repeated Apply calls don't leave several sources
            // writing to the same target.
            ObsTarget.DestroyAllBinds();

            if (TextGetter != null)
            {
                SetTextFromTextGetter(TextGetter);
            }
            else
            {
                StringData data = null;

                if (StringDataGetter != null)
                {
                    data = StringDataGetter();
                }
                else
                {
                    // A manager lookup needs both a key and a type; without them no text is set
                    // here.
                    if (!string.IsNullOrEmpty(_key) && !string.IsNullOrEmpty(_type))
                        data = PersistentSingleton<LocalizationManager>.Instance.GetStringData(_type, _key);
                }

                if (data != null)
                    SetTextFromStringData(data);
            }

            var text = gameObject.GetComponent<TMP_Text>();
            
            // The replacement applies only to a TMP_Text on this object, and only when its text is
            // still empty. With no replacement getter, the text is set to an empty string.
            if (text != null && string.IsNullOrEmpty(text.text))
                SetTextFromTextGetter(_replacementTextGetter);
        }

        protected virtual void SetTextFromStringData(StringData data)
        {
            if (_toUpperCase)
                ObsTarget.AddBind(new ToUpperCaseBind(data, (IObservableValue<string>) ObsTarget));
            else
                ObsTarget.AddBind(new ValueDataBind<string>(data, (IObservableValue<string>) ObsTarget));
        }

        private void SetTextFromTextGetter(Func<string> textGetter)
        {
            // Writes the getter's value once; later changes in its source are not followed.
            var text = textGetter != null ? textGetter() : String.Empty;

            if (_toUpperCase)
                text = text.ToUpper();

            var inputField = gameObject.GetComponent<TMP_InputField>();

            if (inputField != null)
            {
                inputField.text = text;
            }
            else
            {
                var textField = gameObject.GetComponent<TMP_Text>();

                if (textField != null)
                    textField.text = text;
            }
        }

        public void Set(string key, string type = "APP")
        {
            // A null key keeps the current one, so Set(null, type) changes only the type.
            if (key != null)
                _key = key;

            UpdateTypeAndApply(ref _type, type);
        }

        public void SetTextGetter(Func<string> textGetter, string type = "APP")
        {
            TextGetter = textGetter;
            UpdateTypeAndApply(ref _type, type);
        }

        public void SetReplacementTextGetter(Func<string> replacementTextGetter, string type = "APP")
        {
            _replacementTextGetter = replacementTextGetter;
            UpdateTypeAndApply(ref _replacementType, type);
        }

        /// <summary>
        /// Takes the field by ref, so one routine can move either _type or _replacementType between
        /// manager registrations.
        /// </summary>
        private void UpdateTypeAndApply(ref string type, string newType)
        {
            Init();

            if (type != newType)
            {
                var oldType = type;
                type = newType;
                // The old type stays registered while the other field still uses it. With both at
                // APP, moving _replacementType to UI keeps the APP registration because _type is
                // still APP.
                if (oldType != _type && oldType != _replacementType)
                    PersistentSingleton<LocalizationManager>.Instance.RemoveLocalizer(this, oldType);
                PersistentSingleton<LocalizationManager>.Instance.AddLocalizer(this, newType);
            }

            Apply();
        }

        private void OnDestroy()
        {
            // Unregisters only when a LocalizationManager already exists.
            if (PersistentSingleton<LocalizationManager>.Exists)
            {
                PersistentSingleton<LocalizationManager>.Instance.RemoveLocalizer(this, _type);
                PersistentSingleton<LocalizationManager>.Instance.RemoveLocalizer(this, _replacementType);
            }
        }

        public IEnumerable<string> GetKeys() { yield return _key; }

        private class ToUpperCaseBind : ValueDataBind<string>
        {
            public ToUpperCaseBind(ValueData<string> source, IObservableValue<string> target) : base(source, target)
            {
            }

            protected override void OnUpdateTarget(string value)
            {
                // Upper-cases each value before the base update, so bound text stays upper case as
                // the data changes.
                base.OnUpdateTarget(value.ToUpper());
            }
        }
    }
}
