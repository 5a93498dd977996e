/*
 * Turns the scenery camera to a fixed local rotation over the model's duration. It can first lock
 * or unlock 360 look-around. Camera movement is switched off while the tween runs and restored
 * when it ends. Output 0 fires at once or on completion, depending on WaitForEnd.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Sceneries;
using SYDENOR.Navigation3D;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerLookAtBlock : GenericPlayerBlock<LookAtBlock>
	{
		#region Inherited Methods
		public override void OnExecute()
		{
			SceneryHandler handler = _sim.CurrentSceneryHandler;

			if (Model.LookMode.Value == ELookMode.Lock)
			{
				_sim.Allow360LookAround(allow: false);
			}
			else if (Model.LookMode.Value == ELookMode.Unlock)
			{
				_sim.Allow360LookAround(allow: true);
			}

			// Saved so the completion callback can put the controller back in its previous mode.
			CameraController.EDisplacementMode previousDeplacementMode = handler.CameraController.Mode;
			handler.CameraController.Mode = CameraController.EDisplacementMode.None;

			// Roll stays at zero; only the model's X and Y angles are applied.
			Vector3 rot = new Vector3(Model.XAngle.Value, Model.YAngle.Value, 0);

			Tweener tweener = null;
			tweener = Tweener.Begin(handler.Camera.gameObject, Model.Duration.Value, playForward: true)
				.Rotation(rot, local: true)
				.Smooth(2.2f)
				.SetCallback(() =>
				{
					handler.CameraController.Mode = previousDeplacementMode;
					if (Model.WaitForEnd.Value)
					{
						TriggerOutput(0);
					}

					handler._activeTweener.Remove(tweener);
				})
				.SetIgnoreTimeScale(false);

			if(tweener != null)
            {
				handler._activeTweener.Add(tweener);
			}

			if (!Model.WaitForEnd.Value)
			{
				TriggerOutput(0);
			}
		}
		#endregion
	}
}
