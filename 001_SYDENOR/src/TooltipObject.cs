/*
 * Keeps a shown tooltip open while the pointer is over it, by stopping the owner's hide delay on
 * enter and asking the owner to start it again on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class TooltipObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UITooltipTrigger Owner {
            get;
            set;
        }

        public bool Created {
            get;
            set;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // Owner must be assigned before pointer events arrive.
            Owner.StopHideDelay();
        }

        public void OnPointerExit(PointerEventData eventData) {
            Owner.TryStartHideDelay();
        }
    }

}
