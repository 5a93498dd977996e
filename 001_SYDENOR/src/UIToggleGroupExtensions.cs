/*
 * Bind links an observable int to the group's CurrentState, storing the bind on an
 * ObservableToggleGroup component reused per object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {

    public static class UIToggleGroupExtensions {

        public static ValueBind<int> Bind(this UIToggleGroup target, IObservableValue<int> source, EBindType type = EBindType.TwoWay) {
            var observable = target.gameObject.GetOrAddComponent<ObservableToggleGroup>();
            var bind = new ValueBind<int>(source, target.CurrentState, type);
            observable.AddBind(bind);

            return bind;
        }

    }
}
