// Stand-in for the Unity engine: the input modules of the event system.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the modules that turn input into UI events. The host sends no input here, so a
    /// module only keeps its state.
    /// </summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>
    /// Input module that keeps one pointer data per pointer id.
    /// </summary>
    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
    }

    /// <summary>
    /// The mouse, keyboard and touch module of standalone players.
    /// </summary>
    public class StandaloneInputModule : PointerInputModule
    {
    }
}
