/*
 * Base class for one form field widget. Init stores the model and the form, binds the label, and
 * passes a starting value to the subclass OnInit. Subclasses report validity, a single answer or
 * per-choice flags, and call UpdateValidateButton to refresh the form's Next button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public abstract class UIFormValuePlayer : MonoBehaviour
    {
        [SerializeField] private TMP_Text _name = null;

        protected UIFormPlayer _form;

        private const float ANIM_DURATION = 0.2f;

        public FormValue Model { get; private set; }

        public void Init(UIFormPlayer form, FormValue model)
        {
            Model = model;
            _form = form;

            _name.VariableTextBindOrHide(model.Name, _name.gameObject);

            // The default comes from the value's variable only when the form uses defaults and the
            // value is not choice-flag based; otherwise OnInit receives null.
            object defaultValue = form.Model.UseDefaultValues.Value && !model.UseChoicesFlags() ?
                    Singleton<ScenarioMain>.Instance.GetVariableValue(model.VariableName.Value) :
                    null;

            OnInit(defaultValue);
        }

        public abstract Selectable Selectable { get; }

        public abstract void OnInit(object defaultValue);

        protected void UpdateValidateButton()
        {
            _form.UpdateValidateButton();
        }

        public abstract bool IsValid();

        public abstract object GetSingleValue();

        public virtual List<object> GetChoiceFlagsValues()
        {
            return new List<object>();
        }
    }
}
