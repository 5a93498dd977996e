/*
 * Holds the layout and look of a scenery, stored in a data dictionary. Create binds the slot lists
 * for characters, medias and points of interest, the wall-media area, the light settings, camera
 * orientation, field of view and floor offset. Each value gets a default when its key is absent.
 * Callers read slots by index through the TryGet methods.
 */
using System;
using UnityEngine;

namespace SYDENOR.VTS
{
	public class SceneryConfig : DataObject
	{
		const string DEFAULT_LIGHT_COLOR = "#bdb0a1ff";
		const float DEFAULT_LIGHT_INTENSITY = 0.4f;
		const float DEFAULT_LIGHT_SHADOW = 0.3f;

		readonly static Vector2 _defaultLightOrientation = new Vector2(55, 50);

		public StringEnumData<ESceneryType> Type { get; private set; }
		/// <summary> List of CharacterSlot </summary>
		public ObservableList<CharacterSlot> CharacterSlots { get; private set; }
		/// <summary> List of MediaSlot </summary>
		public ObservableList<MediaSlot> MediaSlots { get; private set; }
		/// <summary> List of point of interest slots </summary>
		public ObservableList<ScenerySlot> POISlots { get; private set; }
		/// <summary>
		/// The area where a 360 scenery shows the scene's wall medias.
		/// </summary>
		public MediaSlot WallMedias { get; private set; }
		public FloatData AmbiantLightIntensity { get; private set; }
		public ColorData AmbiantLightColor { get; private set; }
		public FloatData LightIntensity { get; private set; }
		public ColorData LightColor { get; private set; }
		public Vector2Data LightOrientation { get; private set; }
		public FloatData LightShadow { get; private set; }
		public DictionaryData LightsData { get; private set; }
		public Vector3Data CameraOrientation { get; private set; }
		public FloatData FieldOfView { get; private set; }
		public FloatData FloorOffset { get; private set; }
		/// <summary>
		/// 360 VR and 3D sceneries both count as VR.
		/// </summary>
		public bool IsVR => Type.Value == ESceneryType.Scenery360VR || Type.Value == ESceneryType.Scenery3D;

		/// <summary>
		/// The top-level key names among those Create reads.
		/// </summary>
		public static string[] RootKeys { get; } = new string[] { "Type", "AvatarSlots", "MediaSlots", "Lights", "CameraOrientation", "FieldOfView" };

		public SceneryConfig()
		{
			CharacterSlots = new ObservableList<CharacterSlot>();
			MediaSlots = new ObservableList<MediaSlot>();
			POISlots = new ObservableList<ScenerySlot>();
		}

		#region Creation / Data

		protected override void Create(bool isNew)
		{
			// Type must be read first, because the default field of view below depends on it.
			Type = Data.GetOrCreateStringEnum("Type", "t", ESceneryType.Scenery2D);

			// CharacterSlots
			ListData characterSlotListData = Data.GetOrCreateList("AvatarSlots", "c");
			BindUtils.Bind(characterSlotListData, CharacterSlots);

			// MediaSlots
			ListData mediaSlotListData = Data.GetOrCreateList("MediaSlots", "m");
			BindUtils.Bind(mediaSlotListData, MediaSlots);

			ListData poiSlotListData = Data.GetOrCreateList("POISlots");
			BindUtils.Bind(poiSlotListData, POISlots);
			// The wall-media area is a single media slot made from its own sub-dictionary.
			WallMedias = Create<MediaSlot>(Data.GetOrCreateDictionary("WallMedias", "w"));

			// Lights
			LightsData = Data.GetOrCreateDictionary("Lights", "l");
			AmbiantLightIntensity = LightsData.GetOrCreate("AmbiantIntensity", "ai", 1.65f);
			AmbiantLightColor = LightsData.GetOrCreateColor("AmbiantColor", "ac", "#ffffffff");
			LightOrientation = LightsData.GetOrCreate("DirectionalOrientation", "dr", _defaultLightOrientation);
			LightColor = LightsData.GetOrCreateColor("DirectionalColor", "dc", DEFAULT_LIGHT_COLOR);
			LightIntensity = LightsData.GetOrCreate("DirectionalIntensity", "di", DEFAULT_LIGHT_INTENSITY);
			LightShadow = LightsData.GetOrCreate("DirectionalShadow", "ds", DEFAULT_LIGHT_SHADOW);

			// Camera Orientation
			CameraOrientation = Data.GetOrCreate("CameraOrientation", "cr", Vector3.zero);

			// Camera
			FieldOfView = Data.GetOrCreate("FieldOfView", "fov", Type.Value == ESceneryType.Scenery360VR ? 30f : 45f);

			// Floor Offset
			FloorOffset = Data.GetOrCreate("foff", -1.8f);
		}

		/// <summary>
		/// Resets only the directional light to the defaults used in Create. The ambient intensity
		/// and color are left unchanged.
		/// </summary>
		public void ResetLightOptions()
		{
			LightOrientation.Value = _defaultLightOrientation;
			LightColor.Value = StringExtensions.HexaToColor(DEFAULT_LIGHT_COLOR);
			LightIntensity.Value = DEFAULT_LIGHT_INTENSITY;
			LightShadow.Value = DEFAULT_LIGHT_SHADOW;
		}

		/// <summary>
		/// Try to get a valid media slot from specified slot index (slot can be null if return value is false)
		/// </summary>
		public bool TryGetMediaSlot(int slotIndex, out MediaSlot slot)
		{
			// Any exception raised while reading the list is logged and reported as false with a
			// null slot, so callers only need to check the return value.
			try
			{
				if (MediaSlots != null && MediaSlots.IsValidIndex(slotIndex))
				{
					slot = MediaSlots[slotIndex];
					return true;
				}
				slot = null;
				return false;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				slot = null;
				return false;
			}
		}
		/// <summary>
		/// Try to get a valid point of intrest slot from specified slot index (slot can be null if return value is false)
		/// </summary>
		public bool TryGetPOISlot(int slotIndex, out ScenerySlot slot)
		{
			// Same contract as TryGetMediaSlot, applied to the point-of-interest slots.
			try
			{
				if (POISlots != null && POISlots.IsValidIndex(slotIndex))
				{
					slot = POISlots[slotIndex];
					return true;
				}
				slot = null;
				return false;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				slot = null;
				return false;
			}
		}

		#endregion
	}
}
