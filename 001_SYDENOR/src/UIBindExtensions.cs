/*
 * Binds UI controls to observable values by adding the matching Observable component to the
 * control's GameObject and calling its Bind or ConverterBind. Each call adds a new component, so
 * binding one control twice leaves two observers on it. GameObject and text binds are fixed to
 * OneWay, while toggles, sliders and inputs default to TwoWay. List binding ends in one of two
 * builders that create a UIObservableList, wrap it with the source in a ListBind and register that
 * bind on the UIList. The ValueData helpers attach their binds to a BoundBehaviour on the
 * GameObject.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    /// <summary>
    /// Extension methods to easiyl bind UI accessible values. (Toggle, input, dropdown...)
    /// </summary>
    public static class UIBindExtensions
    {
        // Toggle
        public static ValueBind<bool> Bind(this Toggle target, IObservableValue<bool> source, EBindType type = EBindType.TwoWay)
        {
            return target.gameObject.AddComponent<ObservableToggle>().Bind(source, type);
        }

        public static ValueConverterBind<bool, bool> ReversedBind(this Toggle target, IObservableValue<bool> source, EBindType type = EBindType.TwoWay)
        {
            ValueConverterBind<bool, bool> bind = target.gameObject.AddComponent<ObservableToggle>().ConverterBind(source, type);
            // Negation is its own inverse, so one converter serves both directions: source true
            // shows the toggle off, and switching the toggle on yields false.
            bind.SetConverters((bool v)=>{return !v;}, (bool v)=>{return !v;});
            return bind;
        }

        public static ValueConverterBind<S, bool> ConverterBind<S>(this Toggle target, IObservableValue<S> source, EBindType type = EBindType.TwoWay)
        {
            return target.gameObject.AddComponent<ObservableToggle>().ConverterBind(source, type);
        }


        // GameObjects
        public static ValueBind<bool> Bind(this GameObject target, IObservableValue<bool> source)
        {
            // OneWay is fixed here because ObservableGameObject registers no change listener, so
            // there is nothing to send back.
            var observable = target.gameObject.AddComponent<ObservableGameObject>();
            return observable.Bind(source, EBindType.OneWay);
        }

        public static ValueBind<bool> ReversedBind(this GameObject target, IObservableValue<bool> source)
        {
            var observable = target.gameObject.AddComponent<ObservableGameObject>();
            // Inverted is set before Bind, so every value written through the bind is already
            // inverted: source true deactivates the object.
            observable.Inverted = true;
            return observable.Bind(source, EBindType.OneWay);
        }

        public static ValueConverterBind<S, bool> ConverterBind<S>(this GameObject target, IObservableValue<S> source)
        {
            return target.gameObject.AddComponent<ObservableGameObject>().ConverterBind(source, EBindType.OneWay);
        }


        // Sliders
        public static ValueBind<float> Bind(this UISlider target, IObservableValue<float> source, EBindType type = EBindType.TwoWay)
        {
            return target.gameObject.AddComponent<ObservableSlider_Float>().Bind(source, type);
        }

        public static ValueConverterBind<S, float> ConverterBind<S>(this UISlider target, IObservableValue<S> source, EBindType type = EBindType.TwoWay)
        {
            return target.gameObject.AddComponent<ObservableSlider_Float>().ConverterBind(source, type);
        }

        public static ValueBind<int> Bind(this UISlider target, IObservableValue<int> source, EBindType type = EBindType.TwoWay)
        {
            // ObservableSlider_Int truncates the slider's float, so a slider at 3.9 reports 3 to
            // the source.
            return target.gameObject.AddComponent<ObservableSlider_Int>().Bind(source, type);
        }


        // inputs
        public static ValueBind<string> Bind(this TMP_InputField target, IObservableValue<string> source, EBindType type = EBindType.TwoWay)
        {
            return target.gameObject.AddComponent<ObservableInput>().Bind(source, type);
        }

        public static ValueConverterBind<S, string> ConverterBind<S>(this TMP_InputField target, IObservableValue<S> source, EBindType type = EBindType.TwoWay)
        {
            return target.gameObject.AddComponent<ObservableInput>().ConverterBind(source, type);
        }


        // Texts
        public static ValueBind<string> Bind(this TMP_Text target, IObservableValue<string> source)
        {
            return target.gameObject.AddComponent<ObservableTMPText>().Bind(source, EBindType.OneWay);
        }

        public static ValueConverterBind<S, string> ConverterBind<S>(this TMP_Text target, IObservableValue<S> source)
        {
            return target.gameObject.AddComponent<ObservableTMPText>().ConverterBind(source, EBindType.OneWay);
        }

        // Lists
        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, string itemPrefabName)
        {
            // The casts on the nulls pick the overload with two strings; an untyped null would be
            // ambiguous, because a string and a ButtonConstructor parameter both accept it.
            return ListBind(uiList, baseList, itemPrefabName, (string)null, (UIObservableList<T>.ItemConstructor)null);
        }
        
        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, string itemPrefabName, UIObservableList<T>.ItemConstructor itemConstructor)
        {
            return ListBind(uiList, baseList, itemPrefabName, (string)null, itemConstructor);
        }
        
        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, UIObservableList<T>.UIItemConstructor uiItemConstructor, UIObservableList<T>.ItemConstructor itemConstructor)
        {
            // Casting null to string routes to the overload that turns an add-button prefab name
            // into a ButtonConstructor; with null, no constructor is built.
            return ListBind(uiList, baseList, uiItemConstructor, (string)null, itemConstructor);
        }
        
        /// <summary>
        /// This path hands the prefab names directly to UIObservableList's string-based Init and
        /// SetItemCreationInfo, unlike the constructor-based builder below. The view is assigned to
        /// uiList.List and the bind is registered on uiList, and both are returned together so the
        /// caller can chain presets such as SetMin0.
        /// </summary>
        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, string itemPrefabName, string addItemPrefabName, UIObservableList<T>.ItemConstructor itemConstructor)
        {
            UIObservableList<T> uiObservableList = new UIObservableList<T>();
            uiObservableList.Init(uiList, itemPrefabName);
            uiObservableList.SetItemCreationInfo(addItemPrefabName, itemConstructor);
            ListBind<T> bind = new ListBind<T>(baseList, uiObservableList);
            uiList.List = uiObservableList;
            uiList.AddBind(bind);
            return new ListBindInfo<T>{ uiObservableList = uiObservableList, bind = bind };
        }

        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, UIObservableList<T>.UIItemConstructor uiItemConstructor)
        {
            // The explicit type argument and the null casts select the overload that takes an
            // add-prefab name and then converts it into a ButtonConstructor.
            return ListBind<T>(uiList, baseList, uiItemConstructor, (string)null, (UIObservableList<T>.ItemConstructor)null);
        }
        
        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, UIObservableList<T>.UIItemConstructor uiItemConstructor, string addItemPrefabName, UIObservableList<T>.ItemConstructor itemConstructor)
        {
            UIObservableList<T>.ButtonConstructor buttonConstructor = null;
            // Without a prefab name, buttonConstructor stays null and is passed on unchanged.
            if(addItemPrefabName != null)
                buttonConstructor = ()=>{return Prefabs.Instantiate<Button>(addItemPrefabName); };
            return ListBind(uiList, baseList, uiItemConstructor, buttonConstructor, itemConstructor);
        }

        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> baseList, string itemPrefabName, UIObservableList<T>.ButtonConstructor addButtonConstructor, UIObservableList<T>.ItemConstructor itemConstructor)
        {
            // default generation from item prefab
            UIObservableList<T>.UIItemConstructor uiItemConstructor = (T item) =>
            {
                // Every item gets a new instance of the same prefab; the item value passed to the
                // constructor is ignored.
                return Prefabs.Instantiate<UIObservableListItem<T>>(itemPrefabName);
            };
            return ListBind(uiList, baseList, uiItemConstructor, addButtonConstructor, itemConstructor);
        }

        /// <summary>
        /// All constructor-based overloads end here; the overloads that take only strings end in
        /// the builder with two string parameters above.
        /// </summary>
        public static ListBindInfo<T> ListBind<T>(this UIList uiList, IObservableList<T> sourceList, UIObservableList<T>.UIItemConstructor uiItemConstructor, UIObservableList<T>.ButtonConstructor addButtonConstructor, UIObservableList<T>.ItemConstructor itemConstructor)
        {
            UIObservableList<T> uiObservableList = new UIObservableList<T>();
            uiObservableList.Init(uiList, uiItemConstructor);
            uiObservableList.SetItemCreationInfo(addButtonConstructor, itemConstructor);
            ListBind<T> bind = new ListBind<T>(sourceList, uiObservableList);
            uiList.List = uiObservableList;
            uiList.AddBind(bind);
            return new ListBindInfo<T> { uiObservableList = uiObservableList, bind = bind };
        }

        public static ValueDataBind<T> ValueDataBind<T>(this IObservableValueGameObject<T> target, ValueData<T> source, EBindType type = EBindType.TwoWay)
        {
            // The bind links source to the observable exposed by GetObservableValue, so the
            // target's Awake must have run first or that observable is null.
            BoundBehaviour behaviour = target.GetGameObject().GetOrAddComponent<BoundBehaviour>();
            ValueDataBind<T> bind = new ValueDataBind<T>(source, target.GetObservableValue(), type);
            behaviour.AddBind(bind);
            return bind;
        }

        /// <summary>
        /// Unlike ValueDataBind, the target observable is passed in explicitly, and the container
        /// only supplies the GameObject whose BoundBehaviour holds the bind.
        /// </summary>
        public static ValueDataBind<T> HandleValueDataBind<T>(this Component container, ValueData<T> source, IObservableValue<T> target, EBindType type = EBindType.TwoWay)
        {
            BoundBehaviour behaviour = container.gameObject.GetOrAddComponent<BoundBehaviour>();
            ValueDataBind<T> bind = new ValueDataBind<T>(source, target, type);
            behaviour.AddBind(bind);
            return bind;
        }
    }

    /// <summary>
    /// Returned by the list builders so callers can reach the created view and bind and chain
    /// configuration on them.
    /// </summary>
    public class ListBindInfo<T>
    {
        public UIObservableList<T> uiObservableList;
        public AbstractListBind<T, T> bind;

        public ListBindInfo<T> SetMin0()
        {
            // The two presets differ only in the first SetMinMax argument, 0 here and 1 in
            // SetMin1, and both return this for chaining.
            uiObservableList.SetMinMax(0, 0);
            return this;
        }

        public ListBindInfo<T> SetMin1()
        {
            uiObservableList.SetMinMax(1, 0);
            return this;
        }
    }
}
