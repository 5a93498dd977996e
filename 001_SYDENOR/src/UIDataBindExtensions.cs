/*
 * Connects a UIList to a ListData. Each overload builds a UIObservableList of AbstractData,
 * initialised from either a prefab name or a UI item constructor, binds it to the data list,
 * installs it as the UIList's list and registers the bind on the UIList. The list and the bind are
 * returned together so the caller can adjust either.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public static class UIDataBindExtensions
    {
        public static ListBindInfo<AbstractData> ListDataBind(this UIList uiList, ListData baseList, string itemPrefabName)
        {
            // Without constructors, null is passed for both the add-button and the item
            // constructor.
            return ListDataBind(uiList, baseList, itemPrefabName, null, null);
        }

        public static ListBindInfo<AbstractData> ListDataBind(this UIList uiList, ListData baseList, string itemPrefabName, UIObservableList<AbstractData>.ButtonConstructor addButtonConstructor, UIObservableList<AbstractData>.ItemConstructor itemConstructor)
        {
            var uiObservableList = new UIObservableList<AbstractData>();
            uiObservableList.Init(uiList, itemPrefabName);
            // Init and item creation info come first, so the UIObservableList is fully set up
            // before ListDataBind receives it.
            uiObservableList.SetItemCreationInfo(addButtonConstructor, itemConstructor);

            var bind = new ListDataBind(baseList, uiObservableList);

            // The same UIList receives both the new list and the bind, so the two stay attached to
            // one control.
            uiList.List = uiObservableList;
            uiList.AddBind(bind);
            return new ListBindInfo<AbstractData>() { uiObservableList = uiObservableList, bind = bind };
        }

        public static ListBindInfo<AbstractData> ListDataBind(this UIList uiList, ListData baseList, UIObservableList<AbstractData>.UIItemConstructor uiItemConstructor)
        {
            return ListDataBind(uiList, baseList, uiItemConstructor, null, null);
        }

        public static ListBindInfo<AbstractData> ListDataBind(this UIList uiList, ListData baseList, UIObservableList<AbstractData>.UIItemConstructor uiItemConstructor, UIObservableList<AbstractData>.ButtonConstructor addButtonConstructor, UIObservableList<AbstractData>.ItemConstructor itemConstructor)
        {
            var uiObservableList = new UIObservableList<AbstractData>();
            uiObservableList.Init(uiList, uiItemConstructor);
            uiObservableList.SetItemCreationInfo(addButtonConstructor, itemConstructor);

            var bind = new ListDataBind(baseList, uiObservableList);

            uiList.List = uiObservableList;
            uiList.AddBind(bind);
            return new ListBindInfo<AbstractData>() { uiObservableList = uiObservableList, bind = bind };
        }
    }
}
