/*
 * Selectable scenario entry for the statistics recap. Init sets up the named item, binds the
 * preview two ways to the scenario's vignette, joins the toggle group and registers the selection
 * callback; isOn exposes the toggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.PL
{
    public class UIStatRecapScenario : UINamedItem<Scenario>
    {
        [SerializeField]
        private Toggle _toggle;
        [SerializeField]
        private UIMediaPreview _displayer;
        public bool isOn
        {
            get { return _toggle.isOn; }
            set { _toggle.isOn = value; }
        }

        public void Init(Scenario scenario, int index, ToggleGroup group, UnityAction actionOnSelect)
        {
            base.Init(scenario, index);
            _displayer.ValueDataBind(scenario.Vignette, EBindType.TwoWay);
            _toggle.group = group;
            _toggle.AddListenerIfOn(actionOnSelect);
        }
    }
}
