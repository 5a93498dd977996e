/*
 * Fires the output of the first condition, checked in list order, whose expression is met; if none
 * is met, fires the extra output numbered Conditions.Count.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerConditionBlock : GenericPlayerBlock<ConditionBlock>
	{
		public override void OnExecute()
		{			
			for (int i = 0; i < Model.Conditions.Count; i++)
			{
				if (PlayerVariableUtils.IsConditionMet(this, Model.Conditions[i].Expression))
				{
					TriggerOutput(i);
					return;
				}
			}

			TriggerOutput(Model.Conditions.Count);
		}
	}
}
