/*
 * Loads a scenery, either from a catalog asset bundle or from a project's background and
 * foreground media, then builds its camera and container object, and tears everything down between
 * scenes. LoadScenery is a coroutine that ends in InstantiateScenery only when its own lock object
 * is still in _loadLocks. Because DisposeAllContents clears those locks, a load that is still
 * waiting on a yield during disposal finishes without instantiating. DisposeAllContents also
 * destroys or parks the avatars, scenery media, wall media and postures held in the public
 * collections, and it unloads catalog bundles the current scenery no longer needs. It then
 * destroys the container, plus the camera when it was created here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYDENOR.Navigation3D;
using UnityEngine;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.SceneMedia;
using Object = UnityEngine.Object;

namespace SYDENOR.VTS.Sceneries
{
    public partial class SceneryHandler
    {
        #region Fields

        /// <summary>
        /// Bundle of the catalog scenery being shown. It is unloaded at the next LoadScenery and in
        /// DisposeAllContents.
        /// </summary>
        private AssetBundle _currentLoadedSceneryBundle;
	    /// <summary>
	    /// Holds one object per LoadScenery call still running. A call may instantiate only while
	    /// its object is present.
	    /// </summary>
	    private readonly HashSet<object> _loadLocks = new HashSet<object>();

        /// <summary>
        /// Display request counter behind CameraDisplay.
        /// </summary>
        private int _cameraDisplay;
        /// <summary>
        /// True when InstantiateScenery made its own camera. DisposeCamera then destroys that
        /// camera, and only that one.
        /// </summary>
        private bool _cameraAutoCreated;

        private object _currentLock;

        private VREyeInfo _vrLeftEyeInfo;
        private VREyeInfo _vrRightEyeInfo;
        #endregion

        #region PublicProperties
        public Dictionary<int, VTSAvatar> AvatarsUsed { get; set; }
        /// <summary>
        /// Keyed by character ID. DisposeAllContents removes the entry for each avatar it destroys
        /// and keeps the entries of avatars it only disables.
        /// </summary>
        public Dictionary<string, VTSAvatar> CharactersAvatarUsed { get; set; }
        public Dictionary<int, SceneryMedia> SceneriesMediaUsed { get; set; }
        // Merged from SceneryHandler.cs (left out of the build): the scene switch places avatars under
        // CharacterPositions, keeps wall media by slot and preloads the postures of the scene.
        public GameObject CharacterPositions { get; set; }
        public Dictionary<int, SceneryMedia> WallMediasUsed { get; set; }
        public HashSet<CPose> PosturesUsed { get; set; }
        #endregion

        #region Properties
        public ISceneryConfig Scenery { get; private set; }
        public string Error { get; set; } = string.Empty;
        public Camera Camera { get; private set; }

        public bool CameraDisplay
        {
            get { return _cameraDisplay > 0; }
            set
            {
	            // Each true adds one and each false subtracts one, with a floor of zero. For
	            // example, true, true, false leaves 1, so the camera stays visible, and false at
	            // zero stays at zero.
	            _cameraDisplay = Mathf.Max(_cameraDisplay + ((value) ? 1 : -1), 0);

                if (Camera != null)
                {
                    Camera.gameObject.SetActive(CameraDisplay);
                }
            }
        }

        public CameraController CameraController { get; private set; }

		public GameObject SceneryContainer { get; private set; }
        #endregion

		/// <summary>
		/// DisposeAllContents stops these tweeners. It iterates over a copy, so the list may change
		/// while they stop.
		/// </summary>
		public List<Tweener> _activeTweener = new List<Tweener>();

		public SceneryHandler()
        {
            AvatarsUsed = new Dictionary<int, VTSAvatar>();
            CharactersAvatarUsed = new Dictionary<string, VTSAvatar>();
            SceneriesMediaUsed = new Dictionary<int, SceneryMedia>();
            WallMediasUsed = new Dictionary<int, SceneryMedia>();
            PosturesUsed = new HashSet<CPose>();

			// Each eye has a child name tag to find in the scenery and a layer name for its parts.
			_vrLeftEyeInfo = new VREyeInfo("#LeftEye", "VRLeftEye");
			_vrRightEyeInfo = new VREyeInfo("#RightEye", "VRRightEye");
        }

        public IEnumerator LoadScenery(ISceneryConfig scenery, Camera camera, bool activeOnInstantiate)
        {
	        // A fresh lock object per call marks this load; DisposeAllContents removes all of
	        // them. The latest one is held in _currentLock.
	        var lockObject = new object();
	        _currentLock = lockObject;
	        _loadLocks.Add(lockObject);

	        Error = string.Empty;
            Scenery = scenery;

            // Waits one frame before unloading the previous bundle.
            yield return null;

            if (_currentLoadedSceneryBundle != null)
            {
                // Unload(true) also destroys any objects loaded from the previous bundle.
                _currentLoadedSceneryBundle.Unload(true);
            }

			if (scenery.UseCatalog)
            {
                var scene = scenery.GetCScenery();
                
				yield return CatalogManager.Instance.LoadBundle(scene);

                if (scene == null || scene.bundle == null)
                {
                    // The error message includes the data path and catalog ID when the catalog
                    // item exists, and "null" otherwise.
                    Error = "No decor bundle found in : " + (scene != null ? $"{scene.GetDataPath(true)} ({scene.CatalogID})" : "null");
                }
				else if (_loadLocks.Contains(lockObject))
                {
                    // The bundle is kept only while this load's lock survives. A load cancelled by
                    // DisposeAllContents leaves the field unchanged.
                    _currentLoadedSceneryBundle = scene.bundle as AssetBundle;

                    // Instantiation also needs an engine scene and a caller that asked for it.
                    // Otherwise InstantiateScenery can be called later with the kept bundle.
                    if ((VTSEngine.Instance.Scene != null && activeOnInstantiate))
                    {
                        InstantiateScenery(camera, scenery.Config.IsVR);
                    }
                }
			}
			else if (scenery is ProjectScenery)
			{
				var mediaManager = MediaManager.Instance;
				
				// The four media load one after another, each only when the path resolves and the
				// media is not loaded yet.
				var background = mediaManager.GetMediaByPath(((ProjectScenery)scenery).BackgroundMedia);
				if (background != null && !background.IsLoaded)
				{
					yield return mediaManager.LoadMedia(background);
				}
				
				var foreground = mediaManager.GetMediaByPath(((ProjectScenery)scenery).ForegroundMedia);
				if (foreground != null && !foreground.IsLoaded)
				{
					yield return mediaManager.LoadMedia(foreground);
				}
				
				var backgroundVr = mediaManager.GetMediaByPath(((ProjectScenery)scenery).BackgroundMediaRightEyeVR);
				if (backgroundVr != null && !backgroundVr.IsLoaded)
				{
					yield return mediaManager.LoadMedia(backgroundVr);
				}
				
				var foregroundVr = mediaManager.GetMediaByPath(((ProjectScenery)scenery).ForegroundMediaRightEyeVR);
				if (foregroundVr != null && !foregroundVr.IsLoaded)
				{
					yield return mediaManager.LoadMedia(foregroundVr);
				}


				// The lock is checked after all the loading yields, so a disposal during any of
				// them stops instantiation.
				if (VTSEngine.Instance.Scene != null && activeOnInstantiate && _loadLocks.Contains(lockObject))
                {
                    InstantiateScenery(camera, scenery.Config.IsVR);
                }
			}

	        // The lock is removed whether or not instantiation ran. If DisposeAllContents already
	        // cleared the set, this does nothing.
	        _loadLocks.Remove(lockObject);
        }

		public void InstantiateScenery(Camera camera, bool vr = false, bool actualVR = false)
        {
			var sceneryConfig = Scenery.Config;

            SceneryConfigManager.Instance.SetSceneryConfig(sceneryConfig);

            Camera = camera;
            // A null camera makes the handler create one and remember that it owns it.
            _cameraAutoCreated = Camera == null;

            if (_cameraAutoCreated)
            {
                Camera = new GameObject("SceneView_Camera").AddComponent<Camera>();
            }

            if (!actualVR)
            {
                Camera.fieldOfView = sceneryConfig.FieldOfView.Value;
            }
             

            Camera.nearClipPlane = 0.1f;
            Camera.aspect = 1.777778f;
            // Objects on the "AvatarAlea" layer are never drawn by this camera.
            Camera.cullingMask &= ~(1 << LayerMask.NameToLayer("AvatarAlea"));

            if (vr && !actualVR)
            {
                // For a VR scenery shown on a normal camera, the right-eye layer is hidden, so
                // only the left-eye parts render.
                Camera.cullingMask &= ~(1 << _vrRightEyeInfo.Layer);
            }

            Camera.allowHDR = false;
            Camera.allowMSAA = false;

            Camera.tag = "MainCamera";
            Camera.transform.position = Vector3.zero;
			// The clear color is black under OpenXR and white otherwise.
			Camera.backgroundColor = AppInfos.OpenXR ? Color.black : Color.white;
            Camera.clearFlags = CameraClearFlags.SolidColor;

            // When actualVR is set, field of view, orientation and the camera controller are left
            // alone, and the VR rig is driven instead.
            if (!actualVR)
            {
                Camera.transform.rotation = Quaternion.Euler(sceneryConfig.CameraOrientation.Value);
                CameraController = Camera.gameObject.GetOrAddComponent<CameraController>();

                // Types other than these four leave the controller's mode unchanged.
                switch (sceneryConfig.Type.Value)
                {
                    case ESceneryType.Scenery2D:
                        CameraController.Mode = CameraController.EDisplacementMode.None;
                        break;

                    case ESceneryType.Scenery360:
                    case ESceneryType.Scenery360VR:
                        CameraController.Mode = CameraController.EDisplacementMode.LookAround;
                        break;

                    case ESceneryType.Scenery3D:
                        CameraController.Mode = CameraController.EDisplacementMode.Free;
                        break;
                }
            }
			else
			{
				CameraController = null;
				
				if (AppInfos.OpenXR)
				{
					// Only the yaw of the configured orientation is applied to the VR rig, so
					// pitch and roll stay with the headset.
					var angles = sceneryConfig.CameraOrientation.Value;

					angles.x = 0;
					angles.z = 0;
					
					VRCamera.Instance.CameraOffset.rotation = Quaternion.Euler(angles);
					// Position tracking is enabled only for 3D sceneries.
					OVRCamera.OVRInstance.TrackPosition(sceneryConfig.Type.Value == ESceneryType.Scenery3D);
				}
			}

            if (Scenery.UseCatalog)
            {
                var bundle = _currentLoadedSceneryBundle;
                var assets = bundle.LoadAllAssets<GameObject>();
                // The container prefab is the first GameObject in the bundle whose name contains
                // "_tmp".
                var asset = assets.First(s => s.name.Contains("_tmp"));

                if (asset == null)
                {
                    Utils.LogError(bundle.name + " - Failed to load gameObject from bundle...");
                }

                SceneryContainer = Object.Instantiate(asset);
			}
			else if (Scenery is ProjectScenery)
			{
				var ps = (ProjectScenery)Scenery;
				var name = "ProjectScenery_" + Scenery.Config.Type.Value;

				// The prefab is chosen by scenery type, for example "ProjectScenery_Scenery2D".
				SceneryContainer = Prefabs.Instantiate(name);
				SceneryContainer.GetComponent<ProjectSceneryContainer>().Init(ps);
			}

			foreach (var sceneryMeshRenderer in SceneryContainer.GetComponentsInChildren<MeshRenderer>())
            {
				// A renderer counts as interactive when ContainsOne finds a material whose shader
				// name does not start with "Unlit/". All other renderers stop casting and
				// receiving shadows.
				var isInteractive = sceneryMeshRenderer.sharedMaterials.ContainsOne(M => !M.shader.name.StartsWith("Unlit/"));

                if (!isInteractive)
                {
					sceneryMeshRenderer.receiveShadows = false;
					sceneryMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }

			if (vr)
			{
				// Finds the eye's tagged child, moves it and its children onto the eye layer, and
				// under actualVR attaches ApplyEyeOffset. The eye passed in is null when no
				// VRCamera exists.
				Action<VREyeInfo, VRCamera.EyeInfo> AddRenderTextureForEye = delegate(VREyeInfo info, VRCamera.EyeInfo eye) {
					var t = SceneryContainer.transform.FindChildInHierarchy(info.tag);
					
					if (t != null)
					{
						t.gameObject.SetLayerRecursively(info.Layer);

						if (actualVR)
						{
							t.gameObject.GetOrAddComponent<ApplyEyeOffset>().Eye = eye;
						}
					}
					else
					{
						Debug.LogWarning("Cannot find " + info.tag + " in scenery " + SceneryContainer.name);
					}
				};

				var cam = Singleton<VRCamera>.Instance;

				AddRenderTextureForEye(_vrLeftEyeInfo, Singleton<VRCamera>.Exists ? cam.LeftEye : null);
				AddRenderTextureForEye(_vrRightEyeInfo, Singleton<VRCamera>.Exists ? cam.RightEye : null);
			}

            // Places the container right after the camera among their siblings.
            SceneryContainer.transform.SetSiblingIndex(Camera.transform.GetSiblingIndex() + 1);
            SceneryContainer.transform.position = Vector3.zero;
            SceneryContainer.transform.rotation = Quaternion.identity;

			SceneryContainer.ResetAllShaders();
        }
        
        public void DisposeAllContents(bool keepCurrentSceneryCatalog, bool isSameSceneryAsPrevious, IEnumerable<MediaElement> mediasElementsToDelete = null, IEnumerable<VTSAvatar> avatarsToKeep = null)
        {
	        // Clearing every lock makes each LoadScenery still running skip instantiation.
	        _loadLocks.Clear();
	        _currentLock = null;

			foreach (var t in _activeTweener.Clone())
			{
				t.Stop(true);
			}

			if (mediasElementsToDelete != null)
            {
				foreach (var mediaElement in mediasElementsToDelete)
                {
                    mediaElement.Unload();
                }
            }

			foreach (var a in AvatarsUsed.Values)
			{
				if (a != null)
				{
					// Avatars to keep are detached and disabled, and they stay in
					// CharactersAvatarUsed. All others lose their entry there and are destroyed.
					if (avatarsToKeep != null && avatarsToKeep.Contains(a))
					{
						a.transform.SetParent(null);
						a.Disable();
					}
					else
					{
						CharactersAvatarUsed.Remove(a.Character.ID.Value);
						
						Object.Destroy(a.gameObject);	
					}
				}
			}

			// Loaded scenery media are detached and hidden, not destroyed, and SceneriesMediaUsed
			// is not cleared.
			foreach (var m in SceneriesMediaUsed.Values)
			{
				if (m != null && m.LoadedElement != null && m.LoadedElement.IsLoaded)
				{
					m.RefreshInteraction();
					
					m.transform.SetParent(null);
					m.gameObject.SetActive(false);
				}
			}
			
			foreach (var item in CatalogManager.Instance.Assets.Values)
            {
                if (item is CAssetBundle)
                {
					var i = (CAssetBundle) item;
					
                    var isUnload = false;
					
					// Without the keep flag, or when no ScenarioMain exists, every loaded catalog
					// bundle is unloaded.
					if (!keepCurrentSceneryCatalog || !Singleton<ScenarioMain>.Exists)
					{
						isUnload = true;
					}
					else
					{
						// Keep CPose asset bundles and bundles that are not loaded
						if (item is CPose || (item as CAssetBundle != null && ((CAssetBundle) item).bundle == null))
						{
							isUnload = false;
						}
						else
						{
							var sc = Singleton<ScenarioMain>.Instance.CurrentSceneryHandler;

							// Unload every CScenery except the current scenery's catalog item
							if (item is CScenery && item != sc.Scenery?.GetCScenery())
							{
								isUnload = true;
							}
							else
							{
								// Unload avatar catalog items that are no longer used
								if (item is CAvatar && !sc.AvatarsUsed.Values.ToList().ContainsOne(a => a.AvatarRef == item))
								{
									isUnload = true;
								}
							}
						}
					}

					if (isUnload)
                    {
                        // The cast yields null for a bundle that is not an AssetBundle, and
                        // Unity's object-to-bool test then skips it.
                        if (i.bundle as AssetBundle)
                        {
                            ((AssetBundle)i.bundle).Unload(true);
                            i.bundle = null;
                        }
                    }
                }
            }

            AvatarsUsed.Clear();

            foreach (var posture in PosturesUsed)
                posture.Dispose();
            PosturesUsed.Clear();

            foreach (var m in WallMediasUsed.Values)
            {
                if (m != null)
                    Object.Destroy(m.gameObject);
            }
            WallMediasUsed.Clear();
            CharacterPositions = null;

            if (_currentLoadedSceneryBundle)
            {
                // When the next scenery is the same one, Unload(false) keeps the objects already
                // loaded from the bundle.
                _currentLoadedSceneryBundle.Unload(!isSameSceneryAsPrevious);
            }


            // Destroys the camera only if this handler created it, and always destroys the scenery
            // container.
            DisposeCamera();

            // Releases assets that nothing references any more after the destroys above.
            Resources.UnloadUnusedAssets();
            GC.Collect(); // No other choices if we destroying our gameObjects manually (avatars mainly)
        }
        
        #region Private
        private void DisposeCamera()
        {
            if (Camera != null)
            {
                if (_cameraAutoCreated)
                {
                    Object.DestroyImmediate(Camera.gameObject);
                }

                Camera = null;
            }

            if (SceneryContainer != null)
            {
                Object.DestroyImmediate(SceneryContainer);
                SceneryContainer = null;
            }
        }
        #endregion

        class VREyeInfo
        {
	        public string tag;
	        
	        public string layerName;
			/// <summary>
			/// The layer is looked up on every read. Unity returns -1 for an unknown layer name.
			/// </summary>
			public int Layer { get { return LayerMask.NameToLayer(layerName); } }

			public VREyeInfo(string tag, string layerName)
			{
				this.tag = tag;
				this.layerName = layerName;
			}
		}
    }
}
