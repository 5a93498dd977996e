/*
 * Turns pointer events on one pairing snippet into calls on its UIPairingLinkManager. Pressing
 * starts a link, dragging moves its loose end, releasing ends it on whichever snippet is hovered,
 * and hovering grows the snippet and previews conflicts. The static _hoveredsnippet is shared by
 * all snippets because the release event goes to the pressed snippet, not to the one under the
 * pointer.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIPairingSnippet : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public UIPairingLinkManager Manager { get; set; }
        public const float ANIM_DURATION = 0.1f;

        public bool Interactable
        {
            get => _interactable;
            // Changing it resets the hover scale and cancels any link in progress, so Manager must
            // already be set.
            set
            {
                _interactable = value;
                OnHoverExit();
                Manager.EndLink(null);
            }
        }

        [SerializeField]
        private Graphic _graphic;

        private Tweener _tweener;
        public static UIPairingSnippet _hoveredsnippet;
        private bool _interactable = true;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!Interactable)
                return;
            OnHoverEnter();
        }

        private void OnHoverEnter()
        {
            _hoveredsnippet = this;
            StopAnimation();
            // During a drag the snippet grows only when it is a valid end for the pending link.
            if (!Manager.IsDrawing || Manager.CanDrawTo(this))
                Scale(1.2f);
            Manager.OnHoverSnippetEnter(_hoveredsnippet);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!Interactable)
                return;
            OnHoverExit();
        }

        private void OnHoverExit()
        {
            Manager.OnHoverSnippetExit(_hoveredsnippet);
            _hoveredsnippet = null;
            StopAnimation();
            Scale(1);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Interactable)
                Manager.StartLink(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.pointerCurrentRaycast.isValid)
                Manager.DragLink(eventData.pointerCurrentRaycast.worldPosition);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Runs even when the snippet is not interactable, so a drag started earlier still
            // ends; with nothing hovered, EndLink discards the link.
            Manager.EndLink(_hoveredsnippet);
        }

        public Vector3 GetCenterPos()
        {
            return _graphic.transform.position;
        }

        public Vector3 GetCenterLocalPos()
        {
            return _graphic.transform.parent.localPosition;
        }

        private void StopAnimation()
        {
            _tweener?.Stop();
        }

        private void Scale(float scale)
        {
            _tweener = Tweener.Begin(_graphic.gameObject, ANIM_DURATION)
                .Scale(scale);
        }

        public void SetColor(Color color)
        {
            _graphic.color = color;
        }


        /// <summary>
        /// Spawns a copy of the graphic in the given color that is not a raycast target. The copy
        /// grows to 1.5 times and fades over 0.5 s, then destroys itself.
        /// </summary>
        public void PlayEffect(Color color)
        {
            Graphic graphic = Instantiate<Graphic>(_graphic);
            graphic.transform.SetParent(_graphic.transform, false);
            graphic.transform.FitParentRect();
            graphic.raycastTarget = false;
            graphic.color = color;
            Tweener.Begin(graphic.gameObject, ANIM_DURATION * 5)
                .Scale(1.5f, true)
                .Smooth()
                .Hidden()
                .DestroyGameObjectOnEnd();
        }
    }
}
