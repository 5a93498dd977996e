/*
 * Runs an interactive zone block in the graph player. It collects the media its visible zones need
 * and, once those are loaded, hands zone display to PlayerInteractiveZoneManager. It then turns
 * zone clicks into a game event, scenario variables and an output. Each zone's IndexInBlock is set
 * at scenario start and feeds the "_INDEX" macro in expressions and media paths.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.SceneMedia;

namespace SYDENOR.VTS.PL.SP.GraphPlayer {

	public class PlayerInteractiveZoneBlock : GenericMediaPlayerBlock<InteractiveZoneBlock>
	{
		public override void OnScenarioStart()
		{
			base.OnScenarioStart();
			// Numbers zones by list position so ReplaceIndexMacro and the visibility or
			// clickability conditions can refer to each zone's own index.
			for (int i = 0; i < Model.EditZones.Count; i++)
			{
				Model.EditZones[i].IndexInBlock = i;
			}
		}

		protected override string[] GetMediaRefs()
		{
			List<string> usedMedias = new List<string>();
			var zones = Model.EditZones;
			for (int i = 0; i < zones.Count; i++)
			{
				var editZone = zones[i];
				// Hidden zones, and zones whose visibility condition evaluates to false,
				// contribute no media; a null or non-boolean result keeps the zone.
				if (editZone.Hide.Value)
					continue;
				if (VariableUtils.IsNotEmpty(editZone.VisibilityCondition)
					&& Equals(ParseExpression(editZone.VisibilityCondition, i), false))
					continue;

				for (int j = 0; j < editZone.Style.States.Length; j++)
				{
					var state = editZone.Style.States[j];
					var media = state.MediaReference;
					if (state.MediaReference.IsNullOrEmpty)
						continue;
					// Paths are deduplicated after macro expansion; e.g. "pic_INDEX.png" for the
					// zone at i = 2 becomes "pic3.png", because the macro is one-based.
					usedMedias.AddIfNew(ReplaceIndexMacro(media, i));
				}
			}
			return usedMedias.ToArray();
		}

		protected override void OnAllMediasLoaded()
		{
			PlayerInteractiveZoneManager.Get().FullBlockExecution(this);
		}

		[CanBeNull]
		public object ParseExpression(StringData data, int index)
		{
			string expression = ReplaceIndexMacro(data, index);
			return Singleton<ScenarioMain>.Instance.ParseExpression(this, data, expression);
		}

		public string ReplaceIndexMacro(StringData data, int index)
		{
			return data.Value.Replace("_INDEX", (index + 1).ToString());
		}

		public override void Exit()
		{
			base.Exit();
			PlayerInteractiveZoneManager.Get().StopAnimWait();
		}

		public void ExecuteOnZoneClick(UIPlayerInteractiveZone zone)
		{
			// Clicks are ignored when no manager exists or clicking is globally off.
			if (!PlayerInteractiveZoneManager.AllowClick)
				return;

			// Inventory zones only open the inventory: no game event, variables or output.
			if (zone.EditZone.InventoryItem.HasValue)
			{
				_sim.OpenInventory(zone.EditZone.InventoryItem.Value, null);
				return;
			}

			// The index counts only zones that trigger an output on click. With zones A
			// (triggers), B (doesn't) and C (triggers), clicking C gives 1; a zone outside that
			// subset stops here.
			int index = Model.EditZones.FindAll(z => z.TriggersOutputWithClick).IndexOf(zone.EditZone);
			if (index == -1)
				return;

			_sim.AddGameEvent(new GameEvent(this,"zcl", index));
			
			// Position and size are read before the block's zones may be deleted below.
			var relPos = zone.RelativePosition;
			var pos = zone.ZoneCenter;
			var size = zone.ZoneSize;

			if (Model.CleanOnceClicked.Value)
			{
				PlayerInteractiveZoneManager.Get().DeleteZones(this, Model.EditZones);
			}

			var varManager = _sim.VariablesManager;
			// Exposed one-based, so C above sets _clickedZoneIndex to 2.
			varManager.SetVariableValue("_clickedZoneIndex", index+1);
			varManager.SetVariableValue("_clickedZoneX", relPos.x);
			varManager.SetVariableValue("_clickedZoneY", relPos.y);
			varManager.SetVariableValue("_clickedZonePosX", pos.x);
			varManager.SetVariableValue("_clickedZonePosY", pos.y);
			varManager.SetVariableValue("_clickedZoneSizeX", size.x);
			varManager.SetVariableValue("_clickedZoneSizeY", size.y);

			_sim.CheckReturnPoint(zone.EditZone.RegisterReturnPoint);

			int outputIndex = index;
			// When the block doesn't wait for input, the manager already fires output 0 after
			// display, so click outputs shift up by one.
			if (!Model.WaitForInput)
				outputIndex++;
			TriggerOutput(outputIndex);
		}
	}
}
