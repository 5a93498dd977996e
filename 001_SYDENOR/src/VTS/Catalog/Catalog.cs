/*
 * Catalog data models stored in keyed data objects. Filter categories hold ordered values. Pose
 * bundles map loaded animation clips onto their entries by reference and pick weighted random
 * clips per action. Avatar and scenery entries expose their stored metadata and bundle folder
 * names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Object = UnityEngine.Object;

namespace SYDENOR.VTS.Catalog
{
	public class CFilterCategory
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public List<CFilterValue> Values { get; private set; } = new List<CFilterValue>();

		public CFilterCategory(int id, string name)
		{
			ID = id;
			Name = name;
		}

		public CFilterValue AddValue(int id, string name)
		{
			var newValue = new CFilterValue(id, name);
			// Records the position at insertion: the first value gets 0.
			newValue.IndexInWebList = Values.Count;
			Values.Add(newValue);
			return newValue;
		}

		public List<string> GetValues()
		{
			return Values.ConvertAll(v => v.Name);
		}

	}

	public class CFilterValue
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public int IndexInWebList { get; set; }

		public CFilterValue(int id, string name)
		{
			ID = id;
			Name = name;
		}
	}

	public class AnimationData : DataObject
	{
		public enum EAction
		{
			Idle = 0,
			Talk,
			Listen
		}

		public StringData Reference { get; private set; }
		public TextModel Name { get; private set; }
		public IntData Weight { get; private set; }
		IntData _actionData;
		public AnimationClip Clip { get; set; }

		/// <summary>
		/// The action is stored as an int; Idle is 0.
		/// </summary>
		public EAction Action { get { return (EAction)_actionData.Value; } set { _actionData.Value = (int)value; } }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);
			Reference = Data.GetOrCreate("Reference", "");
			Name = TextModel.GetOrCreateTextModel(Data, "Name", true);
			// New entries start with weight 1 and action Idle.
			Weight = Data.GetOrCreate("p", 1);
			_actionData = Data.GetOrCreate("Action", 0);
		}
	}

	public class CPose : CAssetBundle
	{
		public ObservableDictionary<AnimationData> Animations { get; private set; } = new ObservableDictionary<AnimationData>();
		public IntEnumData<EGender> Gender { get; private set; }
		public IntEnumData<Avatars.EBaseModel> AvailableBaseModel { get; private set; }
		public IntEnumData<EPosture> Posture { get; private set; }
		public BoolData IsMoodRelative { get; private set; }
		public StringEnumData<Avatars.EMood> Mood { get; private set; }
		public IntData MinMoodLevel { get; private set; }
		public IntData MaxMoodLevel { get; private set; }
		public BoolData IsSpecific { get; private set; }

		protected override void OnCreate()
		{
			BindUtils.Bind(Data.GetOrCreateDictionary("Animations"), Animations);
			Gender = ConvertedDataExtensions.GetOrCreateIntEnum(Data, "Gender", EGender.Generic);
			AvailableBaseModel = ConvertedDataExtensions.GetOrCreateIntEnum(Data, "BaseModel", Avatars.EBaseModel.V2018);
			Posture = ConvertedDataExtensions.GetOrCreateIntEnum(Data, "Posture", EPosture.Stand);
			IsMoodRelative = Data.GetOrCreate("IsMoodRelative", false);
			Mood	= ConvertedDataExtensions.GetOrCreateStringEnum(Data, "Mood", Avatars.EMood.Neutral);
			MinMoodLevel = Data.GetOrCreate("MinMoodLevel", 1);
			MaxMoodLevel = Data.GetOrCreate("MaxMoodLevel", 3);
			IsSpecific = Data.GetOrCreate("IsSpecfic", false);
		}

		public override void OnLoaded()
		{
			// Load all animations and match with imported data
			AnimationClip[] clips = ((AssetBundle)bundle).LoadAllAssets<AnimationClip>();
			for (int i = 0; i < clips.Length; ++i)
			{
				AnimationClip clip = clips[i];
				string animIndex = GetAnimIndex(clip.name);
				if (string.IsNullOrEmpty(animIndex))
				{
					Utils.LogWarning("UnknownAnimationError : Unable to match an animationClip to a referred data");
					continue;
				}
				Animations[animIndex].Clip = clip;
			}
		}

		/// <summary>
		/// Linear scan where the first match wins; "" means no entry.
		/// </summary>
		string GetAnimIndex(string reference)
		{
			foreach (var anim in Animations)
			{
				if ((anim.Value).Reference.Value == reference)
				{
					return anim.Key;
				}
			}
			return "";
		}

		public AnimationClip GetRandomAnimation(AnimationData.EAction action, out string key)
		{
			return (GetRandomAnimation(action, new string[0], out key));
		}

		/// <summary>
		/// Each key goes in once per unit of weight, so weights 3 and 1 give four entries, three of
		/// them the first key. When every key is prohibited, it picks from the full list instead of
		/// returning nothing.
		/// </summary>
		public AnimationClip GetRandomAnimation(AnimationData.EAction action, string[] prohibitedIndexs, out string key)
		{
			List<string> clipIndexFull = new List<string>();
			List<string> clipIndexFiltered = new List<string>();

			foreach (KeyValuePair<string, AnimationData> pair in Animations)
			{
				if (pair.Value.Action == action)
				{
					AddMultiple(clipIndexFull, pair.Key, pair.Value.Weight.Value);
					if (!prohibitedIndexs.Contains(pair.Key))
					{
						AddMultiple(clipIndexFiltered, pair.Key, pair.Value.Weight.Value);
					}
				}
			}

			key = (clipIndexFiltered.Count == 0 ? clipIndexFull : clipIndexFiltered).RandomItem();
			return (LoadFromIndex(key));
		}

		public void AddMultiple<T>(List<T> targetList, T item, int number)
		{
			// A zero or negative count adds nothing, so a weight of 0 leaves the entry out of
			// selection.
			for (int i = 0; i < number; ++i)
			{
				targetList.Add(item);
			}
		}

		/// <summary>
		/// Returns null for an unknown index or an entry whose clip was never matched.
		/// </summary>
		public AnimationClip LoadFromIndex(string index)
		{
			AnimationData data;
			Animations.TryGetValue(index, out data);
			return (data?.Clip);
		}

		public override string GetSubFolder()
		{
			return ("Animations");
		}

		public override bool PlateformDependant()
		{
			return true;
		}

		public override string GetMultiFile()
		{
			return ("AllAnimations.data");
		}
	}

	public class CAvatar : CAssetBundle
	{
		public const string REQUEST_KEY = "characters";

		public EGender Gender
		{
			get { return (_genderData.Value); }
			set { _genderData.Value = value; }
		}
		public bool IsMale
		{
			get { return (Gender == EGender.Man); }
		}

		public bool IsFemale
		{
			get { return (Gender == EGender.Woman); }
		}

		public Avatars.EBaseModel BaseModel
		{
			get { return (_baseModelData.Value); }
			set { _baseModelData.Value = value; }
		}

		public bool IsCartoon
		{
			get { return (_isCartoonData.Value); }
			set { _isCartoonData.Value = value; }
		}

		StringEnumData<EGender> _genderData;
		IntEnumData<Avatars.EBaseModel> _baseModelData;
		BoolData _isCartoonData;

		protected override void OnCreate()
		{
			// Gender is stored as a string enum defaulting to Man; base model as an int enum
			// defaulting to V2018.
			_genderData = Data.GetOrCreateStringEnum("Gender", EGender.Man);

			_baseModelData = Data.GetOrCreateIntEnum("BaseModel", Avatars.EBaseModel.V2018);

			_isCartoonData = Data.GetOrCreate("IsCartoon", false);
		}

		public override string GetSubFolder()
		{
			return ("Avatars");
		}

		public override string GetPreviewSuffix()
		{
			return ("_preview.png");
		}

		public override bool PlateformDependant()
		{
			return (true);
		}

		/// <summary>
		/// Man and Woman are localized by enum name; anything else returns an unlocalized
		/// "Unknown".
		/// </summary>
		public static string GetGenderName(EGender gender)
		{
			switch (gender)
			{
				case EGender.Man: return (Loc.Get(EGender.Man.ToString()));
				case EGender.Woman: return (Loc.Get(EGender.Woman.ToString()));
				default: return ("Unknown");
			}
		}
	}

	public class CScenery : CAssetBundle, ISceneryConfig
	{
		public const string REQUEST_KEY = "sceneries";
		public const string DEFAULT_ID = "_DEFAULT_";
		public const string DEFAULT_ID_OLD = "_DEFAULTSCENERY_";
		public const string CUSTOM_ID = "_CUSTOM_";

		public static string GetTypeName(ESceneryType type)
		{
			switch (type)
			{
				case ESceneryType.Scenery2D: return ("2D");
				case ESceneryType.Scenery360: return ("360");
				case ESceneryType.Scenery360VR: return ("360 VR");
				default: return ("Unknown");

			}
		}

		/// <summary>
		/// The catalog ID is this entry's own ID, and UseCatalog is always true.
		/// </summary>
		public string CatalogID => ID.Value;

		public SceneryConfig Config { get; private set; }

		public bool UseCatalog => true;

		protected override void OnCreate()
		{
			// The config reads and writes the same data as this entry.
			Config = DataObject.Create<SceneryConfig>(Data);
		}

		public override string GetSubFolder()
		{
			return ("Sceneries");
		}

		public override bool PlateformDependant()
		{
			return (true);
		}

		public CScenery GetCScenery()
		{
			return (this);
		}


		public bool HasCustomMediaSlots()
		{
			return false;
		}
	}
}
