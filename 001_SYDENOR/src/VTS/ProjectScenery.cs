/*
 * Describes one scenery of a project: media paths stored under short keys, an optional catalog
 * scenery ID, and a `SceneryConfig` built over the same data. Each scenery gets a generated "ps_"
 * ID when it has none and a fresh one when copied. Helpers collect media references for the
 * reference collector, place new character slots away from existing ones, and check the
 * configuration's slots against the catalog scenery and against the camera position.
 */
using SYDENOR.VTS.Catalog;
using UnityEngine;

namespace SYDENOR.VTS
{
	public class ProjectScenery : DataObject, ISceneryConfig
	{
		public StringData ID { get; private set; }
		public StringData Name { get; private set; }

		public StringData BackgroundMedia { get; private set; }
		public StringData ForegroundMedia { get; private set; }
		/// <summary>
		/// The left-eye VR media are the normal media; only the right eye has separate entries.
		/// </summary>
		public StringData BackgroundMediaLeftEyeVR => BackgroundMedia;
		public StringData ForegroundMediaLeftEyeVR => ForegroundMedia;

		public StringData BackgroundMediaRightEyeVR { get; private set; }
		public StringData ForegroundMediaRightEyeVR { get; private set; }

		public StringData CSceneryID { get; private set; }
		/// <summary>
		/// A non-empty `CSceneryID` means the scenery comes from the catalog.
		/// </summary>
		public bool UseCatalog => !string.IsNullOrEmpty(CSceneryID.Value);
		public string CatalogID => CSceneryID.Value;

		public SceneryConfig Config { get; private set; }

		/************************************************************************************************
		 * INITIALIZATION
		 ************************************************************************************************/

		protected override void Create(bool isNew)
		{
			ID = Data.GetOrCreate("id", string.Empty);
			Name = Data.GetOrCreate("n", string.Empty);
			BackgroundMedia = Data.GetOrCreate("b", string.Empty);
			ForegroundMedia = Data.GetOrCreate("f", string.Empty);
			BackgroundMediaRightEyeVR = Data.GetOrCreate("bvr", string.Empty);
			ForegroundMediaRightEyeVR = Data.GetOrCreate("fvr", string.Empty);
			CSceneryID = Data.GetOrCreate("cs", string.Empty);

			// The configuration reads and writes the same `Data` dictionary, so its keys sit
			// beside the short keys above.
			Config = Create<SceneryConfig>(Data);

			if (ID.IsNullOrEmpty)
			{
				// Gives loaded or new data without an ID a generated one.
				ID.Value = GenerateUniqueID();
			}
		}
		
		/// <summary>
		/// A copy receives a new ID so it is not confused with its source.
		/// </summary>
		public void OnCopy()
		{
			ID.Value = GenerateUniqueID();
		}

		public string GenerateUniqueID() => "ps_" + StringUtils.RandomString(16);

		/************************************************************************************************
		 * GET REFS
		 ************************************************************************************************/

		public void GetRefs(RefsCollector refs)
		{
			// `projectScenery` is set only for the duration of these calls, so each added media
			// reference is tied to this scenery; right-eye media are counted only for VR
			// sceneries.
			refs.projectScenery = this;
			refs.AddMediaRef(BackgroundMedia, 1f);
			refs.AddMediaRef(ForegroundMedia, 1f);

			if (Config.IsVR)
			{
				refs.AddMediaRef(BackgroundMediaRightEyeVR, 1f);
				refs.AddMediaRef(ForegroundMediaRightEyeVR, 1f);
			}

			refs.projectScenery = null;
		}

		/************************************************************************************************
		 * HELPERS
		 ************************************************************************************************/

		public CharacterSlot CreateCharacterSlot(Vector3 forward, Vector3 right)
		{
			// The first candidate lies one unit to the right, scaled by field of view over 60 (a
			// 30° view gives 0.5), two units forward and 1.5 down. While any existing slot lies
			// within 0.8 units (0.64 squared), each retry shifts 0.8 further left, and every third
			// retry resets to the right and moves 0.8 further forward: 0.2, -0.6, then 1 at 2.8
			// forward. Retries drop the field-of-view scaling.
			var slot = Create<CharacterSlot>();

			float horizontalOffsetMultiplier = 1f;
			float verticalOffsetMultiplier = 2f;
			const float verticalOffset = -1.5f;

			Vector3 pos = horizontalOffsetMultiplier * right * (Config.FieldOfView.Value / 60f) + (verticalOffset * Vector3.up) + verticalOffsetMultiplier * forward;
			int loops = 0;
			while (Config.CharacterSlots.ContainsOne(s => (pos - s.Position.Value).sqrMagnitude < 0.64000005f))
			{
				loops++;

				if (loops % 3 == 0)
				{
					horizontalOffsetMultiplier = 1f;
					verticalOffsetMultiplier += .8f;
				}
				else
					horizontalOffsetMultiplier -= .8f;

				pos = horizontalOffsetMultiplier * right + verticalOffset * Vector3.up + verticalOffsetMultiplier * forward;
			}

			slot.Position.Value = new Vector3(pos.x, -1.5f, pos.z);
			// The height is forced to -1.5, and the first slot of a scenery faces 210° while later
			// ones face 180°.
			slot.Rotation.Value = new Vector3(0, Config.CharacterSlots.Count == 0 ? 210 : 180, 0);
			slot.DefaultLookTargetSlot.Value = -2;
			return slot;
		}

		public CScenery GetCScenery()
		{
			return CatalogManager.GetScenery(CSceneryID.Value);
		}

		public void SetType(ESceneryType type)
		{
			Config.Type.Value = type;
			// 2D sceneries get a 30° field of view and every other type gets 60°.
			Config.FieldOfView.Value = type == ESceneryType.Scenery2D ? 30 : 60;
		}

		public bool HasCustomMediaSlots()
		{
			var currentScenery = GetCScenery();
			// True for a non-catalog scenery with any media slot, or for a catalog scenery whose
			// configuration has more media slots than the catalog's; a catalog ID that resolves to
			// no scenery gives false.
			return ((string.IsNullOrEmpty(CSceneryID.Value) && Config.MediaSlots.Count > 0) || (currentScenery != null && Config.MediaSlots.Count > currentScenery.Config.MediaSlots.Count));
		}

		public bool HasItemCloseToCamera()
		{
			// Height is ignored: a slot at (0.6, 5, 0.6) is about 0.85 units from the origin
			// horizontally and so counts as close.
			static bool isSlotCloseToCamera(ScenerySlot slot)
			{
				var horizPos = slot.Position.Value;
				horizPos.y = 0f;
				return Vector3.Distance(horizPos, Vector3.zero) < 1f;
			}

			foreach (var characterSlot in Config.CharacterSlots)
			{
				if (isSlotCloseToCamera(characterSlot))
				{
					return true;
				}
			}

			foreach (var slot in Config.MediaSlots)
			{
				if (isSlotCloseToCamera(slot))
				{
					return true;
				}
			}

			return false;
		}
	}
}
