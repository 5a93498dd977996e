/*
 * Drives the TimerManager on the simulation object: an active block with Continue set or a
 * positive duration starts the timer, otherwise the timer is stopped. Output 0 fires at once
 * either way, and the manager fires output 1 later when time runs out.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerTimerBlock : GenericPlayerBlock<TimerBlock>
	{
		public override void OnExecute()
		{
			TimerManager timerManager = _sim.GetOrAddComponent<TimerManager>();

			float duration = PlayerVariableUtils.GetVariableFloat(
				this,
				Model.Duration,
				Model.VariableDuration,
				ENumberSign.StrictlyPositive);
			
			if (Model.Active && (Model.Continue || duration > 0))
				timerManager.StartTimer(this, duration);
			else
				timerManager.StopTimer();

			TriggerOutput(0);
		}

		public override void OnScenarioStart()
		{
			base.OnScenarioStart();
			_sim.GetOrAddComponent<TimerManager>();
		}
	}
}
