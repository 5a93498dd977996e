/*
 * Runs one timer at a time for timer blocks and mirrors it in the "_countdown" scenario variable.
 * StartTimer resets the duration, elapsed time, variable and on-screen display, except when a
 * Continue block arrives while a timer is already running; in that case only the owning block
 * changes. Update advances ElapsedTime while neither the scenario nor the timer is paused. It
 * writes whole seconds to "_countdown" when a second boundary is crossed. Once past Duration it
 * stops the timer, checks the owner's return point and fires that block's output 1.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class TimerManager : MonoBehaviour
	{
		public PlayerTimerBlock CurrentTimer { get; private set; }

		public float ElapsedTime { get; private set; }
		public float Duration { get; private set; }

		public bool TimerPaused { get; set; }

		private ScenarioMain _scenarioMain;

		private UITimerDisplay _display;

		private void Awake()
		{
			_scenarioMain = ScenarioMain.Instance;

			SetVariableValue(0);
		}

		public void StartTimer(PlayerTimerBlock newTimer, float duration)
		{
			// Example: a Continue block started while block A's 10 s timer is at 4 s keeps the 10
			// s duration and the 4 s elapsed time, and only takes over the expiry output.
			if (!newTimer.Model.Continue || CurrentTimer == null)
			{
				Duration = duration;
				ElapsedTime = 0;

				SetVariableValue(0);

				DestroyDisplay();

				if (newTimer.Model.DisplayMode != ETimeDisplayMode.Hidden)
				{
					_display = Prefabs.Instantiate<UITimerDisplay>();

					if (_scenarioMain.VR)
					{
						_scenarioMain.VRMenu.TimeContainer.AddChildNormalized(_display);
						_display.transform.localEulerAngles = Vector3.zero;
						_display.transform.SetAsLastSibling();
					}
					else
					{
						_scenarioMain.TopRightLayout.transform.AddChildNormalized(_display);
						_display.transform.SetAsFirstSibling();
					}

					_display.Init(this, Duration, (newTimer.Model.DisplayMode == ETimeDisplayMode.Countdown));
				}

				TimerPaused = false;
			}

			CurrentTimer = newTimer;
		}

		public void StopTimer()
		{
			CurrentTimer = null;
			ElapsedTime = 0;
			DestroyDisplay();
		}

		private void DestroyDisplay()
		{
			if (_display != null)
			{
				Destroy(_display.gameObject);
			}
		}

		private void Update()
		{
			if (CurrentTimer != null
			    && !_scenarioMain.Paused
			    && !TimerPaused)
			{
				// The integer part is compared before and after this frame, so the variable
				// changes only on a new second. For example, 2.98 + 0.05 = 3.03 writes 3.
				int seconds = ((int)ElapsedTime);
				ElapsedTime += Time.deltaTime;
				int newSeconds = ((int)ElapsedTime);

				if (ElapsedTime > Duration)
				{
					SetVariableValue(newSeconds);

					// The block is kept because StopTimer clears CurrentTimer before the output is
					// fired.
					PlayerTimerBlock currentTimer = CurrentTimer;
					StopTimer();
					_scenarioMain.CheckReturnPoint(currentTimer.Model.RegisterReturnPoint);
					currentTimer.TriggerOutput(1);
				}
				else if (newSeconds > seconds)
					SetVariableValue(newSeconds);
			}
		}

		private void SetVariableValue(int value)
		{
			_scenarioMain.VariablesManager.SetVariableValue("_countdown", value);
		}
	}
}
