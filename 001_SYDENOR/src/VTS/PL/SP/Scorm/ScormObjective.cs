/*
 * Holds one learning objective's scores, completion status and description, and writes them to the
 * SCORM runtime. Sync sends each field through ScormExternalCall, which logs the key and value,
 * resolves the key from the wrapper's key table with this objective's index in place of "%d", and
 * hands it to the WebGL bridge. Progress measure, scaled score and description are sent only in
 * SCORM 2004 mode.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.Scorm
{
	public class ScormObjective
	{
		private int _index;
		private float _progressMeasure;
		public string Id { get; private set; }
		public string SkillID { get; set; }
		public ECompletionStatus CompletionStatus { get; set; } = ECompletionStatus.not_attempted;
		public float ScoreScaled { get; set; }
		public float ScoreRaw { get; set; }
		public float ScoreMin { get; set; }
		public float ScoreMax { get; set; }
		public string Description { get; set; }
		public float ProgressMeasure
		{
			get
			{
				return this._progressMeasure;
			}
			set
			{
				// Outside SCORM 2004 mode writes are dropped, so the getter keeps returning the
				// earlier value, which is 0 by default.
				if (ScormWrapper.IsScorm2004)
				{
					this._progressMeasure = value;
				}
			}
		}

		public ScormObjective(string id, int index)
		{
			// Spaces are stripped from the id, so "Task 1" becomes "Task1".
			this.Id = id.Replace(" ", "");
			this._index = index;
		}

		public void Sync()
		{
			// An id that is empty after stripping is sent as "Unamed".
			string value = !string.IsNullOrEmpty(Id) ? Id : "Unamed";
			ScormExternalCall("ObjectiveID", value, "ObjectiveCallback");
			ScormExternalCall("ObjectiveScoreMax", ScoreMax.ToString(), "ObjectiveCallback");
			ScormExternalCall("ObjectiveScoreMin", ScoreMin.ToString(), "ObjectiveCallback");
			ScormExternalCall("ObjectiveScoreRaw", ScoreRaw.ToString(), "ObjectiveCallback");

			if (ScormWrapper.IsScorm2004)
			{
				ScormExternalCall("ObjectiveProgressMeasure", _progressMeasure.ToString(), "ObjectiveCallback");
			}

			string completionStatus = CompletionStatus.ToString();
			if (completionStatus != null)
			{
				// Enum names use underscores for spaces, so the default not_attempted is sent as
				// "not attempted".
				completionStatus = completionStatus.Replace("_", " ");
			}

			ScormExternalCall("ObjectiveCompletionStatus", completionStatus, "ObjectiveCallback");

			if (ScormWrapper.IsScorm2004)
			{
				// Score is expressed as a 0 to 1 share of the min to max range; raw 15 with min
				// 10 and max 30 gives 0.25. Equal min and max send no scaled score.
				float scoreRange = ScoreMax - ScoreMin;
				if (scoreRange != 0f)
				{
					// Raw scores outside the range are clamped: raw 40 with min 10 and max 30
					// gives 1. The result is stored in ScoreScaled, so callers can read back what
					// was sent.
					ScoreScaled = Mathf.Clamp((ScoreRaw - ScoreMin) / scoreRange, 0f, 1f);
					ScormExternalCall("ObjectiveScoreScaled", ScoreScaled.ToString(), "ObjectiveCallback");
				}

				if (!string.IsNullOrEmpty(Description))
				{
					ScormExternalCall("ObjectiveDescription", Description, "ObjectiveCallback");
				}

				ScormExternalCall("ObjectiveCompletionStatus", completionStatus, "ObjectiveCallback");
			}
		}

		private void ScormExternalCall(string key, string value, string callback)
		{
			ScormWrapper.TraceLogCallbackScorm("ScormExternalCall : \n" + key + " => " + value);
			WebGLCallsWrapper.DoScormSetValueCall(PersistentSingleton<ScormWrapper>.Instance.CurrentKeysScorm[key].Replace("%d", _index.ToString()), value, PersistentSingleton<ScormWrapper>.Instance.CallbackObjectName, callback);
		}
	}
}
