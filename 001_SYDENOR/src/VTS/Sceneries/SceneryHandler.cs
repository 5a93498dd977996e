using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.SceneMedia;
using SYDENOR.Navigation3D;

namespace SYDENOR.VTS.Sceneries
{
	public class SceneryHandler
	{
		public Scenery Scenery { get; set; }
		public GameObject SceneryContainer { get; set; }
		public Camera Camera { get; set; }
		public CameraController CameraController { get; set; }
		public GameObject CharacterPositions { get; set; }
		public Dictionary<int, VTSAvatar> AvatarsUsed { get; set; }  
		public Dictionary<string, VTSAvatar> CharactersAvatarUsed { get; set; }  
		public Dictionary<int, SceneryMedia> SceneriesMediaUsed { get; set; }
		public Dictionary<int, SceneryMedia> WallMediasUsed { get; set; }
		public HashSet<CPose> PosturesUsed { get; set; } // NOTE : Why previous scenery posture let it in the new scenery ?
		public bool Instanciated { get; set; }

		public SceneryHandler()
		{
			AvatarsUsed = new Dictionary<int, VTSAvatar>();
			CharactersAvatarUsed = new Dictionary<string, VTSAvatar>();
			SceneriesMediaUsed = new Dictionary<int, SceneryMedia>();
			WallMediasUsed = new Dictionary<int, SceneryMedia>();
			PosturesUsed = new HashSet<CPose>();
		}

		public IEnumerator InstantiateScenery(SYDENOR.VTS.Catalog.Scenery raw, Project p)
		{
			Instanciated = false;
			GameObject sceneryContainer;
			CameraController cameraController;
			if (raw is Scenery2D)
			{
				Scenery2D raw2D = (Scenery2D)raw;

				// Instantiate scenery
				AssetContainer result = new AssetContainer(p.RootSceneryDirectory + "/" + raw2D.Config.Asset.Value + VTSEngine.PrefabTargetExtension);
				yield return PersistentSingleton<AssetManager>.Instance.LoadScenery(result);

				var assetScenery = result.content as GameObject;
				sceneryContainer = new GameObject("Scenery");

                if (raw2D.Config.Stereo.Value != VectorData.Zero)
                {
                    var camera2D = sceneryContainer.gameObject.AddComponent<Stereo3DCamera>();
					camera2D.Angle = raw2D.Config.Stereo.Value;
					SetCamera(camera2D);
					sceneryContainer.AddChild(assetScenery.transform);
					cameraController = sceneryContainer.AddComponent<Keyboard2DCameraController>();
				}
				else
				{
					var camera2D = sceneryContainer.gameObject.AddComponent<Stereo2DCamera>();
					SetCamera(camera2D);
					sceneryContainer.AddChild(assetScenery.transform);
					cameraController = sceneryContainer.AddComponent<Keyboard2DCameraController>();
				}
			}
			else if (raw is Scenery360)
			{
				Scenery360 raw360 = (Scenery360)raw;

				// Instantiate scenery
				AssetContainer result = new AssetContainer(p.RootSceneryDirectory + "/" + raw360.Config.Material.Value + Utils.MaterialExtension);

				yield return PersistentSingleton<AssetManager>.Instance.LoadScenery(result);

				var assetMaterial = result.content as Material;

				// Instantiate base gameobject
				sceneryContainer = new GameObject("Scenery360");

				var camera360 = sceneryContainer.AddComponent<Camera360>();
				camera360.Config = raw360.Config;

				var mesh = camera360.transform;
				mesh.rotation = raw360.Config.RotationOffset.Value;

				UIFillerImage fillerImage = mesh.gameObject.AddComponent<UIFillerImage>();
				mesh.gameObject.SetLayerRecursivly(Singleton<ScenarioMain>.Instance.Camera.gameObject.layer);
				fillerImage.RectTransform.sizeDelta = new Vector2(2000.25f, 2000f);

				fillerImage.color = Color.white;
				fillerImage.material = assetMaterial;
				fillerImage.raycastTarget = false;

				SetCamera(camera360);
				cameraController = sceneryContainer.AddComponent<Look360CameraController>();
			}
			else
			{
				throw new Exception("Unhandled scenery type !");
			}
			SceneryContainer = sceneryContainer;
			CameraController = cameraController;
			CameraController.Navigation3DTransform = SceneryContainer;

			PersistentSingleton<InputManager>.Instance.StartUsingEventSystemCoroutine(cameraController.GetNavigationCoroutine(cameraController), typeof(CameraController), false);

			Instanciated = true;
		}

		void SetCamera(UnityEngine.Camera camera)
		{
			// Delete previous cameras
			if (Camera != null)
				UnityEngine.Object.Destroy(Camera.gameObject);

			// Init camera
			Camera = (Camera)camera;

#if UNITY_WSA_10_0
			InputHandler input = new Input360(Camera);

			AssetManager.IsPlatformCompatible = true;
#endif
		}

