/*
 * Keeps the interactive zones currently shown in the player. Blocks call FullBlockExecution once
 * their media load; it hides or disables earlier zones as the block asks, creates or updates one
 * UI object per zone ID through Set, and fires the block's first output unless the block waits for
 * a click. _allZones holds visible zones by ID, and _hiddenZones keeps zones hidden by a
 * visibility condition so UpdateZones can re-evaluate them. Zones outside media slots go into
 * depth layers under one container, with higher depths later in sibling order. Both maps are
 * cleared before each level switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.SceneMedia;
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerInteractiveZoneManager : MonoBehaviour
	{
		private static PlayerInteractiveZoneManager _instance;

		private readonly Dictionary<int, InteractiveZoneLayer> _layersByDepth = new Dictionary<int, InteractiveZoneLayer>();
		private readonly List<InteractiveZoneLayer> _orderedLayers = new List<InteractiveZoneLayer>();

		public Transform Container { get; private set; }
		public bool GlobalAllowClick { get; set; } = true;
		public Dictionary<string, UIPlayerInteractiveZone> AllZones => _allZones;

		public static bool AllowClick => Exists && Get().GlobalAllowClick;

		public static bool Exists => _instance != null;

		/// <summary>
		/// Created lazily on the ScenarioMain object on first request; AllowClick, unlike Get,
		/// never creates it.
		/// </summary>
		public static PlayerInteractiveZoneManager Get()
		{
			if (_instance == null)
				_instance = Singleton<ScenarioMain>.Instance.GetOrAddComponent<PlayerInteractiveZoneManager>();
			return _instance;
		}

		private void Start()
		{
			Singleton<ScenarioMain>.Instance.BeforeSwitchLevel += BeforeSwitchLevel;
		}
		
		public void SetPause(bool pause)
		{
			foreach (var zone in _allZones)
			{
				zone.Value.SetPaused(pause);
			}
		}

		private readonly Dictionary<string, UIPlayerInteractiveZone> _allZones = new Dictionary<string, UIPlayerInteractiveZone>();
		private readonly Dictionary<string, HiddenZoneInfo> _hiddenZones = new Dictionary<string, HiddenZoneInfo>();

		public void FullBlockExecution(PlayerInteractiveZoneBlock zoneBlock)
		{
			InteractiveZoneBlock m = zoneBlock.Model;
			var editZones = m.EditZones;

			float animDuration = GetTransitionDuration(zoneBlock);
			// Every shown zone whose ID is not in this block's list animates out and leaves
			// _allZones. The conditional hidden set is dropped, so UpdateZones won't bring those
			// zones back.
			if (m.HideOthers.Value)
			{
				bool smooth = m.SmoothAnim.Value;

				// Get Zones that are not in new list
				var set = new HashSet<string>(); // optimization
				foreach (var t in editZones)
				{
					set.Add(t.ZoneID.Value);
				}

				var toRemove = new List<UIPlayerInteractiveZone>();
				foreach (var kvp in _allZones)
				{
					if (!set.Contains(kvp.Key))
						toRemove.Add(kvp.Value);
				}

				// Hide Zones
				foreach (var zone in toRemove)
				{
					zone.StartAnimation(animDuration,smooth);
					zone.ApplyVisibility(false, false, true);
					_allZones.Remove(zone.EditZone.ZoneID.Value);
				}
				_hiddenZones.Clear();
			}
			else if (m.PreviousNotClickable.Value)
			{
				foreach (var kvp in _allZones)
				{
					kvp.Value.ApplyClickable(false);
				}
			}

			// An empty block fires output 0 right away, even when set to wait for input.
			if (editZones.Count == 0)
			{
				zoneBlock.TriggerOutput(0);
				return;
			}

			SetZones(zoneBlock, editZones);
			OnZonesChange();

			// With WaitForInput the block continues only through ExecuteOnZoneClick; otherwise
			// output 0 fires now or, if asked, after the transition time.
			if (!m.WaitForInput)
			{
				if (m.WaitForTransitionEnd && animDuration > 0)
				{
					// Kept in _waitForEnd so StopAnimWait, called from the block's Exit, can
					// cancel it.
					this.StopAndStartCoroutine(ref _waitForEnd, WaitForAnimEnd(animDuration, () =>
					{
						zoneBlock.TriggerOutput(0);
					}));
				}
				else
				{
					zoneBlock.TriggerOutput(0);
				}
			}
		}

		/// <summary>
		/// Re-applies every known zone, visible or conditionally hidden, grouped by owning block,
		/// so conditions and variable-driven values are evaluated again.
		/// </summary>
		public void UpdateZones()
		{
			var blockZones = new Dictionary<PlayerInteractiveZoneBlock, List<EditInteractiveZoneData>>();
			foreach (var kvp in AllZones)
			{
				var zone = kvp.Value;
				var block = zone.PBlock;
				blockZones.AddInList(block, zone.EditZone);
			}
			
			foreach (var kvp in _hiddenZones)
			{
				var editZone = kvp.Value;
				var block = editZone.block;
				blockZones.AddInList(block, editZone.editZone);
			}
			
			foreach (var kvp in blockZones)
			{
				var block = kvp.Key;
				SetZones(block, kvp.Value);
			}
			OnZonesChange();
		}
		
		private void SetZones(PlayerInteractiveZoneBlock block, IList<EditInteractiveZoneData> editZones)
		{
			EnsureMainContainerExists();
			float animDuration = GetTransitionDuration(block);

			Vector2 trans;
			trans.x = 0;
			trans.y = 0;
			// Translation is zero on both axes unless the block's translation variables override
			// it.
			PlayerVariableUtils.TryOverrideFloat(ref trans.x, block, block.Model.TranslationX);
			PlayerVariableUtils.TryOverrideFloat(ref trans.y, block, block.Model.TranslationY);
			// Zones are applied last to first and each new one is put at the end of its layer, so
			// the first zone in the list ends up last and draws on top.
			for (int i = editZones.Count - 1; i >= 0; i--)
			{
				Set(block, editZones[i], animDuration, trans);
			}
			ReorderZones(block);
		}

		private void EnsureMainContainerExists()
		{
			// Built once and placed first under BehindBlocksUI, so it renders behind the other
			// children there; it is stretched to fill that parent.
			if (Container != null)
				return;

			Container = new GameObject("Zones_Container").GetOrAddComponent<RectTransform>();
			Singleton<ScenarioMain>.Instance.BehindBlocksUI.transform.AddChildNormalized(Container);
			Container.transform.localEulerAngles = Vector3.zero;
			Container.SetAsFirstSibling();
			Container.FitParentRect();
		}

		private void ReorderZones(PlayerInteractiveZoneBlock block)
		{
			var zonesData = block.Model.EditZones;
			Transform prevActiveSibling = null;
			// Walks this block's zones from last to first and moves a zone after the previously
			// handled one whenever it sits before it. Earlier zones thus keep a higher sibling
			// index and draw above later ones; zones owned by another block are skipped.
			for (int i = zonesData.Count - 1; i >= 0; i--)
			{
				if (_allZones.TryGetValue(zonesData[i].ZoneID.Value, out var zone) && zone.PBlock == block)
				{
					var t = zone.transform;
					if (prevActiveSibling != null)
					{
						int prevSiblingIndex = prevActiveSibling.GetSiblingIndex();
						bool mustMove = t.GetSiblingIndex() < prevSiblingIndex;
						if (mustMove)
						{
							t.SetSiblingIndex(prevSiblingIndex + 1);
						}
					}

					prevActiveSibling = t;
				}
			}
		}

		public event Action OnZonesChange = () => { };

		private void Set(PlayerInteractiveZoneBlock zoneBlock, EditInteractiveZoneData data, float animDuration, Vector2 translation)
		{
			UIPlayerInteractiveZone uiZone;

			// Hidden by the Hide flag or by a visibility condition equal to false; any other
			// result, null included, leaves the zone visible.
			bool hide = data.Hide.Value;
			if (!hide && VariableUtils.IsNotEmpty(data.VisibilityCondition) && Equals(zoneBlock.ParseExpression(data.VisibilityCondition, data.IndexInBlock), false))
				hide = true;

			string id = data.ZoneID.Value;

			int depth = PlayerVariableUtils.GetVariableInt(zoneBlock, zoneBlock.Model.Layer.Value, zoneBlock.Model.VariableLayer, ENumberSign.All);

			_allZones.TryGetValue(id, out uiZone);
			// A UI object is created only for a visible zone that has none yet; an unknown hidden
			// zone gets no object.
			if (uiZone == null && !hide)
			{
				uiZone = Prefabs.Instantiate<UIPlayerInteractiveZone>();
				uiZone.Init(Singleton<ScenarioMain>.Instance.VR);
				_allZones[id] = uiZone;

				int mediaSlotIndex = data.MediaSlotIndex.Value;
				// A non-negative slot index attaches the zone to that scenery media when one
				// exists; otherwise the zone goes into the layer for its depth.
				if (mediaSlotIndex >= 0)
				{
					SceneryMedia sceneryMedia = Singleton<ScenarioMain>.Instance.GetSceneryMediaBySlotID(mediaSlotIndex);
					if (sceneryMedia != null)
					{
						uiZone.SetSceneryMedia(sceneryMedia);
					}
				}

				if (!uiZone.InMediaSlot)
				{
					uiZone.LayerDepth = depth;
					var layer = GetOrCreateLayer(depth);
					layer.AddChildNormalized(uiZone);
					uiZone.transform.localEulerAngles = Vector3.zero;
					uiZone.transform.SetAsLastSibling();
				}
			}

			if (uiZone != null)
			{
				uiZone.Translation = translation;
				// Depth can change through the layer variable; SetParent with true keeps the world
				// position while the zone moves to the new layer.
				if (!uiZone.InMediaSlot && uiZone.LayerDepth != depth)
				{
					uiZone.LayerDepth = depth;
					uiZone.transform.SetParent(GetOrCreateLayer(depth),true);
				}
				// A hidden zone still gets Apply with hide set, then is dropped from _allZones.
				uiZone.Apply(zoneBlock, data, animDuration, hide, zoneBlock.Model.SmoothAnim.Value, delegate { zoneBlock.ExecuteOnZoneClick(uiZone); });
				if (hide)
					_allZones.Remove(id);
			}

			// Only zones hidden while having a visibility condition are kept for UpdateZones; any
			// other outcome forgets the ID.
			if (hide && data.VisibilityCondition.HasNonEmptyValue)
			{
				_hiddenZones[id] = new HiddenZoneInfo
				{
					block = zoneBlock,
					editZone = data,
				};
			}
			else
			{
				_hiddenZones.Remove(id);
			}
		}

		private Transform GetOrCreateLayer(int layerDepth)
		{
			// _orderedLayers stays sorted by ascending depth, and a new layer takes the sibling
			// slot of the first deeper layer, pushing it later. For example, with layers 0 and 5
			// present, creating 2 places it between them. With no deeper layer, the new one is
			// appended and keeps the position Container.Fit gives it.
			if (!_layersByDepth.TryGetValue(layerDepth, out var layer))
			{
				var go = new GameObject("IZ_Layer" + $"_{layerDepth}");
				go.AddComponent<RectTransform>();
				layer = go.AddComponent<InteractiveZoneLayer>();
				layer.layerDepth = layerDepth;
				
				Container.Fit(layer.transform);
				layer.transform.localEulerAngles = Vector3.zero;

				_layersByDepth[layerDepth] = layer;
				bool foundIndex = false;
				for (int i = 0; i < _orderedLayers.Count; i++)
				{
					InteractiveZoneLayer izLayer = _orderedLayers[i];
					if (izLayer.layerDepth > layerDepth)
					{
						foundIndex = true;
						_orderedLayers.Insert(i,layer);
						layer.transform.SetSiblingIndex(izLayer.transform.GetSiblingIndex());
						break;
					}
				}

				if (!foundIndex)
				{
					_orderedLayers.Add(layer);
				}
			}

			return layer.transform;
		}

		/// <summary>
		/// Removes listed zones from _allZones and hides them with the sender's transition; IDs not
		/// currently shown are skipped and _hiddenZones is untouched.
		/// </summary>
		public void DeleteZones(PlayerInteractiveZoneBlock sender, IList<EditInteractiveZoneData> zones)
		{
			float animDuration = GetTransitionDuration(sender);
			bool smooth = sender.Model.SmoothAnim.Value;
			foreach (var zone in zones)
			{
				string id = zone.ZoneID.Value;
				if (_allZones.ContainsKey(id))
				{
					var uiZone = _allZones[id];
					_allZones.Remove(id);
					uiZone.Apply(sender, zone, animDuration, true, smooth);
				}
			}
			OnZonesChange();
		}

		private float GetTransitionDuration(PlayerInteractiveZoneBlock sender)
		{
			// Taken from the block's value or its variable, restricted to positive numbers.
			return PlayerVariableUtils.GetVariableFloat(sender, sender.Model.TransitionDuration.Value, sender.Model.VariableTransitionDuration, ENumberSign.Positive);
		}

		private Coroutine _waitForEnd;

		/// <summary>
		/// Destroys the zone at once, with no hide animation.
		/// </summary>
		public void HideZone(string zoneID)
		{
			if (_allZones.TryGetValue(zoneID, out var zone))
			{
				_allZones.Remove(zoneID);
				Destroy(zone.gameObject);
			}
		}

		public void DisableAllZones()
		{
			if (Container == null)
				return;

			// Works on the container's children, inactive ones included, so zones inside scenery
			// media are untouched while zones no longer in _allZones are still disabled.
			var zones = Container.GetComponentsInChildren<UIPlayerInteractiveZone>(true);
			foreach (var zone in zones)
			{
				zone.ApplyClickable(false);
			}
			
			OnZonesChange();
		}

		private IEnumerator WaitForAnimEnd(float animDuration, Action executeOnEnd)
		{
			// Sums frame times until the duration is reached; e.g. 0.5 s at 60 frames per second
			// waits about 30 frames.
			for (float animTime = 0; animTime < animDuration; animTime += Time.deltaTime)
			{
				yield return null;
			}

			executeOnEnd?.Invoke();
		}

		public void StopAnimWait()
		{
			if (_waitForEnd != null)
			{
				StopCoroutine(_waitForEnd);
				_waitForEnd = null;
			}
		}

		private void BeforeSwitchLevel(ScenarioMain sender)
		{
			// Destroys zone objects under the container and under every scenery media, then clears
			// both maps so no ID points at a destroyed object; layer objects remain.
			var containersToCheck = new List<Transform>();
			containersToCheck.AddNotNull(Container);
			var medias =sender.GetSceneryMedias();
			foreach (var sceneryMedia in medias)
			{
				if (sceneryMedia != null)
				{
					containersToCheck.Add(sceneryMedia.transform);
				}
			}

			foreach (var container in containersToCheck)
			{
				var zones = container.GetComponentsInChildren<UIPlayerInteractiveZone>(true);
				foreach (var zone in zones)
				{
					Destroy(zone.gameObject);
				}
			}

			_allZones.Clear();
			_hiddenZones.Clear();
			OnZonesChange();
		}

		private void OnDestroy()
		{
			// Unsubscribes from level switches only while ScenarioMain still exists.
			if (Singleton<ScenarioMain>.Exists)
				Singleton<ScenarioMain>.Instance.BeforeSwitchLevel -= BeforeSwitchLevel;
		}

		/// <summary>
		/// Owner block and zone data needed to re-run Set for a conditionally hidden zone.
		/// </summary>
		private struct HiddenZoneInfo
		{
			public PlayerInteractiveZoneBlock block;
			public EditInteractiveZoneData editZone;
		}
	}
}
