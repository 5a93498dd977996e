/*
 * Loads and unloads projects and application data, and fetches bundles, sounds, textures and raw
 * bytes through Unity web requests. LoadProject clears the engine's current project and assigns
 * the new one before reading any of its data files. It then chains LoadDataContent calls, whose
 * success callbacks decide whether loading goes on. Data text comes from PerFileData when a key
 * matches the file path, and from disk through TryLoadText otherwise. Every media loader goes
 * through the private Load coroutine, which builds the URL with CheckedPath, runs the request,
 * turns the response into content with a getter delegate and reports through the success or
 * failure callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using System.Text;
using UnityEngine.Rendering;

namespace SYDENOR.VTS
{
	public class AssetContainer
	{
		public Uri uri;
		public string path = string.Empty;
		public object content;

		public AssetContainer() { }
		public AssetContainer(string path) { this.path = path; }
		/// <summary>
		/// Keeps the URI and stores its absolute form as the path, which the loaders pass to
		/// CheckedPath.
		/// </summary>
		public AssetContainer(Uri uri) { this.uri = uri; this.path = uri.AbsoluteUri; }
	}

	public class AssetBundleContainer : AssetContainer
	{
		/// <summary>
		/// Null while nothing is loaded, or when the content is not an AssetBundle.
		/// </summary>
		public AssetBundle Bundle { get { return content as AssetBundle; } }

		public AssetBundleContainer() { }
		public AssetBundleContainer(string path) : base(path) { }
		public AssetBundleContainer(Uri uri) : base(uri) { }
	}

	public class AssetManager : PersistentSingleton<AssetManager>
	{
		private Dictionary<string, AssetContainer> _loadedAssetBundle;

		/// <summary>
		/// Keys are file paths, matched against requested paths by their trailing segments in
		/// GetMatchPerFile. Values are cast to string and go through EnsureDataIsDecrypted, so they
		/// may hold encrypted text.
		/// </summary>
		public Dictionary<string, object> PerFileData { get; set; }

		public static string ProjectDir
		{
			get
			{
				// Null until a project is assigned. In that case ProjectPath hands null to
				// Path.Combine, which throws, so path helpers need a loaded project.
				if (VTSEngine.Instance.Project == null)
					return null;

				return VTSEngine.Instance.Project.Directory;
			}
		}

		public static TextureFormat GetTextureFormat()
		{
			return TextureFormat.RGBA32;
		}

		public string ProjectPath(string relativePath)
		{
			return System.IO.Path.Combine(ProjectDir, relativePath);
		}

		public string WwwProjectPath(string relativePath)
		{
			return CheckedPath(ProjectPath(relativePath));
		}

		public string CheckedPath(string path)
		{
			if ((AppInfos.WebGL && !AppInfos.UnityEditor) || path.StartsWith("file:"))
			{
				return path.ForceSlashes();
			}
			string prefix = "file://";
			if (AppInfos.Android && !path.Contains(Application.persistentDataPath))
				prefix = "";
			return (prefix + path).ForceSlashes();
		}

		public void LoadApplicationData()
		{
			VTSApplicationData applicationData = new VTSApplicationData();
			VTSEngine.Instance.ApplicationData = applicationData;

			// Script Data
			foreach(LanguageInfo language in VTSLanguages.AppLanguages)
			{
				// Languages meant only for the player interface load no translation in the editor
				// build. Every language that is loaded needs a Localization text resource named by
				// its country code.
				if (language.PlayerInterfaceOnly && VTSInfos.Editor)
					continue;
				TextAsset translation = Resources.Load<TextAsset>("Localization/" + language.CountryCode);
				applicationData.Localization.AddLanguage(language.DisplayName, language.CountryCode, translation.text);
			}

			// Parent links are added for all known languages, including the ones skipped above.
			foreach(LanguageInfo language in VTSLanguages.AllLanguages.Values)
			{
				applicationData.Localization.AddParentLanguage(language.CountryCode, language.ParentCountryCode);
			}

			Localization.LocalizationManager.Instance.AddLocalization("APP", applicationData.Localization);

			// The saved language choice is read from player preferences, with FR passed as the
			// second argument.
			VTSUtils.TrySetApplicationLanguage(PlayerPrefs.GetString("VTS_LOCALIZATION", null), "FR");

			VTSEngine.Instance.OnLocalizationInitialized();
		}	

		/// <summary>
		/// Load a project
		/// </summary>
		/// <param name="dir">The Directory where the project is located</param>
		/// <param name="success">On project loaded succeed.</param>
		/// <param name="failure">Action if the project loading failed</param>
		public IEnumerator LoadProject(string dir, Action<DataObject> success = null, Action failure = null)
		{
			// A failed unload invokes failure and stops the loading.
			bool unloadFailed = false;
			try
			{
				UnloadProject();
			}
			catch(Exception e)
			{
				Utils.LogError(e.Message);
				Utils.LogError(e.StackTrace);
				failure?.Invoke();
				unloadFailed = true;
			}
			if (unloadFailed)
				yield break;

			// Memory is logged in millions of bytes; for example, 250,000,000 bytes logs 250 Mo.
			Debug.Log("Unity engine size : " + ((int)(GC.GetTotalMemory(false) / 1000000f)).ToString() + " Mo");
			Project project = new Project(dir);
			// The project must be set on the engine before any ProjectPath call, because
			// ProjectDir reads its directory from there.
			VTSEngine.Instance.Project = project;
			bool optionsLoaded = false;
			yield return LoadDataContent(ProjectPath("ProjectOptions.data"), project, p => optionsLoaded = true, failure);
			// Only the success callback sets this flag. On failure, LoadDataContent has already
			// invoked failure, so the load simply stops here.
			if (!optionsLoaded)
				yield break;
		
			yield return null;

			//Collect unused memory
			GC.Collect();

			yield return null;
			Debug.Log("Unity engine and project size : " + ((int)(GC.GetTotalMemory(false) / 1000000f)).ToString() + " Mo");

			if (System.IO.File.Exists(ProjectPath("ProjectInfo.data")) || AppInfos.OpenXR)
			{
				// xr must load it even if there is no file to initialize data
				ProjectInfo info = new ProjectInfo();
				// Success is only invoked once, with the project, when the loading is over.
				yield return LoadDataContent(ProjectPath("ProjectInfo.data"), info, null, failure);
				VTSEngine.Instance.ProjectInfo = info;
			}

			// When the creation is over, during the loading, we didn't catch the bind events
			// To fix that, we manually check all sub-binds and trigger those which are missing
			project.CreateSubBinds();

			// For a project that has never been opened, the edition number of each scenario is
			// reset to zero. The same is done for each scene reached through a scene block above
			// that scenario.
			if(project.OpenCount.Value == 0)
			{
				foreach(Scenario scenario in project.GetAllScenarios())
				{
					scenario.NumberEdition.Value = 0;
					foreach(Graphs.Block block in scenario.GetBlocksAboveScenes())
					{
						if(block is Graphs.SceneBlock sceneBlock)
						{
							sceneBlock.Scene.NumberEdition.Value = 0;
						}
					}
				}
			}

			Localization.LocalizationManager.Instance.AddLocalization("Content", project.Localization);
			EngineAssets assets = EngineAssets.Instance;


			if (AppInfos.WebGL)
			{
				// WebGL registers every used font plus the project's default font, and the set
				// keeps each name only once.
				HashSet<string> allFonts = project.GetUsedFonts();
				allFonts.Add(project.Font.Value);
				foreach(string font in allFonts)
					EngineAssets.Instance.AddFont(font, true);

				if (project.RequireWebCJKFont.Value)
				{
					AssetBundleContainer container = new AssetBundleContainer(CheckedPath(VTSPaths.CJKFontPath));
					// Waiting on the coroutine lets the bundle be checked afterwards. A failed
					// download leaves Bundle null, and the CJK fallback is then skipped.
					yield return StartCoroutine(LoadBundleNewApi_coroutine(container));
					if(container.Bundle != null)
					{
						assets.ApplyCJKFallBack(container.Bundle.LoadAllAssets<Font>());

						// unload bundle but keep font alive
						container.Bundle.Unload(false);
					}
				}
			}

			success?.Invoke(project);
		}

		/// <summary>
		/// Finds the first PerFileData entry whose path agrees with filePath segment by segment
		/// from the end, until the shorter of the two runs out. Example: C:/proj/Scenes/a.data
		/// against Scenes/a.data gives an offset of 2; a.data and Scenes match, then the index
		/// drops below zero and the loop breaks with a match. Returns a default pair with a null
		/// key when nothing matches.
		/// </summary>
		KeyValuePair<string, object> GetMatchPerFile(string filePath)
		{
			KeyValuePair<string, object> pair = default;

			if(PerFileData != null)
				foreach(KeyValuePair<string, object> kv in PerFileData)
				{
					// Double and single backslashes become slashes and outer slashes are trimmed,
					// so both paths split into comparable segments.
					string[] filePathArray = filePath.Replace("\\\\", "/").Replace('\\', '/').Trim('/').Split('/');
					string[] pathArray = kv.Key.Replace("\\\\", "/").Replace('\\', '/').Trim('/').Split('/');

					int indexOffset = filePathArray.Length - pathArray.Length;
					bool match = true;
					for(int i = filePathArray.Length - 1; i >= 0; --i)
					{
						int index = i - indexOffset;
						if(index < 0)
							break;
						if(filePathArray[i] != pathArray[index])
						{
							match = false; break;
						}
					}
				
					if(match)
					{
						pair = kv; break;
					}
				}

			return pair;
		}

		public Coroutine LoadDataContent(string filePath, DataObject result, Action<DataObject> success = null, Action failure = null)
		{
			return StartCoroutine(LoadDataContent_coroutine(filePath, result, success, failure));
		}

		IEnumerator LoadDataContent_coroutine(string filePath, DataObject result, Action<DataObject> success = null, Action failure = null)
		{
			AssetManager.TextContainer json = new TextContainer();

			KeyValuePair<string, object> pair = GetMatchPerFile(filePath);
			// A default pair has a null key, which sends the read to disk instead.
			if (!string.IsNullOrEmpty(pair.Key))
			{
				string encryptedJson = (string)PerFileData[pair.Key];
				json.text = VTSUtils.EnsureDataIsDecrypted(encryptedJson);
			}
			else
				yield return StartCoroutine(TryLoadText(filePath, json));

			// On missing text, the result is still created with null data before failure runs, so
			// result is never left uncreated.
			if (json.text == null)
			{
				Utils.LogError(filePath + " | content is null");
				result.Create(null);
				failure?.Invoke();
			}
			else
			{
				result.Create(DataFactory.CreateFromJson(json.text));
				success?.Invoke(result);
			}
		}

		/// <summary>
		/// Set the text in 'text' and guess if the json content is encrypted
		/// 
		/// This coroutine is currently not a coroutine because we decrypt synchornously
		/// if we have internet connexion, we should do it asynchronously
		/// </summary>
		/// <param name="path">Path.</param>
		/// <param name="textContainer">Content parameter.</param>
		public IEnumerator TryLoadText(string path, TextContainer textContainer)
		{
			// The read runs synchronously, so the coroutine finishes in its first step.
			TryLoadText_WithoutCoroutine(path, textContainer);
			yield break;
		}

		public void TryLoadText_WithoutCoroutine(string path, TextContainer textContainer)
		{
			// Cleared first so that a failed read leaves null, which the callers treat as failure.
			textContainer.text = null;

			try
			{
				textContainer.text = VTSUtils.ReadDecryptedDataFile(path);				
			}
			catch(Exception e)
			{
				Utils.LogError(e.Message);
			}
		}

		/// <summary>
		/// Synchronous form of LoadDataContent without the PerFileData lookup. Returns whether any
		/// text was found.
		/// </summary>
		public bool LoadDataContent_WithoutCoroutine(string filePath, DataObject result)
		{
			AssetManager.TextContainer json = new TextContainer();
			TryLoadText_WithoutCoroutine(filePath, json);

			if (json.text == null)
			{
				Utils.LogError(filePath + " | content is null");
				result.Create(null);
				return false;
			}
			else
			{
				result.Create(DataFactory.CreateFromJson(json.text));
				return true;
			}
		}

		/// <summary>
		/// Same steps as the method above, but starts from content already in memory, which may be
		/// encrypted.
		/// </summary>
		public bool LoadDataContentFromText_WithoutCoroutine(string dataContent, DataObject result)
		{
			AssetManager.TextContainer json = new TextContainer();
			json.text = VTSUtils.EnsureDataIsDecrypted(dataContent);

			if (json.text == null)
			{
				Utils.LogError(dataContent + " | content is null");
				result.Create(null);
				return false;
			}
			else
			{
				result.Create(DataFactory.CreateFromJson(json.text));
				return true;
			}
		}

		/// <summary>
		/// Load a text file
		/// </summary>
		/// <param name="path"></param>
		/// <param name="textContainer"></param>
		/// <param name="encrypted"></param>
		public IEnumerator LoadText(string path, TextContainer textContainer, bool encrypted, Action success = null, Action failure = null, bool autoDetectEncryption = false)
		{
			try
			{
				string text = System.IO.File.ReadAllText(path);
				
				// The file text goes through EnsureDataIsDecrypted only when auto-detection is on;
				// otherwise it is stored exactly as read.
				if(autoDetectEncryption)
					text = VTSUtils.EnsureDataIsDecrypted(text);
				
				textContainer.text = text;
				success?.Invoke();
			}
			catch (Exception e)
			{
				Utils.LogError(e.Message);
				failure?.Invoke();
			}
			yield break;
		}

		private string GetUTF8Text(byte[] bytes, bool encrypted)
		{
			string text = null;
			// Null or empty input yields null.
			if (bytes == null || bytes.Length == 0)
			{
				Utils.LogError("Trying to read a null or empty text");
				return null;
			}

			// manage UTF-8 BOM
			if (bytes.Length >= 3 && bytes[0] == 239 && bytes[1] == 187 && bytes[2] == 191)
			{
				// Skipping the three BOM bytes keeps the marker out of the decoded string.
				text = System.Text.Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
			}
			else
			{
				text = System.Text.Encoding.UTF8.GetString(bytes);
			}

			if (!encrypted)
				return text;

			return Cryptography.Decrypt(text);
		}

		/// <summary>
		/// Destroys the data of the project, of each scenario group and of each scenario in them.
		/// Then drops the Content localization and clears the engine's project. Does nothing when
		/// no project is loaded.
		/// </summary>
		public void UnloadProject()
		{
			Project proj = VTSEngine.Instance.Project;

			if (proj != null)
			{
				proj.Data.Destroy();
			
				// Release data scenario
				foreach(ScenarioGroup group in proj.ScenarioGroups)
				{
					foreach(Scenario scenario in group.Scenarios)
					{
						scenario.Data.Destroy();
					}
					group.Data.Destroy();
				}

				Localization.LocalizationManager.Instance.RemoveLocalization("Content");

				VTSEngine.Instance.Project = null;
			}		
		}

		/// <summary>
		/// Load a webrequest
		/// </summary>
		/// <param name="container">Container.</param>
		/// <param name="getter">Get unity web request content.</param>
		/// <param name="unityWebRequest">Request.</param>
		/// <param name="success">Success.</param>
		/// <param name="failure">Failure.</param>
		/// <param name="loadBytesOnly">Load bytes only.</param>
		private IEnumerator Load(AssetContainer container, GetUnityWebRequestContent getter, UnityWebRequest unityWebRequest, Action success = null, Action failure = null, bool loadBytesOnly = false)
		{
			// The URL always comes from CheckedPath(container.path), replacing any URL the given
			// request already had.
			string path = container.path;
			if(unityWebRequest == null)
				unityWebRequest = new UnityWebRequest(CheckedPath(path));
			else
				unityWebRequest.url = CheckedPath(path);

			yield return unityWebRequest.SendWebRequest();

			// A request error, a null result and an exception thrown by getter all invoke failure.
			if (!string.IsNullOrEmpty(unityWebRequest.error))
			{
				Utils.LogWarning("WWWError: " + unityWebRequest.error + " : " +  container.path);
				failure?.Invoke();
			}
			else
			{
				try
				{
					// A getter that returns null counts as a failure, for example when the file is
					// not of the requested type.
					container.content = getter(unityWebRequest);
					if (container.content != null)
						success?.Invoke();
					else
					{
						Utils.LogWarning("WWWError: The element couldn't be loaded because it's maybe not an object of this type: " + container.path);
						failure?.Invoke();
					}
				}
				catch (Exception e)
				{
					Utils.LogError(e.Message);
					failure?.Invoke();
				}
			}

			// The request is disposed after every outcome, whether it succeeded or failed.
			unityWebRequest.Dispose();
		}

		/// <summary>
		/// Unlike Load, this uses assetContainer.path as it is, so callers pass a path that is
		/// already checked. On failure it only logs errors and leaves the content unchanged.
		/// </summary>
		public IEnumerator LoadBundleNewApi_coroutine(AssetContainer assetContainer)
		{
			// Create a request for the URL.
			using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(assetContainer.path))
			{
				// Request and wait for the desired page.
				yield return www.SendWebRequest();

				if (www.result == UnityWebRequest.Result.Success)
				{
					assetContainer.content = DownloadHandlerAssetBundle.GetContent(www);
				}
				else
				{
					Utils.Log(www.error);
					Utils.Log(www.downloadHandler.error);
				}
			}
		}

		public Coroutine LoadBundle(AssetContainer container, Action success = null, Action failure = null)
		{
			return StartCoroutine(Load(container,
				w => DownloadHandlerAssetBundle.GetContent(w),
				UnityWebRequestAssetBundle.GetAssetBundle(container.path),
				success, failure));
		}

		public Coroutine LoadSound(AssetContainer container, Action success = null, Action failure = null)
		{
			// Example: if the target extension were .mp3, sounds/a.wav would become sounds/a.mp3.
			string path = System.IO.Path.ChangeExtension(container.path, VTSEngine.SoundTargetExtension);

			// we don't ensure the extension is valid since AudioClip must exist as .mp3 or .ogg, always use a convertion
			// (it could be .m4a on mac in the future).If audio file is .ogg, leave .ogg as this.
			if (AppInfos.Win || AppInfos.OSX)
			{
				// verify if converted .mp3 version exists, otherwise use original
				if (System.IO.File.Exists(path))
					container.path = path;
			}
			else
				container.path = path;

			// The getter also calls LoadAudioData, so loading of the clip's audio data is
			// requested before success runs.
			return StartCoroutine(Load(container,
				w => { AudioClip audio = DownloadHandlerAudioClip.GetContent(w); audio.LoadAudioData(); return audio; },
				UnityWebRequestMultimedia.GetAudioClip(container.path, AudioType.UNKNOWN),
				success, failure));
		}

		public Coroutine LoadTexture2D(AssetContainer container, Action success = null, Action failure = null)
		{
			DownloadHandlerTexture textureDownloadHandlerTexture = new DownloadHandlerTexture(true);
			UnityWebRequest unityWebRequest;

			// Load replaces the request URL with CheckedPath(container.path), so the URI choice
			// here only affects how the request is constructed.
			if (container.uri != null)
				unityWebRequest = new UnityWebRequest(container.uri, "GET", textureDownloadHandlerTexture, null);
			else
				unityWebRequest = new UnityWebRequest(container.path, "GET", textureDownloadHandlerTexture, null);

			// We cannot read back textures in WebGL, so we must not pass readable = false
			return StartCoroutine(Load(container,
				w =>
				{
					// Pay attention to readable = true, for WebGL.
					Texture2D texture = textureDownloadHandlerTexture.texture;
					// Takes the texture, disposes the handler, clamps the wrap mode and, outside
					// the editor build, tries to compress the texture.
					textureDownloadHandlerTexture.Dispose();
					texture.wrapMode = TextureWrapMode.Clamp;
					if (!VTSInfos.Editor)
						texture.TryCompress();
					return texture;
				},
				unityWebRequest,
				success, failure));
		}

		public Coroutine LoadGIFTexture(AssetContainer container, Action success = null, Action failure = null)
		{
			DownloadHandlerBuffer downloadHandlerBuffer = new DownloadHandlerBuffer();

			// The getter returns the raw downloaded bytes, so the container content is a byte
			// array.
			return StartCoroutine(Load(container,
				w => w.downloadHandler.data,
				new UnityWebRequest(container.path, "GET", downloadHandlerBuffer, null),
				success,
				failure,
				true));
		}

		/// <summary>
		/// Reference holder that lets coroutines, which cannot take out parameters, hand text back
		/// to their caller.
		/// </summary>
		public class TextContainer
		{
			public string text;
		}

		/// <summary>
		/// Turns a finished request into container content; returning null makes Load report
		/// failure.
		/// </summary>
		public delegate object GetUnityWebRequestContent(UnityWebRequest unityWebRequest);
	}	
}