		public void DisposeAllContents(bool immediate, bool disposeNow, List<SYDENOR.VTS.Medias.MediaElement> mediaToUnload, Action onComplete = null)
		{
			if (PosturesUsed != null)
				foreach (var posture in PosturesUsed)
					posture.Dispose();
			PosturesUsed.Clear();

			if (AvatarsUsed != null)
			{
				var heshset = new HashSet<UnityEngine.Object>();
				foreach (var elem in AvatarsUsed)
					heshset.Add(elem.Value);
				DestroyObjects(heshset, immediate, disposeNow);
				// NOTE: CharactersAvatarUsed Is needed here to destroy avatar to remove animator (can do memory crashed)
				DestroyObjects(CharactersAvatarUsed.Values.Select(x => x).ToList(), immediate, disposeNow);
			}
			AvatarsUsed.Clear();
			CharactersAvatarUsed.Clear();

			DestroyObjects(SceneriesMediaUsed.Values.Select(y => y).ToList(), immediate, disposeNow);
			DestroyObjects(WallMediasUsed.Values.Select(y => y).ToList(), immediate, disposeNow, true, () =>
			{
				var dict = new HashSet<SYDENOR.VTS.Medias.MediaElement>();
				foreach (var elem in SceneriesMediaUsed.Values)
					if (elem.Media != null)
						dict.Add(elem.Media);
				foreach (var elem in WallMediasUsed.Values)
					if (elem.Media != null)
						dict.Add(elem.Media);


				foreach (var mediaElementToUnload in mediaToUnload)
				{
					if (dict.Contains(mediaElementToUnload))
						continue;

					try
					{
						PersistentSingleton<SYDENOR.VTS.Medias.MediaManager>.Instance.UnLoad(mediaElementToUnload);
					}
					catch(Exception) { /* Mute errors */ }
				}
				SceneriesMediaUsed.Clear();
				WallMediasUsed.Clear();
			});

			// Then destroy scenery
			if (SceneryContainer != null)
			{
				if (immediate)
				{
					if (disposeNow)
						Resources.UnloadUnusedAssets();

					UnityEngine.Object.Destroy(SceneryContainer);
				}
				else
				{
					SceneryContainer.SetActive(false);
					_Destroy(SceneryContainer, disposeNow);
				}
			}

			Scenery = null;
			SceneryContainer = null;
			Camera = null;
			CameraController = null;
			CharacterPositions = null;

			if (onComplete != null)
				onComplete();
		}

		private void DestroyObjects(IEnumerable<UnityEngine.Object> objects, bool immediate, bool disposeNow, bool clearCache = false, Action onComplete = null)
		{
			foreach (UnityEngine.Object obj in objects)
			{
				DestroyObject(obj, immediate, disposeNow, clearCache);
			}

			if (onComplete != null)
				onComplete();
		}

		private void DestroyObject(UnityEngine.Object element, bool immediate, bool disposeNow, bool clearCache = false, Action onComplete = null)
		{
			if (element != null)
			{
				if (immediate)
				{
					if (disposeNow)
						Resources.UnloadUnusedAssets();
					if (clearCache)
						UnityEngine.Caching.ClearCache();
					if (onComplete != null)
						onComplete();

					UnityEngine.Object.Destroy(element);
				}
				else
				{
					if (element is Component)
						((Component)element).gameObject.SetActive(false);

					_Destroy(element, disposeNow || clearCache, onComplete);
				}
			}
		}

		private void _Destroy(UnityEngine.Object element, bool disposeNow, Action onComplete = null)
		{
			switch (VTSInfos.PlayerMulti ? EngineMode.IN_GAME : PersistentSingleton<VTSEngine>.Instance.EngineMode)
			{
				case EngineMode.IN_EDITOR: PersistentSingleton<JobScheduler>.Instance.AddInEditor(GarbageCollector(element, disposeNow, onComplete)); break;
				case EngineMode.IN_GAME: PersistentSingleton<JobScheduler>.Instance.AddInGame(GarbageCollector(element, disposeNow, onComplete)); break;
				default: throw new Exception("Undefined engine mode : " + PersistentSingleton<VTSEngine>.Instance.EngineMode);
			}
		}

		private IEnumerator GarbageCollector(UnityEngine.Object element, bool disposeNow, Action onComplete = null)
		{
			yield return null;

			if (VTSInfos.Editor)
				UnityEngine.Object.DestroyImmediate(element);
			else
				UnityEngine.Object.Destroy(element);

			yield return null;

			if (disposeNow)
				yield return Resources.UnloadUnusedAssets();

			if (onComplete != null)
				onComplete();
		}
	}
}
