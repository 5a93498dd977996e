// Stand-in for the Unity engine: the event system (selection and raycasts of the UI).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected object and finds the UI under a screen position. The first enabled one
    /// is the current one.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        private GameObject _currentSelected;

        public static EventSystem current
        {
            get
            {
                _systems.RemoveAll(system => system == null);
                return _systems.Count > 0 ? _systems[0] : null;
            }
            set
            {
                int index = _systems.IndexOf(value);
                if (index >= 0)
                {
                    _systems.RemoveAt(index);
                    _systems.Insert(0, value);
                }
            }
        }

        /// <summary>
        /// Distance in pixels a pointer moves before a drag starts.
        /// </summary>
        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject => _currentSelected;

        /// <summary>
        /// True while a selection change is sending its deselect and select events.
        /// </summary>
        public bool alreadySelecting { get; private set; }

        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// Sends deselect to the previous object and select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("A selection change is already under way; " + selected + " is not selected.");
                return;
            }
            alreadySelecting = true;
            try
            {
                if (selected == _currentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
                _currentSelected = selected;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        /// <summary>
        /// Fills the results with the hits of every enabled raycaster, topmost first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.all)
            {
                if (raycaster != null && raycaster.IsActive())
                {
                    raycaster.Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort((a, b) => b.depth.CompareTo(a.depth));
        }
    }
}
