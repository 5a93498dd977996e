/*
 * Form field with one checkbox per choice, answering with one boolean per choice in choice order;
 * it is valid while the number of checked boxes fits the value's selection limits.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormValue_MultipleChoice : UIFormValuePlayer
    {
        [SerializeField] private Transform _togglesLayout = null;

        private List<Toggle> _toggles = new List<Toggle>();

        public override Selectable Selectable => _toggles.First();

        public override void OnInit(object defaultValue)
        {
            for (int i = 0; i < Model.Choices.Count; i++)
            {
                FormValueChoice choice = Model.Choices[i];
                Toggle toggle = Prefabs.Instantiate<Toggle>("UIFormChoice_Checkbox");
                _togglesLayout.AddChildNormalized(toggle.transform);

                toggle.GetComponentInChildren<TMP_Text>().VariableTextBind(choice.Name);
                _toggles.Add(toggle);
                // Every toggle change refreshes the form's Next button.
                toggle.AddListener(UpdateValidateButton);

                if (_form.Model.UseDefaultValues.Value)
                {
                    // Each toggle's default is read from its choice's flag variable, replacing the
                    // passed default, and is applied only when it is a bool.
                    defaultValue = Singleton<ScenarioMain>.Instance.GetVariableValue(choice.FlagName.Value);
                    if (defaultValue != null && defaultValue is bool)
                    {
                        bool value = (bool)defaultValue;
                        toggle.isOn = value;
                    }
                }
            }
        }

        public override bool IsValid()
        {
            int selectionCount = 0;
            foreach (Toggle toggle in _toggles)
            {
                if (toggle.isOn)
                {
                    selectionCount++;
                }
            }

            if (selectionCount < Model.SelectionMin.Value)
            {
                return false;
            }
            // A maximum of 0 or less means no upper limit; e.g. with min 1 and max 2, one or two
            // checked boxes pass while zero or three fail.
            if (Model.SelectionMax.Value > 0 && selectionCount > Model.SelectionMax.Value)
            {
                return false;
            }
            return true;
        }

        public override object GetSingleValue()
        {
            // Always 0; the answers come from the per-choice booleans.
            return 0;
        }

        public override List<object> GetChoiceFlagsValues()
        {
            // Index i of the result matches choice i, because toggles were added in choice order.
            return _toggles.ConvertAll(t => (object)t.isOn);
        }
    }
}
