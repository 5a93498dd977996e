/*
 * Sends one interaction record to the SCORM runtime through the WebGL bridge. Callers fill the
 * properties, then call Sync, which sends each field as its own set-value call. ScormSetValue
 * turns a logical key into a runtime path from the wrapper's key table, putting this interaction's
 * index in place of "%d" and, for objective links, a sub-index in place of "%i". Several values
 * are reformatted when the wrapper is not in SCORM 2004 mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.Scorm
{
	public class ScormInteraction
	{
		public int Index { get; private set; }
		public string Id { get; private set; }
		private List<ScormObjective> objectives;
		private float time;
		private string description;
		private EInteractionType type;
		private string response;
		private EInteractionResult result;
		private float latency;

		public List<ScormObjective> Objectives
		{
			get
			{
				return objectives;
			}
			set
			{
				objectives = value;
			}
		}

		public float Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public EInteractionType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public string Response
		{
			get
			{
				return response;
			}
			set
			{
				response = value;
			}
		}

		public EInteractionResult Result
		{
			get
			{
				return result;
			}
			set
			{
				result = value;
			}
		}

		public float Latency
		{
			get
			{
				return latency;
			}
			set
			{
				latency = value;
			}
		}

		/// <summary>
		/// Index fills the "%d" slot of every key path this object writes.
		/// </summary>
		public ScormInteraction(string id, int index)
		{
			this.Id = id;
			this.Index = index;
		}

		public void Sync()
		{
			// Nothing is sent until the wrapper reports it is initialized; the property values are
			// kept as they are.
			if (!PersistentSingleton<ScormWrapper>.Instance.IsInit)
			{
				return;
			}

			ScormSetValue("InteractionID", Id, "InteractionCallback");

			string type = Type.ToString();
			// Enum names use underscores where the sent value needs hyphens.
			type = type.Replace("_", "-");
			ScormSetValue("InteractionType", type, "InteractionCallback");

			ScormSetValue("InteractionResponse", Response, "InteractionCallback");

			if (ScormWrapper.IsScorm2004)
			{
				ScormSetValue("InteractionDescription", Description, "InteractionCallback");
			}

			string result = Result.ToString();
			// Outside SCORM 2004 an incorrect result is sent as "wrong"; every other result goes
			// out as its enum name.
			if (this.result == EInteractionResult.incorrect && !ScormWrapper.IsScorm2004)
			{
				result = "wrong";
			}

			ScormSetValue("InteractionResult", result, "InteractionCallback");

			// Objectives must be assigned before Sync, since the loop reads it without a null
			// check. The counter gives the linked objectives sub-indexes 0, 1, 2 and so on, in
			// list order.
			int objectiveCount = 0;
			foreach (ScormObjective scormObjective in Objectives)
			{
				ScormSetValue("InteractionObjectiveID", scormObjective.Id, "InteractionCallback", objectiveCount++);
			}

			System.TimeSpan t = System.TimeSpan.FromSeconds(latency);
			// Latency is in seconds: 75 gives "PT0H1M15S" here, and "00:01:15" in the older format
			// below.
			string latencyText = "PT" + t.Hours.ToString() + "H" + t.Minutes.ToString() + "M" + t.Seconds.ToString() + "S";
			if (!ScormWrapper.IsScorm2004)
			{
				latencyText = t.Hours.ToString().PadLeft(2, '0') + ":" + t.Minutes.ToString().PadLeft(2, '0') + ":" + t.Seconds.ToString().PadLeft(2, '0');
			}

			ScormSetValue("InteractionLatency", latencyText, "InteractionCallback");

			if (ScormWrapper.IsScorm2004)
			{
				ScormSetValue("InteractionDescription", description, "InteractionCallback");
			}
		}

		private void ScormSetValue(string key, string value, string callback, int subIndex = -1)
		{
			// The default subIndex of -1 leaves any "%i" in the path untouched; only the objective
			// links pass a sub-index.
			string key2 = PersistentSingleton<ScormWrapper>.Instance.CurrentKeysScorm[key].Replace("%d", this.Index.ToString());

			if (subIndex != -1)
			{
				key2 = key2.Replace("%i", subIndex.ToString());
			}

			WebGLCallsWrapper.DoScormSetValueCall(key2, value, PersistentSingleton<ScormWrapper>.Instance.CallbackObjectName, callback);
		}
	}
}
