/*
 * Registers the player's built-in variables on the engine. AddGetVar entries carry an update
 * frequency: at score change, each second, each frame or never. AddConstVar entries carry none.
 * Every getter is a lambda reading scenario, project, device or clock state from singletons, so
 * nothing is evaluated at registration. Last, each block variable of the engine receives a default
 * entry.
 */
using System;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.Scorm;
using SYDENOR.VTS.Sceneries;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
	public static class VTSPlayerVariables
	{
		public static void AddSpecificVariables(VTSEngine engine, VTSPlayer player)
		{
			#region Scenario

			engine.AddGetVar<int>("score", EVarUpdateFrequency.AtScoreChange, () => ScenarioMain.Instance.CurrentGame.ScoreRaw.Value);

			// minScore adds, over all skill evaluations, the Min of each one's first rule, and
			// maxScore adds the Max of its last rule; an evaluation with no rules adds 0. For
			// example, first mins -5 and 0 with last maxes 10 and 20 give -5 and 30.
			engine.AddConstVar<int>("minScore", () => ScenarioMain.Instance.Scenario.SkillEvals.SumInt(e => e.Rules.Count > 0 ? e.Rules.First().Min.Value : 0));
			engine.AddConstVar<int>("maxScore", () => ScenarioMain.Instance.Scenario.SkillEvals.SumInt(e => e.Rules.Count > 0 ? e.Rules.GetLast().Max.Value : 0));

			// The elapsed time is truncated to whole seconds, so 75.8 gives time 75 and
			// timeDisplay "00:01:15", while timeDecimal keeps 75.8.
			engine.AddGetVar<int>("time", EVarUpdateFrequency.EachSecond, () => (int) ScenarioMain.Instance.ElapsedTimeInScenario);
			engine.AddGetVar<float>("timeDecimal", EVarUpdateFrequency.EachFrame, () => ScenarioMain.Instance.ElapsedTimeInScenario);
			engine.AddGetVar<string>("timeDisplay", EVarUpdateFrequency.EachSecond, () => new TimeSpan(0, 0, (int) ScenarioMain.Instance.ElapsedTimeInScenario).ToString());

			// These read the device's local clock, not scenario time.
			engine.AddGetVar<string>("globalTimeDisplay", EVarUpdateFrequency.EachSecond, () => DateTime.Now.ToString("HH:mm:ss"));
			engine.AddGetVar<int>("hour", EVarUpdateFrequency.EachSecond, () => DateTime.Now.Hour);
			engine.AddGetVar<int>("minute", EVarUpdateFrequency.EachSecond, () => DateTime.Now.Minute);
			engine.AddGetVar<int>("second", EVarUpdateFrequency.EachSecond, () => DateTime.Now.Second);

			#endregion

			#region Project

			// The SCORM user ID comes first, when SCORM is used and the wrapper exists. Otherwise
			// the account login is used, or empty if it is null, and with no account manager the
			// result is empty.
			engine.AddConstVar<string>("userID", () =>
			{
				if(player.UseScorm && ScormWrapper.Exists)
				{
					return ScormWrapper.Instance.UserID;
				}

				if(AccountManager.Exists)
				{
					return AccountManager.Instance.Login ?? string.Empty;
				}

				return string.Empty;
			});

			engine.AddConstVar<string>("project", () => player.Project.Name.Value);
			engine.AddConstVar<string>("version", () => player.Project.CustomVersion.Value);
			engine.AddConstVar<string>("author", () => player.Project.Author.Value);

			engine.AddConstVar<string>("scenario", () => PersistentSingleton<VTSEngine>.Instance.Scenario.Name.GetText().Value);
			engine.AddConstVar<string>("color", () => VTSStyles.GetPlayerColor("main").ToHexa());
			engine.AddConstVar<string>("colorContent", () => VTSStyles.GetPlayerColor("main_content").ToHexa());
			engine.AddConstVar<string>("bgColor", () => VTSStyles.GetPlayerColor("background").ToHexa());
			engine.AddConstVar<string>("bgColorContent", () => VTSStyles.GetPlayerColor("content").ToHexa());

			engine.AddConstVar<string>("dateDisplay", () => DateTime.Now.ToString(VTSEngine.GetDateFormat()));
			engine.AddConstVar<int>("year", () => DateTime.Now.Year);
			engine.AddConstVar<int>("month", () => DateTime.Now.Month);
			engine.AddConstVar<int>("day", () => DateTime.Now.Day);
			// .NET numbers Sunday 0, so it is remapped to get Monday 1 through Sunday 7.
			engine.AddConstVar<int>("dayOfWeek", () => DateTime.Now.DayOfWeek == System.DayOfWeek.Sunday ? 7 : ((int) DateTime.Now.DayOfWeek)); // For sunday to be day number 7
			engine.AddConstVar<int>("dayOfYear", () => DateTime.Now.DayOfYear);

			engine.AddConstVar<bool>("windows", () => AppInfos.Win);
			engine.AddConstVar<bool>("mac", () => AppInfos.OSX);
			engine.AddConstVar<bool>("android", () => AppInfos.Android || AppInfos.WebAndroid);
			engine.AddConstVar<bool>("iOS", () => AppInfos.IOS || AppInfos.WebIOS);
			engine.AddConstVar<bool>("web", () => AppInfos.WebGL);
			engine.AddConstVar<bool>("scorm", () => player.UseScorm);
			
			engine.AddConstVar<bool>("computer", () => AppInfos.Device == EDevice.Computer);
			// On mobile web both tablet and smartphone are true.
			engine.AddConstVar<bool>("tablet", () => AppInfos.Device == EDevice.Tablet || AppInfos.WebMobile);
			engine.AddConstVar<bool>("smartphone", () => AppInfos.Device == EDevice.Smartphone || AppInfos.WebMobile);
			engine.AddConstVar<bool>("mobile", () => AppInfos.MobileDevice);
			engine.AddConstVar<bool>("editor", () => VTSInfos.Editor);
			engine.AddConstVar<bool>("useVRControllers", () => AppInfos.useControllerInput);
			
			// Yaw in degrees from the scenery camera; 0 when there is no scenery handler or
			// camera.
			engine.AddGetVar<float>("viewH", EVarUpdateFrequency.EachFrame, () =>
			{
				SceneryHandler sceneryHandler = ScenarioMain.Instance.CurrentSceneryHandler;

				if(sceneryHandler != null && sceneryHandler.Camera != null)
				{
					return sceneryHandler.Camera.transform.eulerAngles.y;
				}

				return 0;
			});
			
			// Pitch from Unity euler angles, which run from 0 to 360, so looking up gives values
			// near 360 rather than negative ones.
			engine.AddGetVar<float>("viewV", EVarUpdateFrequency.EachFrame, () =>
			{
				SceneryHandler sceneryHandler = ScenarioMain.Instance.CurrentSceneryHandler;

				if(sceneryHandler != null && sceneryHandler.Camera != null)
				{
					return sceneryHandler.Camera.transform.eulerAngles.x;
				}

				return 0;
			});

			#endregion

			#region Undefined

			// INDEX is a fixed 0 that is never refreshed.
			engine.AddGetVar<int>("INDEX", EVarUpdateFrequency.Never, () => 0);

			// Each block variable gets a default entry after the built-in ones are registered.
			foreach(VTSVarDefinition blocksVariable in engine.BlocksVariables)
			{
				engine.AddDefaultVar(blocksVariable);
			}

			#endregion
		}
	}
}
