using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR {
	/// <summary>
	/// Pulses CanvasGroup alpha on a sine wave, optionally stopping after a set number of blinks.
	/// </summary>
	public class UIBlinkItem : MonoBehaviour {
		[SerializeField] private bool blinkAtStart = true;
		[SerializeField] private float speed = 1f;
		CanvasGroup _group = null;
		float _time;
		[SerializeField] private int numberBlinkBeforeInactive;
		float _maxTime;
		[SerializeField] private float alpha = 1;
		[SerializeField] private bool _reversed = false;

		void Awake() {
			_group = gameObject.GetOrAddComponent<CanvasGroup>();
		}

		void Start() {
			if (!blinkAtStart) {
				// Pushes time past any limit so the item stays hidden when it has a blink count.
				_time = float.MaxValue;
			}
			Set(0f);
		}

		void OnEnable() {
			if(blinkAtStart) {
				Blink();
			}
			Set(0f);
		}

		void Update() {
			// A count of 0 blinks forever.
			if(numberBlinkBeforeInactive > 0 && _time > _maxTime) {
				Set(0);
				return;
			}
			_time += Time.deltaTime * speed;
            // Maps sin from -1..1 to 0..1; at speed 1, one period takes 2 time units.
            Set((Mathf.Sin(_time * Mathf.PI) + 1) / 2);
		}

		void Set(float value) {
			_group.alpha = (_reversed ? (1 - value) : value) * alpha;
		}

		public void Blink() {
			_time = 0f;
			// Each blink spans 2 units of _time, so this limit allows the requested count.
			// With 3 blinks at any speed, _time stops at about 6.
			_maxTime = numberBlinkBeforeInactive * 2f;
		}
	}
}
