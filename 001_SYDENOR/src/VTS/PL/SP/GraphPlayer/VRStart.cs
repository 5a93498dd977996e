/*
 * Start panel shown in VR before the scenario continues, built from a dedicated prefab under
 * OpenXR or headset mode. Its background grows from 0.3 to full scale over 0.6 s, and its button
 * does the same 0.2 s later. The button takes raycasts only 0.5 s after its tween ends. A click
 * plays both tweens reversed, the button's again 0.2 s later, then destroys the panel and invokes
 * the start action.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class VRStart : MonoBehaviour
	{
		[SerializeField]
		private GameObject _background;

		[SerializeField]
		private Button _startButton;

		public static VRStart Instantiate()
		{
			if (AppInfos.OpenXR || ExecOptions.IsEnumSetTo(EExec_UI.VRHeadset))
				return Prefabs.Instantiate<VRStart>("OVRStart");
			else
				return Prefabs.Instantiate<VRStart>();
		}

		public void Init(UnityAction actionOnStart)
		{
			const float tweenDuration = 0.6f;
			const float scaleStart = 0.3f;
			Vector3 startScale = Vector3.one * scaleStart;

			_background.SetVisible(false, 0);
			_background.transform.localScale = startScale;
			Tweener.Begin(_background, tweenDuration)
				.Scale(1, true)
				.Visible()
				.Smooth();

			_startButton.gameObject.SetVisible(false, 0f);
			_startButton.transform.localScale = startScale;
			Tweener.Begin(_startButton.gameObject, tweenDuration)
				.Scale(1, true)
				.Visible()
				.Smooth()
				.SetDelay(0.2f)
				.SetCallback(() => StartCoroutine(ActivateStartButton()))
				;

			_startButton.AddListener(delegate
			{
				_background.SetVisible(false, 0);
				_background.transform.localScale = startScale;
				Tweener.Begin(_background, tweenDuration)
					.Scale(1, true)
					.Visible()
					.Smooth()
					.SetAtTarget()
					.PlayReversed()
					;

					_startButton.gameObject.SetVisible(false, 0f);
					_startButton.transform.localScale = startScale;
					Tweener.Begin(_startButton.gameObject, tweenDuration)
						.Scale(1, true)
						.Visible()
						.Smooth()
						.SetAtTarget()
						.PlayReversed()
						.SetDelay(0.2f)
						.SetCallback(() =>
						{
							// Unity destroys the object at the end of the frame, so actionOnStart
							// still runs after this call.
							Destroy(gameObject);
							actionOnStart.Invoke();
						});
			});
		}

		IEnumerator ActivateStartButton()
		{
			yield return new WaitForSeconds(0.5f);
			_startButton.gameObject.ActivateRaycast();
		}
	}
}
