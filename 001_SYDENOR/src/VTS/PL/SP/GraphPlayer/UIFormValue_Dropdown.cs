/*
 * Form field showing the value's choices in a dropdown behind a placeholder entry, answering with
 * the 1-based choice number or with one flag per choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_Dropdown : UIFormValuePlayer
    {
        [SerializeField] private TMP_Dropdown _dropdown = null;

        public override Selectable Selectable => _dropdown;

        public override void OnInit(object defaultValue)
        {
            _dropdown.options.Clear();
            // Entry 0 is a placeholder, so dropdown value n means choice n, and IsValid rejects 0.
            _dropdown.options.Add(new TMP_Dropdown.OptionData("..."));

            foreach (FormValueChoice choice in Model.Choices)
            {
                string choiceText = ScenarioMain.ReplaceTextVariables(choice.Name, false);
                _dropdown.options.Add(new TMP_Dropdown.OptionData(choiceText));
            }

            if (defaultValue != null && defaultValue is int)
            {
                int value = (int)defaultValue;

                // A default n is applied when choice n exists, e.g. 2 with three choices selects
                // the second choice.
                if (Model.Choices.IsValidIndex(value - 1))
                {
                    _dropdown.value = value;
                }
            }

            _dropdown.onValueChanged.AddListener(v => UpdateValidateButton());
        }

        public override bool IsValid()
        {
            return _dropdown.value > 0;
        }

        public override object GetSingleValue()
        {
            return _dropdown.value;
        }

        public override List<object> GetChoiceFlagsValues()
        {
            List<object> values = new List<object>();
            for (int i = 0; i < Model.Choices.Count; i++)
            {
                // E.g. dropdown value 2 with three choices gives false, true, false.
                values.Add(_dropdown.value == i + 1);
            }
            return values;
        }
    }
}
