/*
 * Caches lip-sync texts for a scenario and serves them by sound path. LoadAllLipsyncForScenario
 * clears the cache, then loads the scenario's "<index>.lipsync" data file from the project sound
 * directory and stores each entry's string under its key. GetLipsync looks up a sound's ".lipsync"
 * path, made relative to the sound directory, in that cache and otherwise loads the text file
 * through AssetManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class LipsyncManager : Singleton<LipsyncManager>
    {
        ObservableDictionary<string> _loadedLipsyncs = new ObservableDictionary<string>();
        public IEnumerator LoadAllLipsyncForScenario(Scenario scenario)
        {
            var listPath = FileUtils.SlashCombine(scenario.Project.RootSoundDirectory, scenario.Index + ".lipsync");
            DataObject metadataObj = new DataObject();
            _loadedLipsyncs.Clear();

            yield return AssetManager.Instance.LoadDataContent(listPath, metadataObj, (loadedData) => {
                foreach (var kvp in loadedData.Data)
                {
                     // Each value is cast to StringData, so any other data type throws.
                     _loadedLipsyncs.Add(kvp.Key, ((StringData)kvp.Value).Value);
                }
            });
        }

        public IEnumerator GetLipsync(string soundPath, AssetManager.TextContainer textContainer)
        {
            var lipsyncPath = soundPath + ".lipsync";
            var localPath = GetLocalPath(lipsyncPath);
          
            if (_loadedLipsyncs.ContainsKey(localPath))
                textContainer.text = _loadedLipsyncs[localPath];
            else
                yield return StartCoroutine(AssetManager.Instance.LoadText(lipsyncPath, textContainer, false));
        }

        /// <summary>
        /// Backslashes become slashes in both strings so the relative path matches the cache keys
        /// on any platform.
        /// </summary>
        static string GetLocalPath(string path)
        {
            var localPath = VTSEngine.Instance.Project.RootSoundDirectory.Replace('\\', '/');
            return path.Replace('\\', '/').RemovePrefix(localPath);
        }
    }
}
