/*
 * Drives one draggable answer card. Init shows text and/or media according to displayData and
 * places the card in the first group's starting grid. Dragging moves the card with a fixed grab
 * offset. Dropping, or double-clicking to send the card back, goes through SetGroup, which moves
 * the card between zones and animates it to its new position. UIPlayer.IsDragging stays true
 * through that animation, so hover scaling is suppressed on all cards that share the player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    using VTS.Graphs;
    using VTS.Medias;

    public class UIDragDropItemPlayer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
                                  IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private const float ANIM_DURATION = 0.3f;
        private const float ANIM_SCALE_DURATION = 0.1f;

        [SerializeField] private GameObject _textContainer;
        [SerializeField] private TMPro.TMP_Text _text;
        [SerializeField] private GameObject _textBackground;

        [SerializeField] private GameObject _mediaContainer;
        [SerializeField] private RawImage _image;

        [SerializeField] private GameObject _drawAnswer;
        [SerializeField] private RawImage _answerImage;

        private bool _checkDoubleClick;
        private float _lastClickTime;

        public int ZoneID;
        public int Order;
        public UIDragDropPlayer UIPlayer;
        public DragDropItem Item;

        private RectTransform _transform;
        private Vector3 _originPosition;
        private Vector3 _originDragOffset;
        public Vector3 StartPosition;
        public void Init(int displayData, UIDragDropPlayer player, DragDropItem item)
        {
            Item = item;
            UIPlayer = player;
            ZoneID = 0;

            _mediaContainer.SetActive(false);
            _textContainer.SetActive(false);

            // displayData 0 shows text only with a background, 1 shows media only, and 2 shows
            // both.
            if (displayData == 0 || displayData == 2)
            {
                _textContainer.SetActive(true);
                _text.VariableTextBindOrHide(Item.Text, _textBackground);
                if (displayData == 0)
                {
                    _textBackground.SetActive(true);
                    _answerImage.material = null;
                }
            }

            if (displayData == 1 || displayData == 2)
            {
                _mediaContainer.SetActive(true);

                MediaElement media = MediaManager.Instance.GetMediaByPath(Item.Media.Value);
                if (media != null)
                {
                    StartCoroutine(InitMedia(media));
                }
            }

            _transform = GetComponent<RectTransform>();
            // Every card is first placed under the first group's starting grid, whatever its
            // ParentID.
            UIPlayer.Groups[0].StartGrid.transform.AddChildNormalized(_transform, AppInfos.useControllerInput);
            _originPosition = _transform.position;

            if (displayData == 0)
            {
                _textContainer.GetComponent<RectTransform>().FitParentRect();
                _text.color = Color.black;
                _text.SetShadow(false);
            }
        }

        protected virtual IEnumerator InitMedia(MediaElement media)
        {
            yield return MediaManager.Instance.LoadMedia(media);

            if (media.texture == null)
            {
                yield break;
            }

            Texture texture = media.texture;

            _image.color = Color.white;

            // Writing to a copy of the material changes the aspect ratio for this card only, not
            // for every image that shares the original material.
            var material = new Material(_image.material);

            material.SetFloat("_MainTexRatio", texture.GetAspectRatio());
            _image.material = material;
            _image.texture = texture;
        }

        #region UIPointerHandlers

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!UIPlayer.IsDragging)
                Tweener.Begin(gameObject, ANIM_SCALE_DURATION, true).Scale(1.05f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // A left release starts a click window. A second left release within 0.5 seconds
            // counts as a double-click and sends the card back to zone 0. A slower second click
            // just starts a new window.
            if (!_checkDoubleClick || Time.time - _lastClickTime > 0.5f)
            {
                _checkDoubleClick = true;
                _lastClickTime = Time.time;
                return;
            }
            _lastClickTime = 0f;
            _checkDoubleClick = false;
            SetGroup(null);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!UIPlayer.IsDragging)
                Tweener.Begin(gameObject, ANIM_SCALE_DURATION, true).Scale(1f);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            transform.SetAsLastSibling();
            UIPlayer.IsDragging = true;
            _originPosition = _transform.position;

            if (AppInfos.useControllerInput)
            {
                // The offset between the pointer and the card's origin is kept so the card does
                // not jump to the pointer. Controller input measures from the raycast hit in world
                // space, and other input measures from the pointer converted to canvas
                // coordinates.
                _originDragOffset = eventData.pointerCurrentRaycast.worldPosition - _originPosition;
            }
            else
            {
                _originDragOffset = CanvasCoords.ConvertPos(eventData.position) - _originPosition;
            }

            Tweener.Begin(gameObject, ANIM_DURATION, true).Scale(1.1f);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (AppInfos.useControllerInput)
            {
                _transform.position = eventData.pointerCurrentRaycast.worldPosition - _originDragOffset;
                // Under controller input, every drag event moves the card 0.01 lower in local Z.
                _transform.SetLocalZ(_transform.localPosition.z - 0.01f);
            }
            else
            {
                _transform.position = CanvasCoords.ConvertPos(eventData.position) - _originDragOffset;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (AppInfos.useControllerInput)
            {
                SetGroup(UIPlayer.Get3DHoverdZone(eventData));
            }
            else
            {
                SetGroup(UIPlayer.GetHoveredZone());
            }
        }
        #endregion

        public void SetGroup(UIDragDropZonePlayer zone)
        {
            UIPlayer.IsDragging = true;
            // A null zone, such as a drop outside all zones or a double-click, means the starting
            // zone with ID 0.
            zone = zone ?? UIPlayer.GetZoneByID(0);

            // The card only changes zones when the zone ID or the slot order differs. It is added
            // to the new zone before it is removed from the zone found by its old ID and Order,
            // and only then are ZoneID and Order updated.
            if (ZoneID != zone.ID || Order != zone.Order)
            {
                zone.AddTarget(this);

                if (zone.ID == 0)
                {
                    // StartPosition is stored relative to the parent, so it is converted to world
                    // space to match the tween target.
                    _originPosition = transform.parent.TransformPoint(StartPosition);
                }
                else
                {
                    _originPosition = zone.GetInsidePosition(_transform);
                }

                UIPlayer.GetZoneByID(ZoneID, Order).RemoveTarget(this);

                ZoneID = zone.ID;
                Order = zone.Order;
            }
            else if (zone.ID == 0)
            {
                _originPosition = transform.parent.TransformPoint(StartPosition);
            }
            else
            {
                _originPosition = zone.GetInsidePosition(_transform);
            }

            // The validate button is refreshed after every placement, including drops that return
            // a card to where it already was.
            UIPlayer.ActiveValidateButton();
            StartCoroutine(GetBack());
        }

        private IEnumerator GetBack()
        {
            Tweener.Begin(gameObject, ANIM_DURATION, true)
                .Scale(1f, false)
                .Position(_originPosition, true)
                .Smooth(false, true, 2f);

            // IsDragging is cleared only after the return tween has had its full duration.
            yield return new WaitForSeconds(ANIM_DURATION);
            UIPlayer.IsDragging = false;
        }

        public void ShowAnswer(bool value, Texture2D tex)
        {
            // Showing the answer turns off raycasts on the card, so it can no longer be dragged or
            // clicked. The existing answer texture is kept when tex is null.
            gameObject.DeactivateRaycast();
            if (tex != null)
            {
                _answerImage.texture = tex;
            }
            _drawAnswer.SetActive(true);
        }

        public string GetInfoName()
        {
            // The displayed text comes first, then the media element's name, then an empty string.
            string txt = _text.text;
            if (!string.IsNullOrEmpty(txt))
            {
                return txt;
            }

            MediaElement media = MediaManager.Instance.GetMediaByPath(Item.Media.Value);
            if (media != null)
            {
                return media.Name.Value;
            }
            return "";
        }
    }
}
