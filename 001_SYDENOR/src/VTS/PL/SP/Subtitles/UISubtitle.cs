/*
 * Shows a character's spoken line as a subtitle bubble and places it to suit the display mode.
 * Create instantiates the prefab and runs Init, which fills in the text and the preview. On a flat
 * screen Init then aims a pointer at the speaker's avatar; in VR it builds a world-space canvas
 * placed near the avatar or the player. The bubble shows only while both the user's subtitle
 * option and the scenario's permission are on. A click or the skip button stops all talk when the
 * scenario allows skipping.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.Avatars;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SYDENOR.VTS.PL.SP.Subtitles
{
	public class UISubtitle : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private UICharacterPreview _characterPreview;

		[SerializeField]
		private GameObject _characterPreviewContainer;
		[SerializeField]
		private Button _skipButton;
		[SerializeField]
		private RectTransform _content;
		[SerializeField]
		private TMP_Text _text;
		[SerializeField]
		private GameObject _shadow;

		[SerializeField]
		private RectTransform _upperPointer;
		[SerializeField]
		private RectTransform _bottomPointer;
		[SerializeField]
		private RectTransform _leftPointer;
		[SerializeField]
		private RectTransform _rightPointer;
		private VRUISystem _follower;
		private ScenarioMain _scenarioMain;
		private VTSAvatar _avatar;

		public static UISubtitle Create(Character character, string text)
		{
			UISubtitle uiSubtitle = Prefabs.Instantiate<UISubtitle>("UIAvatarSubtitle");
			uiSubtitle.Init(character, text);
			return uiSubtitle;
		}

		private void Init(Character character, string text)
		{
			_text.text = text;

			_scenarioMain = ScenarioMain.Instance;
			// The avatar can be null when the scene has none for this character; the branches
			// below check for it.
			_avatar = _scenarioMain.GetAvatarByCharacterID(character.ID.Value);

			// The player's own lines show no preview unless the character has a preview override.
			_characterPreviewContainer.SetActive(!character.IsPlayer || character.HasPreviewOverride());
			if (!character.IsPlayer || character.HasPreviewOverride())
			{
				_characterPreview?.SetCharacter(character.ID.Value);
			}

			if (!_scenarioMain.VR)
			{
				if (_avatar != null)
					UpdatePointerPositionToPointAvatarIn3D();
				else
				{
					HidePointers();
					// Without an avatar only the player's lines get a pointer, the bottom one.
					if (character.IsPlayer)
						_bottomPointer?.gameObject.SetActive(true);
				}
			}
			else
			{
				_shadow.SetActive(false);
				// In VR the bubble gets its own world-space canvas with sorting order 2, so it can
				// sit in 3D space.
				Canvas canvas = gameObject.AddComponent<Canvas>();
				canvas.renderMode = RenderMode.WorldSpace;
				canvas.sortingOrder = 2;
				HidePointers();
				if (_avatar != null)
				{
					RectTransform component = transform.GetComponent<RectTransform>();
					// Next to an avatar the bubble is a fixed 400 units wide and anchored at its
					// top-left corner. The layout is rebuilt before it is moved so that its size
					// is current. At scale 0.0014 the 400 units come to about 0.56 world units,
					// and it is turned 12 degrees past facing the player.
					component.sizeDelta = new(400, component.sizeDelta.y);
					component.pivot = new(0, 1);
					transform.GetComponent<LayoutGroup>().childAlignment = TextAnchor.UpperLeft;
					LayoutRebuilder.ForceRebuildLayoutImmediate(component);
					transform.position = _avatar.GetPositionForVRUI(_scenarioMain.PlayerTransform);
					transform.SetLocalScale(0.0014f);
					_scenarioMain.LookAtPlayerHorizontal(transform);
					transform.localEulerAngles = new(transform.localEulerAngles.x, transform.localEulerAngles.y + 12, 0);
				}
				else
				{
					if (AppInfos.useControllerInput)
					{
						// A follower that tracks the left-eye camera carries the bubble 0.5 ahead
						// and 0.3 below, tilted 35 degrees, so it stays in view as the head moves.
						_follower = new GameObject("VRSubtitle").AddComponent<VRUISystem>();
						_follower.FollowOffset = 5;
						_follower.ActiveFollowCamera(VRCamera.Instance.LeftEye.camera.transform);
						transform.SetParent(_follower.transform);
						transform.localPosition = new(0, -0.3f, 0.5f);
						transform.Rotate(Vector3.right, 35f);
					}
					else
					{
						// Without controllers the bubble is placed 0.5 in front of the player and
						// 0.5 below them, turned to face the player.
						transform.position = _scenarioMain.PlayerTransform.position - new Vector3(0, 0.5f, 0) + _scenarioMain.PlayerTransform.forward * 0.5f;
						_scenarioMain.LookAtPlayerHorizontal(transform);
					}
					transform.SetLocalScale(0.001f);
				}

				if (_skipButton != null)
				{
					// A world-space canvas needs a raycaster to receive clicks: a tracked-device
					// one for controllers, otherwise a standard GraphicRaycaster.
					if (AppInfos.useControllerInput)
						ManualXRControl.AddTrackedDeviceGraphicRaycaster(gameObject);
					else
						gameObject.GetOrAddComponent<GraphicRaycaster>();
					_skipButton.AddListener(TrySkip);
				}
			}

			StyleManager.UpdateAllStylesUI(this);

			gameObject.SetTransparent();
			this.SetActionOnChange(PersistentSingleton<VTSPlayer>.Instance.UserOptions.EnableSubtitles, SetVisible);
			this.SetActionOnChange(_scenarioMain.AllowSubtitles, SetVisible, true);
		}

		public void SetVisible()
		{
			// Both flags must be on. Raycast blocking follows visibility, so a hidden bubble takes
			// no clicks while it fades over 0.25 s.
			bool value = PersistentSingleton<VTSPlayer>.Instance.UserOptions.EnableSubtitles.Value && _scenarioMain.AllowSubtitles.Value;
			gameObject.SetBlocksRaycasts(value);
			Tweener.Begin(gameObject, 0.25f).Visibility(value).Smooth();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			TrySkip();
		}

		private void TrySkip()
		{
			if (_scenarioMain.CanSkip())
				_scenarioMain.StopTalkAll();
		}

		private void UpdatePointerPositionToPointAvatarIn3D()
		{
			Camera currentCamera = _scenarioMain.CurrentSceneryHandler.Camera;
			if (currentCamera == null)
			{
				HidePointers();
				return;
			}

			Transform cameraT = currentCamera.transform;
			Vector3 cameraDirection = cameraT.forward;
			// Heights are zeroed so that only the horizontal bearing from camera to avatar counts.
			cameraDirection.y = 0;
			Vector3 avatarRelativePosition = _avatar.transform.position - cameraT.position;
			avatarRelativePosition.y = 0;
			float angleBetween = Vector3.Angle(cameraDirection, avatarRelativePosition);

			Vector3 cross = Vector3.Cross(cameraDirection, avatarRelativePosition);
			// The cross product's y is negative when the avatar is left of the view direction,
			// which makes the angle negative; it stays positive to the right.
			if (cross.y < 0)
				angleBetween = -angleBetween;

			// The layout is rebuilt so that the rect widths read below match the current text.
			this.ForceRebuildLayout();

			float maxDistanceFromCenter = _content.rect.width / 2 - 24f; //-24 = padding
			// This is the bearing in degrees that maps to the content's edge. With content and
			// bubble both 448 wide, the edge is at 200 and the angle is 13, so an avatar at 6.5
			// degrees puts the pointer at x 100.
			float angle = 13 * (_content.rect.width / GetComponent<RectTransform>().rect.width);
			float xPositionPointer = (angleBetween / angle) * maxDistanceFromCenter;
			float max = maxDistanceFromCenter * 1.2f;

			// Past 1.2 times the edge (240 in that example) a side pointer is shown; between 200
			// and 240 the upper pointer is clamped to the edge.
			bool isLeft = xPositionPointer < -max;
			bool isRight = xPositionPointer > max;
			bool isUp = !isLeft && !isRight;

			_upperPointer.gameObject.SetActive(isUp);
			_leftPointer.gameObject.SetActive(isLeft);
			_rightPointer.gameObject.SetActive(isRight);
			_bottomPointer?.gameObject.SetActive(false);

			if (isUp)
				_upperPointer.SetLocalX(Mathf.Clamp(xPositionPointer, -maxDistanceFromCenter, maxDistanceFromCenter));
		}

		private void HidePointers()
		{
			_upperPointer?.gameObject.SetActive(false);
			_bottomPointer?.gameObject.SetActive(false);
			_leftPointer?.gameObject.SetActive(false);
			_rightPointer?.gameObject.SetActive(false);
		}

		public void Close()
		{
			// The follower is the bubble's parent, so destroying it removes the bubble as well.
			if (AppInfos.OpenXR && _follower != null)
				Destroy(_follower.gameObject);
			else
				Destroy(gameObject);
		}
	}
}
