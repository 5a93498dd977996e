/*
 * Fills a TMP dropdown with an enum's members and binds the selected name to a string data source.
 * Each member is shown under the text Loc.Get returns for the key 'TypeName_Member'. The
 * extensions reuse or add the UIEnumDropdown component. It holds at most one bind and drops the
 * old one whenever the options are replaced, a new bind is made, or the object is destroyed.
 */
using System;
using System.Collections.Generic;
using TMPro;

namespace SYDENOR
{
    public static class EnumDropdownExtensions
    {
        public static AbstractBind EnumBind<TEnum>(this TMP_Dropdown dropdown, StringEnumData<TEnum> source)
            where TEnum : struct, Enum
        {
            return dropdown.SetEnum<TEnum>().Bind(source.SourceValue);
        }

        public static UIEnumDropdown SetEnum<TEnum>(this TMP_Dropdown dropdown) where TEnum : Enum
        {
            var enumDropdown = dropdown.GetOrAddComponent<UIEnumDropdown>();
            enumDropdown.SetEnum<TEnum>();
            return enumDropdown;
        }
    }

    public class UIEnumDropdown : UIStringDropdown
    {
        private AbstractBind _bind;

        public static void SetAndBind<TEnum>(TMP_Dropdown dropdown, ValueData<string> source)
            where TEnum : Enum
        {
            var enumDropdown = dropdown.GetOrAddComponent<UIEnumDropdown>();
            enumDropdown.SetEnum<TEnum>();
            enumDropdown.Bind(source);
        }

        public void SetEnum<TEnum>() where TEnum : Enum
        {
            SetEnum<TEnum>(Enum.GetNames(typeof(TEnum)));
        }

        /// <summary>
        /// Lets callers list a subset of members or a different order; each member is stored by its
        /// ToString name.
        /// </summary>
        public void SetEnum<TEnum>(IEnumerable<TEnum> values) where TEnum : Enum
        {
            var enumValues = new List<string>();
            foreach (var v in values)
            {
                enumValues.Add(v.ToString());
            }

            SetEnum<TEnum>(enumValues);
        }

        private void SetEnum<TEnum>(IEnumerable<string> values) where TEnum : Enum
        {
            var type = typeof(TEnum);
            // The Enum constraint still admits System.Enum itself, which is not an enum type.
            if (!type.IsEnum)
            {
                throw new Exception("The given type must be an enum: " + type.Name);
            }

            Unbind();

            var items = new List<StringDropdownValue>();
            foreach (var value in values)
            {
                // For enum EColor, member Red gets the key 'EColor_Red'.
                string displayName = Loc.Get(type.Name + "_" + value);
                items.Add(new StringDropdownValue(value, displayName));
            }

            Set(items);
        }

        public AbstractBind Bind(ValueData<string> source)
        {
            Unbind();
            _bind = new ValueDataBind<string>(source, ObservableValue);
            // Redraws the shown caption after binding.
            Dropdown.RefreshShownValue();
            return _bind;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Unbind();
        }

        /// <summary>
        /// Does nothing when no bind is held.
        /// </summary>
        private void Unbind()
        {
            if (_bind != null)
            {
                _bind.Destroy();
                _bind = null;
            }
        }
    }
}
