/*
 * Passes a scene start through on the output matching the triggered input. The first execution in
 * a VR session launched from the scenario start, or from no block, waits for the VR start panel
 * instead.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerSceneStartBlock : PlayerBlock
	{
		//############################################################################################
		// TRIGGERS

		public override void OnExecute()
		{
			if (_needStartUIForVR)
			{
				_needStartUIForVR = false;
				var uiStart = VRStart.Instantiate();
				uiStart.transform.position = _sim.PlayerTransform.position;
				// Keeps only the player's yaw so the panel stands upright.
				uiStart.transform.eulerAngles = Vector3.Scale(_sim.PlayerTransform.eulerAngles, Vector3.up);
				uiStart.Init(delegate
				{
					TriggerOutput(TriggeredInput);
				});
			}
			else
			{
				TriggerOutput(TriggeredInput);
			}
		}

		private static bool _needStartUIForVR;

		public override void OnGlobalScenarioStart()
		{
			_needStartUIForVR = _sim.VR && (_sim.LaunchInfo.Block == null || _sim.LaunchInfo.Block is ScenarioStartBlock);
		}
	}
}
