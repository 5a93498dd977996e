/*
 * Brings a loaded project's data up to the current format by running a fixed sequence of named
 * steps in Upgrade, each through TryStep, which records the step name in
 * Project.RetrocompatibilitySteps so it runs at most once, and skips every later step after the
 * first exception by setting Error. The constructor takes the project's DictionaryData entries and
 * blocks once, and the steps change those in place: they rename keys and rewrite scene, zone,
 * flag, form and text data. Some steps also move or convert files on disk. The MP3 to WAV and
 * video to MP4 steps hand their conversion to background threads and return at once. A shared lock
 * and counter keep IsThreadWorking true until every such thread has finished.
 * SoundsAndVoicesUpgrader moves loose sound files into a language folder and rewrites used-voice
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Zip;
using SYDENOR.MediaConversion;
using SYDENOR.ProcessManagement;

using Debug = UnityEngine.Debug;
using System.Security.Cryptography;

namespace SYDENOR.VTS.Retrocompatibility
{
	/// <summary>
	/// Takes a project's dictionary and upgrade it to the current version
	/// </summary>
	public class ProjectUpgrader
	{
		protected string Dir { get; private set; }
		protected Project Project { get; private set; }
		/// <summary>
		/// Collected once by the constructor and never reassigned, so ReplaceKeys and
		/// CleanKeysAndGraphes only touch dictionaries that existed when the upgrader was built.
		/// </summary>
		protected List<DictionaryData> Dictionaries { get; private set; }
		/// <summary>
		/// Constructor-time list of the project's blocks, read through GetBlocks and directly by
		/// the Characters and FlagNames steps.
		/// </summary>
		protected List<Block> Blocks { get; private set; }
		
		/// <summary>
		/// Error detected during the upgrade process
		/// </summary>
		public string Error { get; private set; }

		/// <summary>
		/// Whether a step has been made during the upgrade process
		/// </summary>
		public bool Upgraded { get; private set; }

		/// <summary>
		/// Check with IsThreadWorking while process is running
		/// </summary>
		public bool IsThreadWorking { get; private set; }
		/// <summary>
		/// Static, so it is shared by every instance; worker threads and Upgrade take it around
		/// each change to _runningThreads and IsThreadWorking.
		/// </summary>
		public static object _lockObject = new System.Object();
		/// <summary>
		/// Count of conversion threads from this instance still running; raised before each Start
		/// and lowered as the last work of each thread, so IsThreadWorking goes false only when the
		/// count reaches zero.
		/// </summary>
		private int _runningThreads;

		public const string UsedVoicesKey = "UsedVoices";

		/// <summary>
		/// Normalizes a recorded step list. An empty list gets the first three step names, so
		/// TryStep treats those steps as done when this list is the project's record. When the last
		/// entry is "ConvertFormRadioButtons" it becomes FormRadioButtons, and a preceding
		/// "ConvertColorTagsForTMPro" becomes TMPro; for example [..., ConvertColorTagsForTMPro,
		/// ConvertFormRadioButtons] turns into [..., TMPro, FormRadioButtons].
		/// </summary>
		public static void FixSteps(ListData steps)
		{
			if (steps.Count == 0)
			{
				foreach (var step in new EUpgradeSteps[]{EUpgradeSteps.TextModelDictionaries, EUpgradeSteps.SoundsAndVoices, EUpgradeSteps.KeysAndAutoscroll})
				{
					steps.Add(new StringData(step.ToString()));
				}
			}
			// Two entries are needed so steps[Count - 2] is in range; the second-to-last entry is
			// renamed only when the last one matched. After the empty-list fill the last entry is
			// KeysAndAutoscroll, so nothing changes here.
			if (steps.Count >= 2)
			{
				var last = steps.GetLast() as StringData;
				if (last != null && last.Value == "ConvertFormRadioButtons")
				{
					last.Value = nameof(EUpgradeSteps.FormRadioButtons);
					var secondLast = steps[steps.Count - 2] as StringData;
					if (secondLast != null && secondLast.Value == "ConvertColorTagsForTMPro")
					{
						secondLast.Value = nameof(EUpgradeSteps.TMPro);
					}
				}
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="projectDirectory">Directory of the project to upgrade</param>
		/// <param name="project">Project to upgrade</param>
		public ProjectUpgrader(string projectDirectory, Project project)
		{
			this.Dir = projectDirectory;
			this.Project = project;
			this.Dictionaries = this.Project.Data.FindAll<DictionaryData>();
			this.Blocks = this.Project.GetBlocksRecursively();
		}

		/// <summary>
		/// Names come back in the enum's declaration order, one per EUpgradeSteps member, including
		/// steps Upgrade runs only when PlayerMulti is false and steps whose bodies are empty.
		/// </summary>
		public static string[] GetStepsNames()
		{
			return Enum.GetNames(typeof(EUpgradeSteps));
		}

		public static int GetStepCount()
		{
			return GetStepsNames().Length;
		}


		/// <summary>
		/// Upgrade the dictionary
		/// </summary>
		public void Upgrade(string defaultLanguage)
		{
			// Steps run in this fixed order, and later ones rely on earlier results:
			// LocalizedDescription needs the contexts built by Contexts. This step has no body,
			// yet TryStep still records it and sets Upgraded.
			TryStep(EUpgradeSteps.TextModelDictionaries, () =>
			{
			});

			// Runs before Contexts, so it reads ObsoleteLanguage as stored, before Contexts can
			// reset it to the first used language.
			TryStep(EUpgradeSteps.SoundsAndVoices, () =>
			{
				// Store sounds and voices in language folder
				SoundsAndVoicesUpgrader.Upgrade(this.Dir, this.Project);
			});

			TryStep(EUpgradeSteps.KeysAndAutoscroll, () =>
			{
				// Rename keys
				ReplaceKeys("VtsType", "DataType");
				ReplaceKeys("VtsTypeVersion", "DataTypeVersion");

				// Add autoscroll
				string autoScrollKey = "AutoScroll";
				// A slideshow-level AutoScroll flag is pushed down to every slide and then
				// removed; slideshows without the key keep each slide's own value.
				List<SlideshowBlock> slideshowBlocks = GetBlocks<SlideshowBlock>();
				foreach (SlideshowBlock slideshow in slideshowBlocks)
				{
					BoolData legacyAutoScroll;
					if (slideshow.Parameters.TryGetBool(autoScrollKey, out legacyAutoScroll))
					{
						foreach (Slide slide in slideshow.Slides)
						{
							slide.AutoScroll.Value = legacyAutoScroll.Value;
						}
						slideshow.Parameters.Remove(autoScrollKey);
					}
				}
			});

			// Rebuilds contexts from scratch: existing contexts and localization languages are
			// cleared, then one context is created per used language, keyed by that language code.
			TryStep(EUpgradeSteps.Contexts, () =>
			{
				// Create all the contexts

				this.Project.Contexts.Clear();
				
				this.Project.Localization.RemoveAllLanguages();
				
				List<string> langs = this.Project.GetUsedLanguages();
				if (langs.Count == 0)
				{
					// Guarantees at least one context, which also keeps langs[0] below in range.
					langs.Add(defaultLanguage);
				}
				
				foreach (var lang in langs)
				{
					Context context = new Context();
					context.Create(null);
					context.ID.Value = lang;
					context.Name.Value = VTSLanguages.Get(lang).DisplayName;
					context.MainLanguage.Value = lang;
					this.Project.Contexts.Add(context);
				}
				
				foreach (TextModelInfo textInfo in this.Project.GetTextsRefs(true))
				{
					// Keys are copied into a new list so that entries can be removed from Texts
					// while looping.
					foreach (string lang in new List<string>(textInfo.TextModel.Texts.Keys))
					{
						if (!langs.Contains(lang))
						{
							textInfo.TextModel.Texts.Remove(lang);
						}
					}
				}
				
				// Example: with used languages [fr, en] and ObsoleteLanguage de, ObsoleteLanguage
				// becomes fr; either way ContextID ends up naming a context created above.
				if(!langs.Contains(this.Project.ObsoleteLanguage.Value))
					this.Project.ObsoleteLanguage.Value = langs[0];
				this.Project.ContextID.Value = this.Project.ObsoleteLanguage.Value;
			});

			TryStep(EUpgradeSteps.MediaSlotLinkEnumAsInt, () =>
			{
				// Change Aspect (and BackgroundColor) enum to int
				List<Scene> scenes = new List<Scene>();
				
				foreach (Scenario scenario in Project.GetAllScenarios())
				{
					foreach (SceneBlock sceneBlock in scenario.Graph.GetBlocksRecursively<SceneBlock>())
					{
						scenes.Add(sceneBlock.Scene);
					}
				}

				foreach (Scene scene in scenes)
				{
					foreach (MediaSlotLink msl in scene.Medias)
					{
						StringData legacyData;
						// Enum.Parse throws on a name that is not an EAspect or EBackgroundColor
						// member, which fails the step through TryStep and skips all later steps.
						if (msl.Data.TryGetString("Aspect", out legacyData))
							msl.AspectData.Value = (int) Enum.Parse(typeof(EAspect), legacyData.Value);
						// Removed whether or not a string value was found.
						msl.Data.Remove("Aspect");

						if (msl.Data.TryGetString("BackgroundColor", out legacyData))
							msl.BackgroundColorData.Value = (int) Enum.Parse(typeof(EBackgroundColor), legacyData.Value);
						msl.Data.Remove("BackgroundColor");
					}
				}
			});

			TryStep(EUpgradeSteps.Characters, () =>
			{
				// Move characters in project dir
				CharactersUpgrader charactersMigrator = new CharactersUpgrader();
				charactersMigrator.Upgrade(this.Dir, this.Project, Blocks);
			});
			
			TryStep(EUpgradeSteps.LocalizedDescription, () =>
			{
				// Runs after Contexts, so the single description is copied into the localized
				// description of every context created there; an empty value leaves the localized
				// texts untouched.
				StringData legacyDescription = this.Project.Data.GetOrCreate("Description", string.Empty);
				if (legacyDescription != null && !string.IsNullOrEmpty(legacyDescription.Value))
				{
					foreach (Context context in this.Project.Contexts)
					{
						this.Project.Description.GetText(context.ID.Value, true).Value = legacyDescription.Value;
					}
				}
			});

			// Starts the MP3 to WAV conversion on a background thread and returns at once, so
			// TryStep records the step and sets Upgraded before any file is converted; failures
			// inside the thread are only logged and never reach Error.
			TryStep(EUpgradeSteps.AdaptMP3toIOS, () =>
			{
				//Convert every sounds from MP3 to WAV file
				VTSPaths.Init();

				var SoundDirectory = this.Project.RootSoundDirectory;

				MediaConverter converter = new MediaConverter(VTSPaths.FfmpegPath);

				var info = new ProcessInfo(Loc.Get("UpgradeProject_Title"));
				info.SetMessage("Upgrade_Converting");
				info.Cancellable = false;
				Prefabs.Instantiate<UIProcessStateDisplayer>().Init(info);

				System.Threading.Thread thread = new System.Threading.Thread(() => {
					try
					{
					// Searches RootSoundDirectory and every subfolder; a missing directory throws
					// here and is logged by the catch below.
					string[] fileEntries = Directory.GetFiles(SoundDirectory,"*.mp3",SearchOption.AllDirectories);

					for (int i = 0; i < fileEntries.Length; i++) {
						string sourcePath = fileEntries[i];

						string targetPath = Path.ChangeExtension(sourcePath, ".wav");
						converter.Convert(sourcePath, targetPath, null, null, null, false);

						// Progress is the share of files done; with 4 files it reports 0.25, 0.5,
						// 0.75 and 1.
						info.SetProgress((float)(i+1f)/(float)fileEntries.Length);
					}
					
					}
					catch (Exception e)
					{
						Utils.LogError("Cannot convert sounds:" + e.Message);
					}
					// Runs after the try/catch, so the counter drops even when conversion throws;
					// IsThreadWorking turns false only when no other conversion thread from this
					// instance remains.
					lock(_lockObject)
					{
						_runningThreads--;
						IsThreadWorking = _runningThreads > 0;
					}

					info.SetFinished();
				});

				// Counted before Start, so the thread's decrement can never come first and the
				// count never dips below zero.
				lock(_lockObject)
				{
					_runningThreads++;
					IsThreadWorking = true;
				}

				thread.Start();



			});

			// Gathers each scenario's Author, Version and Notes into one note text and removes
			// those keys whether or not they are used. Example: Author "A", Version "2.1", Notes
			// "x" give the author label, " : A", a newline, the version label, " : 2.1", a
			// newline, then "x". A Version of exactly "1.0" is left out.
			TryStep(EUpgradeSteps.NewErgo, () =>
			{
				// Change word ergonomy (add notes when ergo data exists)

				foreach (Scenario scenario in this.Project.GetAllScenarios())
				{
					string notes = string.Empty;

					StringData authorData = scenario.Data.GetAndRemove<StringData>("Author");
					if (authorData != null && !string.IsNullOrEmpty(authorData.Value))
					{
						notes += Loc.Get("CommonParamsPage_AuthorNameEdit") + " : " + authorData.Value + "\n";
					}


					StringData versionData = scenario.Options.GetAndRemove<StringData>("Version");
					if (versionData != null && versionData.Value != "1.0")
					{
						notes += Loc.Get("CommonParamsPage_Version") + " : " + versionData.Value + "\n";
					}


					StringData notesData = scenario.Data.GetAndRemove<StringData>("Notes");
					if (notesData != null && !string.IsNullOrEmpty(notesData.Value))
					{
						notes += notesData.Value;
					}


					if (!string.IsNullOrEmpty(notes))
					{
						// The note is placed 128 units below the graph's ScenarioStartBlock; in a
						// graph without one, Find returns null and reading Position2D throws,
						// failing the step.
						Vector2 p = ((ScenarioStartBlock)scenario.Graph.Blocks.Find(b => b is ScenarioStartBlock)).Position2D + new Vector2(0, 128);
						NoteBlock note = scenario.Graph.AddBlock<NoteBlock>(p);
						note.Text.Value = notes;
						note.BackgroundColor.Value = "#F4E456";
					}
				}
			});

			TryStep(EUpgradeSteps.SlideshowDurationAsFloat, () =>
			{
				// Store Sideshow's slide Duration as float
				foreach (SlideshowBlock slideshowBlock in GetBlocks<SlideshowBlock>())
				{
					foreach (Slide slide in slideshowBlock.Slides)
					{
						IntData legacyDuritation;
						// The integer Duration key is copied into the Duration property, and the
						// key is then removed from every slide, found or not.
						if (slide.Data.TryGetInt("Duration", out legacyDuritation))
							slide.Duration.Value = legacyDuritation.Value;
						slide.Data.Remove("Duration");
					}
				}
			});

			TryStep(EUpgradeSteps.MergeDefaultSceneries, () =>
			{
				// Replace _DEFAULTSCENERY_ (old default) and _CUSTOM_ by _DEFAULT_ (new default), and scenery media becomes a MediaSlotLink
				foreach (Scene scene in Project.GetAllScenes())
				{
					// Both old IDs map to _DEFAULT_; only _CUSTOM_ carries its SceneryMediaRef
					// over, as a new slot-0 layer with Fit aspect appended after the existing
					// layers.
					if (scene.SceneryID.Value == "_DEFAULTSCENERY_")
					{
						scene.SceneryID.Value = "_DEFAULT_";
					}
					else if (scene.SceneryID.Value == "_CUSTOM_")
					{
						scene.SceneryID.Value = "_DEFAULT_";
						string media = scene.Data.GetString("SceneryMediaRef");
						if (!string.IsNullOrEmpty(media))
						{
							MediaSlotLink link = new MediaSlotLink();
							link.Create(null);
							link.Slot.Value = 0;
							link.Aspect = EAspect.Fit;
							link.Media.Value = media;
							scene.Medias.Add(link);
						}
					}

					// Dropped for every scene, including ones whose scenery had neither old ID.
					scene.Data.Remove("SceneryMediaRef");
				}
			});

			// When PlayerMulti is true the step is never recorded, so a later upgrade run without
			// PlayerMulti still performs it.
			if (!VTSInfos.PlayerMulti)
			{
				TryStep(EUpgradeSteps.NewVideoPlayer, () =>
				{
					// Conversion des vidéos en mp4
					VTSPaths.Init();

					MediaConverter converter = new MediaConverter(VTSPaths.FfmpegPath);

					List<MediaElement> videosMedia = PersistentSingleton<MediaManager>.Instance.GetAllMedias(EMediaType.Movie);

					var info = new ProcessInfo(Loc.Get("UpgradeProject_Title"));
					info.SetMessage("Upgrade_Converting");
					info.Cancellable = false;
					Prefabs.Instantiate<UIProcessStateDisplayer>().Init(info);

					// References to each movie are rewritten to the .mp4 path here on the calling
					// thread, before the thread below converts any file.
					var mediaRefsCollection = this.Project.GetMediaRefs();
					foreach (var mediaAndRef in mediaRefsCollection.Medias)
					{
						if (mediaAndRef.Key.Type == EMediaType.Movie)
						{
							string newPath = Path.ChangeExtension(mediaAndRef.Key.Path.Value, ".mp4");

							foreach (MediaRef mediaRef in mediaAndRef.Value)
							{
								((StringData)(object)mediaRef.Data).Value = newPath;
							}
						}
					}

					// Each movie file gets an added .origin suffix, is converted from that file to
					// the same name with an .mp4 extension, and the .origin file is then deleted.
					// Example: clip.avi becomes clip.avi.origin, is converted to clip.mp4, and the
					// media path is set to clip.mp4.
					System.Threading.Thread thread = new System.Threading.Thread(() =>
					{
						// media conversions
						for (int j = 0; j < videosMedia.Count; j++)
						{
							Debug.Log(j.ToString() + " &" + videosMedia.Count.ToString());
							MediaElement media = videosMedia[j];

							try
							{
								string fullPath = Path.Combine(PersistentSingleton<MediaManager>.Instance.MediaDirectory, media.Path.Value);

								//Rename source file
								string originFullPath = fullPath + ".origin";
								try
								{
									// A failed move is only logged; conversion is still attempted
									// from the .origin path.
									System.IO.File.Move(fullPath, originFullPath);
								}
								catch (Exception e)
								{
									Utils.LogError("Error moving source video file:" + e.Message);
								}

								string targetPath = Path.ChangeExtension(fullPath, ".mp4");

								converter.Convert(originFullPath, targetPath, null, null, null, false);

								// on supprime l'original
								try
								{
									System.IO.File.Delete(originFullPath);
								}
								catch (Exception e)
								{
									Utils.LogError("Error deleting source video file:" + e.Message);
								}

								// on change son extension
								media.Path.Value = Path.ChangeExtension(media.Path.Value, ".mp4");

								// progress
								info.SetProgress((j + 1f) / ((float)videosMedia.Count));

							}
							catch (Exception e)
							{
								Utils.LogError("Cannot migrate video:" + e.Message + " / " + media.Name.Value);
							}
						}
						// Saves the updated media paths once, after all movies are processed.
						PersistentSingleton<MediaManager>.Instance.Write();
						lock (_lockObject)
						{
							_runningThreads--;
							IsThreadWorking = _runningThreads > 0;
						}
						info.SetFinished();
					});

					lock (_lockObject)
					{
						_runningThreads++;
						IsThreadWorking = true;
					}

					thread.Start();


				});
			}

			TryStep(EUpgradeSteps.FlagNames, () =>
			{
				// Remove old flags starting with _ (rename them to F_old_name)

				bool converted = false;

				List<StringData> flags = new List<StringData>();

				foreach (Block block in Blocks)
				{
					IFlagBlock flagBlock = block as IFlagBlock;
					if (flagBlock != null)
					{
						flagBlock.GetFlags(flags);
					}
				}

				foreach (CheckFlagsBlock checkFlagsBlock in GetBlocks<CheckFlagsBlock>())
				{
					// Entries from CheckFlagsBlock.Flags are the block's own objects, so setting
					// Value below changes the block directly.
					foreach (StringData flag in checkFlagsBlock.Flags)
					{
						flags.Add(flag);
					}
				}


				// The set holds the names as they were before any renaming and is never updated,
				// so every occurrence of the same old name gets the same new name.
				HashSet<string> flagNames = new HashSet<string>();
				foreach (var flag in flags)
				{
					flagNames.Add(flag.Value);
				}

				foreach (var flag in flags)
				{
					if (flag.Value.StartsWith("_"))
					{
						string newName = flag.Value;
						// An F is prepended until the name is not among the original names.
						// Example: "_open", with "F_open" already present, becomes "FF_open".
						do
						{
							newName = "F" + newName;
						}
						while (flagNames.Contains(newName));

						flag.Value = newName;
						converted = true;
					}
				}

				if (converted)
					Project.FlagsConverted = true;
			});

			TryStep(EUpgradeSteps.FixDefaultSceneriesUpdate, () =>
			{
				//
				// remove background layers on default scenery
				//
				foreach (Scene scene in Project.GetAllScenes())
				{
					// Keeps only the last slot-0 layer of a _DEFAULT_ scene. Example: with slot-0
					// layers A, B and C in that order, A and B are removed and C stays; other
					// slots are untouched. Removals are collected first and applied after the
					// loop, so Medias is not changed while being enumerated.
					if (scene.SceneryID.Value == "_DEFAULT_")
					{
						MediaSlotLink lastLayer = null;
						List<MediaSlotLink> layersToRemove = new List<MediaSlotLink>();
						foreach (var layer in scene.Medias)
						{
							if (layer.Slot.Value == 0)
							{
								if (lastLayer != null)
								{
									layersToRemove.Add(lastLayer);
								}
								lastLayer = layer;
							}
						}
						foreach (var layerToRemove in layersToRemove)
						{
							scene.Medias.Remove(layerToRemove);
						}
					}
				}
			});
			
			TryStep(EUpgradeSteps.CleanKeysAndGraphes, () =>
			{
				foreach (Scenario scenario in this.Project.GetAllScenarios())
				{
					scenario.Options.Remove("DifficultyLevel");
				}

				foreach (DictionaryData entri in this.Dictionaries)
				{
					entri.Remove("DataType");
					entri.Remove("DataTypeVersion");
					entri.Remove("BlockTypeVersion");
				}

				// For every graph, strips the Deletable, Name and Type keys from connectors and
				// the ID and Delay keys from links.
				foreach (Graph graph in this.Project.GetGraphsRecursively())
				{
					graph.ResetIds();

					foreach (Block block in graph.Blocks)
					{
						foreach(var input in block.Inputs)
                        {
							SanitizeConnector(input);
						}
						foreach (var output in block.Outputs)
						{
							SanitizeConnector(output);
						}
					}

					foreach (Link link in graph.Links)
					{
						link.Data.Remove("ID");
						link.Data.Remove("Delay");
					}
				}
			});

			// As a local function it can be called from the lambda above even though it is
			// declared after it.
			static void SanitizeConnector(BlockConnector connector)
            {
				connector.Data.Remove("Deletable");
				connector.Data.Remove("Name");
				connector.Data.Remove("Type");
			}
			
			// Empty steps are still recorded and set Upgraded, so they count as done without
			// changing data.
			TryStep(EUpgradeSteps.AnimIndexesToKeys, () =>
			{
			});

		TryStep(EUpgradeSteps.DeleteRandomAndContextAvatars, () =>
			{
			});

			if (!VTSInfos.PlayerMulti)
			{
				// Recorded only when PlayerMulti is false, like NewVideoPlayer.
				TryStep(EUpgradeSteps.ForceVideoSize, () =>
				{
				});
			}

			TryStep(EUpgradeSteps.NewInteractiveZoneCoordsSystem, () =>
			{
				//
				// Remap zone position to be in 1920x1080 pixel coords instead of a [0;1]x[0;1] coord system
				//
				bool hasInteractiveZoneExpression = false;

				Vector2 sizeRef = InteractiveZoneGlobalData.ScreenReferenceSize;

				List<InteractiveZoneBlock> interactiveZoneBlocks = GetBlocks<InteractiveZoneBlock>();
				
				foreach (InteractiveZoneBlock zoneBlock in interactiveZoneBlocks)
				{
					// Hover is decided per block: zones are checked, and their v or CursorOnHover
					// key removed, only until one has a value above zero; the block's cursor
					// becomes PointingHand if any checked zone enabled it.
					bool hover = false;
					foreach (EditInteractiveZoneData zone in zoneBlock.EditZones)
					{
						if (!hover)
						{
							//Detect hover mode
							DictionaryData graphics = zone.Data.GetOrCreateDictionary("o", "Options");
							IntData hoverData = graphics.GetAndRemove<IntData>("v");
							if (hoverData == null)
								hoverData = graphics.GetAndRemove<IntData>("CursorOnHover");
							if (hoverData != null)
							{
								hover = hoverData.Value > 0;
							}
						}

						zone.Style.BestFit.Value = false;
						
						// Adapter la position
						bool screenRelative = false;
						DictionaryData oldOptions = zone.Data.GetOrCreateDictionary("o", "Options");
						BoolData screenRelativeOld = oldOptions.GetAndRemove<BoolData>("r");
						if (screenRelativeOld == null)
							screenRelativeOld = oldOptions.GetAndRemove<BoolData>("ScreenRelative");
						screenRelative = screenRelativeOld != null && screenRelativeOld.Value;


						// Maps the old fractional position, taken within the space the zone leaves
						// free, to an offset from the center. Example with a reference width of
						// 1920 and a width of 0.5: x 0.5 gives 0, x 1 gives 1920 * 0.5 * 0.5 =
						// 480, and x 0 gives -480. Size is still a fraction here and is scaled
						// only further down.
						zone.Position = sizeRef * ((Vector2.one - zone.Size) * (zone.Position - Vector2.one/2f));
						
						// Negates Y, reversing the direction of the Y axis.
						zone.YPosData.Value = -zone.YPosData.Value;

						if (!string.IsNullOrEmpty(zone.XPosExpression.Value))
						{
							string xSizeExpr = zone.XSizeExpression.Value;
							if (string.IsNullOrEmpty(xSizeExpr))
								xSizeExpr = zone.XSizeData.Value.ToString(CultureInfo.InvariantCulture);

							float x = zone.Position.x;
							// Only screen-relative zones with an X expression that lie far from
							// the center are re-anchored to a side. Example: with a reference
							// width of 1920, a width of 0.25 and an old x of 0, the position above
							// is -720; anchoring left adds 1920 * 0.75 / 2 = 720, which gives 0
							// from the left edge.
							if (x < -320f && screenRelative)
							{
								zone.AnchorMin = zone.AnchorMax = new Vector2(0, 0.5f);
								zone.XPosData.Value += (sizeRef.x * (1 - zone.XSizeData.Value) / 2);
							}
							else if (x > 320f && screenRelative)
							{
								zone.AnchorMin = zone.AnchorMax = new Vector2(1, 0.5f);
								zone.XPosData.Value -= (sizeRef.x * (1 - zone.XSizeData.Value) / 2);
							}

							// Wraps the old expression in the same mapping as the numeric
							// position, measured from the chosen anchor. The size term comes from
							// the size expression or, without one, from the fractional X size
							// written with invariant culture so the decimal separator is a dot.
							zone.XPosExpression.Value = "((" + zone.XPosExpression.Value + ") - " + zone.AnchorMin.x.ToString(CultureInfo.InvariantCulture) + ") * (1 - ("+xSizeExpr+")) * " + sizeRef.x.ToString(CultureInfo.InvariantCulture);
							
							hasInteractiveZoneExpression = true;
						}

						if (!string.IsNullOrEmpty(zone.YPosExpression.Value))
						{
							string ySizeExpr = zone.YSizeExpression.Value;
							if (string.IsNullOrEmpty(ySizeExpr))
								ySizeExpr = zone.YSizeData.Value.ToString(CultureInfo.InvariantCulture);
							
							// Same mapping for Y around 0.5, negated like the numeric Y.
							zone.YPosExpression.Value = "-((" + zone.YPosExpression.Value + ") - 0.5) * (1 - (" + ySizeExpr + ")) * " + sizeRef.y.ToString(CultureInfo.InvariantCulture);

							hasInteractiveZoneExpression = true;
						}

						// Adapter la taille [0;1] à [0;1920]x[0;1080]
						zone.Size *= sizeRef;

						// The position expressions above captured the unscaled size expressions,
						// so these are scaled only now.
						if (!string.IsNullOrEmpty(zone.XSizeExpression.Value))
						{
							zone.XSizeExpression.Value = "(" + zone.XSizeExpression.Value + ") * " + sizeRef.x;
							hasInteractiveZoneExpression = true;
						}

						if (!string.IsNullOrEmpty(zone.YSizeExpression.Value))
						{
							zone.YSizeExpression.Value = "(" + zone.YSizeExpression.Value + ") * " + sizeRef.y;
							hasInteractiveZoneExpression = true;
						}
					}
					zoneBlock.CursorOnHover = hover ? InteractiveZoneBlock.EZoneCursor.PointingHand : InteractiveZoneBlock.EZoneCursor.None;
				}

				if (hasInteractiveZoneExpression)
				{
					Project.HasAnyInteractiveZoneExpressionUpgraded = true;
				}
			});

			TryStep(EUpgradeSteps.TextPaddingOnInteractiveZones, () =>
			{
				// Add Padding to zones using a text (used to be 7 pixels from borders on tmpro)

				List<InteractiveZoneBlock> interactiveZoneBlocks = GetBlocks<InteractiveZoneBlock>();
				foreach (InteractiveZoneBlock zoneBlock in interactiveZoneBlocks)
				{
					foreach (EditInteractiveZoneData zone in zoneBlock.EditZones)
					{
						// An alignment remainder of 0 gets a left padding of 7 and a remainder of
						// 2 a right padding of 7, only where that padding is still 0; a remainder
						// of 1 is untouched. Example: a value of 5 gives a remainder of 2, so
						// RightPadding is set.
						int alignment = zone.Style.TextAlignmentData.Value % 3;
						if (alignment == 0 && zone.Style.LeftPadding.Value == 0)
						{
							zone.Style.LeftPadding.Value = 7;
						}
						else if (alignment == 2 && zone.Style.RightPadding.Value == 0)
						{
							zone.Style.RightPadding.Value = 7;
						}
					}
				}
			});

			TryStep(EUpgradeSteps.HoverColorExpressionsOnInteractiveZones, () =>
			{
				// Handle any hover expression colors from graph
				List<InteractiveZoneBlock> interactiveZoneBlocks = GetBlocks<InteractiveZoneBlock>();
				foreach (InteractiveZoneBlock zoneBlock in interactiveZoneBlocks)
				{
					foreach (EditInteractiveZoneData zone in zoneBlock.EditZones)
					{
						(MediaStyleState normal, MediaStyleState hover) t;
						t.normal = zone.Style.NormalState;
						t.hover = zone.Style.HoveredState;
						CopyState(s => s.BackgroundColorExpression, t);
						CopyState(s => s.TextColorExpression, t);
						CopyState(s => s.MediaColorExpression, t);
					}

				}

				static void CopyState(Func< MediaStyleState, StringData > getter, (MediaStyleState normal, MediaStyleState hover) t)
				{
					var hoverData = getter(t.hover);
					if (hoverData.IsNullOrEmpty)
					{
						hoverData.Value = getter(t.normal).Value;
					}
				}
			});

			TryStep(EUpgradeSteps.TMPro, () =>
			{
				RefsCollector refsCollector = this.Project.GetRefs(true, true, true, false, false, true, false);

				foreach (DataRef dataRef in refsCollector.NotLocalizedTexts)
				{
					if (dataRef.Data is StringData s)
					{
						s.CleanChars();
					}
				}

				foreach (TextModelInfo textInfo in refsCollector.Texts)
				{
					textInfo.Init(this.Project);
					bool speak = textInfo.Spoken && textInfo.ValidSpeaker;

					foreach (string context in textInfo.TextModel.Texts.Keys)
					{
						// Only text entries whose key names an existing context are cleaned here.
						if (this.Project.HasContext(context))
						{
							textInfo.RefreshContextCharacter(context);

							string soundDirectory = null;
							// sourcePath is built before CleanChars and targetPath after it, so
							// when cleaning changes the spoken text's reference, existing .ogg,
							// .lipsync and .mp3 files are copied to the new name.
							string sourcePath = null;

							if (speak)
							{
								soundDirectory = Path.Combine(this.Project.RootSoundDirectory, textInfo.ContextCharacter.Language.Value);
								SpokenText spokenText = textInfo.GetSpokenTextForContext(context);
								sourcePath = Path.Combine(soundDirectory, spokenText.Reference);
							}

							textInfo.TextModel.GetText(context, true).CleanChars();
							if (textInfo.TextModel.HasReformulation(context))
							{
								textInfo.TextModel.GetReformulation(context).CleanChars();
							}

							if (speak && soundDirectory != null && sourcePath != null)
							{
								SpokenText spokenText = textInfo.GetSpokenTextForContext(context);
								string targetPath = Path.Combine(soundDirectory, spokenText.Reference);
								if (sourcePath != targetPath)
								{
									FileUtils.CopyFileIfExists(sourcePath, targetPath, ".ogg");
									FileUtils.CopyFileIfExists(sourcePath, targetPath, ".lipsync");
									FileUtils.CopyFileIfExists(sourcePath, targetPath, ".mp3");
								}
							}
						}
					}
				}

				// Named color tags, quoted or not, are replaced by hex tags; for example
				// <color="teal"> and <color=teal> both become the teal entry's hex form.
				var colorConversion = new Dictionary<string,string>() {
					["aqua"] = "#00ffff",
					["brown"] = "#a52a2a",
					["cyan"] = "#00ffff",
					["darkblue"] = "#0000a0",
					["fuchsia"] = "#ff00ff",
					["grey"] = "#808080",
					["lightblue"] = "#add8e6",
					["lime"] = "#00ff00",
					["magenta"] = "#ff00ff",
					["maroon"] = "#800000",
					["navy"] = "#000080",
					["olive"] = "#808000",
					["silver"] = "#c0c0c0",
					["teal"] = "#008080",
				};

				// Every string in the project data is scanned, and strings without "<color=" are
				// skipped.
				foreach (var item in this.Project.Data.FindAll<StringData>())
				{
					var text = item.Value;
					if (!text.Contains("<color="))
						continue;

					foreach (var colorNameAndHex in colorConversion)
					{
						var source = $"<color={colorNameAndHex.Key}>";
						var target = $"<color={colorNameAndHex.Value}>";
						text = text.Replace(source, target);

						source = $"<color=\"{colorNameAndHex.Key}\">";
						target = $"<color={colorNameAndHex.Value}>";
						text = text.Replace(source, target);
					}

					// Quotes are then stripped from each remaining quoted color tag, so
					// <color="#ff0000"> becomes <color=#ff0000>; Replace rewrites every copy of
					// that tag at once. The search resumes one past the last match, and a tag
					// without a closing > is left as is.
					int start = -1;
					do
					{
						start = text.IndexOf("<color=\"", start+1);
						if (start >= 0)
						{
							for (int end = start; end < text.Length; end++)
							{
								if (text[end] == '>')
								{
									var source = text.Substring(start, end - start + 1);
									var target = source.Replace("\"", "");
									text = text.Replace(source, target);
									break;
								}
							}
						}
					}
					while (start != -1);

					item.Value = text;
				}
			});
			
			// In forms that use the old mode, all checkbox values are pulled out and replaced by
			// one flag-based radio value at the first checkbox's position. Each checkbox becomes a
			// choice whose flag is its variable name. Example: [Text, Check a, Text, Check b]
			// becomes [Text, Radio(a, b), Text].
			TryStep(EUpgradeSteps.FormRadioButtons, () =>
			{
				// Replace radio button mode used into form blocks
				var formBlocks = GetBlocks<FormBlock>();
				foreach (var formBlock in formBlocks)
				{
					if (formBlock.UsesObsoleteRadioButtonsMode())
					{
						int index = 0;

						// Use first checkbox place
						int firstIndex = -1;

						// Store all the checkboxes together
						List<FormValue> formValues = new List<FormValue>();

						while (index < formBlock.Values.Count)
						{
							var formValue = formBlock.Values[index];
							
							// Look only for checkbox
							if (formValue.Type.Value != EFormValueType.Checkbox)
							{
								++index;
								continue;
							}
							
							if (firstIndex == -1)
							{
								firstIndex = index;
							}
							formValues.Add(formValue); // Remove checkbox from current values
							// index is not advanced after RemoveAt, since the next value shifts
							// into this position.
							formBlock.Values.RemoveAt(index);
						}
						
						if (firstIndex != -1)
						{
							// Convert checkbox to a radio.
							var radioValue = DataObject.Create<FormValue>();
							radioValue.Type.Value = EFormValueType.RadioButtons;
							radioValue.UseFlagsForRadioButtons.Value = true;
							foreach (var checkValue in formValues)
							{
								var choice = DataObject.Create<FormValueChoice>();
								choice.Name.CopyFrom(checkValue.Name);
								choice.FlagName.Value = checkValue.VariableName.Value;
								radioValue.Choices.Add(choice);
							}
							
							// Set radio button at first checkbox place
							formBlock.Values.Insert(firstIndex, radioValue);
						}
					}
				}
			});
		}


		/// <summary>
		/// Used to prevent triggering the same step twice
		/// </summary>
		/// <param name="step"></param>
		/// <param name="action"></param>
		private void TryStep(EUpgradeSteps step, Action action)
		{
			// A step runs only while no earlier step has failed and its name is not yet in
			// RetrocompatibilitySteps. The name is added before the action runs, so a step that
			// throws stays recorded and is not retried by a later upgrade; its exception is logged
			// and Error is set, which skips every following step.
			if (string.IsNullOrEmpty(this.Error) && !this.Project.RetrocompatibilitySteps.ContainsOne(stepName => ((StringData)stepName).Value == step.ToString()))
			{
				this.Project.RetrocompatibilitySteps.Add(new StringData(step.ToString()));
				Utils.Log("[Upgrade step] " + step.ToString());
				try
				{
					action.Invoke();
					// Set by any step that completes, even one with an empty body.
					Upgraded = true;
				}
				catch (Exception e)
				{
					Utils.LogError("[Upgrade error] " + step.ToString() + ": " + e);
					this.Error = "Unknown Error";
				}
			}
		}

		private List<T> GetBlocks<T>() where T : Block
		{
			// Filters the constructor-time list by runtime type, so subclasses of T are included.
			return Blocks.FindAll(b => b is T).ConvertAll(b => ((T)b));
		}

		/// <summary>
		/// Example: a dictionary holding both VtsType and DataType keeps DataType's value and loses
		/// VtsType; one holding only VtsType gets that value under DataType.
		/// </summary>
		private void ReplaceKeys(string oldKey, string newKey)
		{
			// Rename keys if old key exists and not new key
			foreach (DictionaryData entri in this.Dictionaries)
			{
				if (entri.ContainsKey(oldKey))
				{
					if (!entri.ContainsKey(newKey))
						entri[newKey] = entri[oldKey];

					entri.Remove(oldKey);
				}
			}
		}
	}



	/// <summary>
	/// Moves files lying directly in SOUNDS, not those in subfolders, into
	/// SOUNDS/&lt;ObsoleteLanguage&gt;, and rewrites each used-voice value into a name built from
	/// its key and that value.
	/// </summary>
	public static class SoundsAndVoicesUpgrader
	{
		public static void Upgrade(string directory, Project project)
		{
			//
			// SOUNDS
			//

			// SOUNDS/SOUNDS->SOUNDS/[LUID]
			string soundsDir = Path.Combine(directory, "SOUNDS");
			
			string langDir = Path.Combine(soundsDir, project.ObsoleteLanguage.Value);

			// CreateDirectory also creates SOUNDS if it is missing, and succeeds when the folder
			// already exists.
			Directory.CreateDirectory(langDir);

			// One try covers the whole loop, so the first failing move stops the remaining files
			// and is only logged.
			try
			{
				string[] soundFiles = Directory.GetFiles(soundsDir);
				foreach (string file in soundFiles)
				{
					System.IO.File.Move(file, Path.Combine(langDir, Path.GetFileName(file)));
				}
			}
			catch (Exception e)
			{
				Utils.LogError(e.Message);
			}
			
			DictionaryData usedVoicesOld = project.Data.GetOrCreateDictionary(ProjectUpgrader.UsedVoicesKey);
			foreach (KeyValuePair<string, AbstractData> kvp in usedVoicesOld)
			{
				// Each entry must be a dictionary of string values; any other type makes the cast
				// throw and fails the calling step.
				DictionaryData usedVoice = (DictionaryData) kvp.Value;
				foreach (KeyValuePair<string, AbstractData> keyValuePair in usedVoice)
				{
					string key = keyValuePair.Key;
					StringData gender = (StringData) keyValuePair.Value;

					// Example: key "Paul" with value "Homme 2" becomes "Paul_M_2"; a value
					// containing Studio gets "_Studio" instead of its last character. An empty
					// value throws at the last-character lookup.
					if (gender.Value.Contains("Homme") || gender.Value.StartsWith("Man"))
						key += "_M";

					if (gender.Value.Contains("Femme") || gender.Value.StartsWith("Woman"))
						key += "_F";
					
					// 0 = neutre
					// 1 = media
					// 2 = whisper
					// 3 = studio
					
					if (gender.Value.Contains("Studio"))
					{
						key += "_Studio";
					}
					else
					{
						key += "_" + gender.Value[gender.Value.Length - 1];
					}

					// The value, not the key, is replaced with the built name.
					gender.Value = key;
				}
			}
		}
	}
}
