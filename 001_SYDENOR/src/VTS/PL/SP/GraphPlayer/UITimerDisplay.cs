/*
 * Shows the owning TimerManager's time every frame, either elapsed or remaining, clamped between
 * zero and the duration. It appears with a 0.28 s fade-in while scaling down from four times its
 * size.
 */
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UITimerDisplay : MonoBehaviour
	{
		[SerializeField] private TMP_Text _timeLabel;

		private float _duration;
		private bool _countdownDisplay;

		private TimerManager _timerManager;

		public void Init(TimerManager timerManager, float duration, bool countdownDisplay)
		{
			_timerManager = timerManager;
			_duration = duration;
			_countdownDisplay = countdownDisplay;
			UpdateDisplay();

			GetComponent<RectTransform>().pivot = Vector2.one;

			transform.SetLocalScale(4);
			gameObject.SetTransparent();

			Tweener.Begin(gameObject, 0.28f)
					.Scale(1)
					.Visible()
					.Smooth(false, true, 2f);
		}

		private void Update()
		{
			UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			float time = _timerManager.ElapsedTime;
			// Example: with a duration of 10 and 12.5 s elapsed, countdown mode gives -2.5, which
			// the clamp shows as 0.
			float value = _countdownDisplay ? _duration - time : time;
			value = Mathf.Clamp(value, 0, _duration);
			_timeLabel.text = Utils.TimeToString(value);
		}
	}
}
