/*
 * Plays a say block's replies in order in a coroutine hosted by the simulator. Speaker and target
 * emotions are set before each line, and output 0 fires after the last one. Exit stops the
 * coroutine and all talking.
 */
using UnityEngine;
using System.Collections;
using SYDENOR.VTS.Graphs;
using System.Collections.Generic;
using SYDENOR.VTS.Avatars;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerSayBlock : GenericPlayerBlock<SayBlock>
	{
		Coroutine _executionCoroutine = null;

		#region Inherited Methods
		public override void OnExecute()
		{
			_executionCoroutine = _sim.StartCoroutine(SaySentences());
		}

		IEnumerator SaySentences()
		{
			foreach (SayReply reply in Model.Replies)
			{
				string charID = reply.SpeakerID.Value;
				_sim.SetAvatarEmotion(charID, reply.SpeakerEmotionInfo);

				string targetID = reply.TargetID.Value;
				_sim.SetAvatarEmotion(targetID, reply.TargetEmotionInfo);

				if (!_sim.AvatarExistsWithID(targetID))
				{
					// Emotion was already applied with the original ID; only the talk target falls
					// back to the player.
					targetID = "_Player_";
				}

				// A delay under 0.01 counts as none: then it waits for the talk itself; otherwise
				// it polls the delay's passed flag each frame.
				if (!Model.UseEndDelays.Value || Mathf.Abs(reply.EndDelay.Value) < 0.01f)
				{
					yield return _sim.CharacterTalk(charID, reply.Text, targetID);
				}
				else
				{
					TalkEndDelay delay = new TalkEndDelay() { duration = reply.EndDelay.Value };
					_sim.CharacterTalk(charID, reply.Text, targetID, delay);

					while (!delay.passed)
					{
						yield return null;
					}
				}
			}

			TriggerOutput(0);
		}

		public override void Exit()
		{
			_sim.StopCoroutineIfNotNull(ref _executionCoroutine);
			_sim.StopTalkAll();

			base.Exit();
		}
		#endregion
	}
}
