/*
 * Collects log text on the simulator during a scenario and writes it to a text file in a "Recaps"
 * folder under the VTS directory. OnGlobalScenarioStart has to run first, because it puts in place
 * the PlayerLogData component whose start time names the file and whose list holds the lines. Each
 * executed log block appends its resolved text, and it can write the file at once. Scenario end
 * writes it again. Logging and writing happen only when the device is a computer; on other devices
 * the block only passes on through output 0.
 */
using System;
using System.IO;
using System.Text;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.Medias;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerLogBlock : GenericPlayerBlock<LogBlock>
    {
        //---------------------------------------------------------------------

        public override void OnExecute()
        {
            // Other devices skip both logging and saving, but they still reach TriggerOutput
            // below.
            if (_sim.LaunchInfo.Device == EDevice.Computer)
            {
                string text = ScenarioMain.ReplaceTextVariables(Model.Text.GetText().Value);
                // Text that resolves to empty is skipped, so the file gets no blank line for it.
                if (!string.IsNullOrEmpty(text))
                {
                    _sim.GetComponent<PlayerLogData>().Logs.Add(text);
                }

                if (Model.SaveFile.Value)
                {
                    // Writes everything logged so far. The end-of-scenario write reuses the same
                    // name as long as the resolved custom name is unchanged, so it overwrites this
                    // file.
                    SaveFile();
                }
            }

            TriggerOutput(0);
        }

        //---------------------------------------------------------------------

        public override void OnGlobalScenarioStart()
        {
            // Every scenario start replaces the PlayerLogData component with a fresh one, which
            // resets the start date and the log list.
            PlayerLogData previous = _sim.GetComponent<PlayerLogData>();
            if (previous != null)
            {
                // DestroyImmediate is used instead of Destroy because Unity defers Destroy to the
                // end of the frame. Without it, the GetComponent calls that follow could still
                // return the old component.
                UnityEngine.Object.DestroyImmediate(previous);
            }
            // Init must follow AddComponent, because Logs stays null and the start time stays
            // unset until it is called.
            _sim.gameObject.AddComponent<PlayerLogData>().Init();
        }

        public override void OnGlobalScenarioEnd()
        {
            if (_sim.LaunchInfo.Device == EDevice.Computer)
            {
                SaveFile();
            }
        }

        private void SaveFile()
        {
            PlayerLogData logData = _sim.GetComponent<PlayerLogData>();
            StringBuilder builder = new StringBuilder();
            foreach (string line in logData.Logs)
            {
                builder.AppendLine(line);
            }
            // The custom name comes from the scenario's LogData, so it is shared by every log
            // block.
            string customFileName = PersistentSingleton<VTSEngine>.Instance.Scenario.AdditionalData.Get<LogData>().FileName.GetText().Value;
            string filename = GetFilename(logData.ScenarioStartDate, customFileName);

            string folder = Path.Combine(VTSPaths.VtsDirectory, "Recaps");
            Directory.CreateDirectory(folder);
            // WriteAllText replaces any existing file with the same name.
            File.WriteAllText(Path.Combine(folder, filename), builder.ToString());
        }

        /// <summary>
        /// Builds the name as a timestamp prefix plus either "Recap" or the custom name, then
        /// ".txt". For example, an empty custom name gives the form yyyyMMdd_HHmmss_Recap.txt.
        /// </summary>
        public static string GetFilename(DateTime date, string customFileName)
        {
            string filename = date.ToString("yyyyMMdd_HHmmss_");
            if (string.IsNullOrEmpty(customFileName))
            {
                filename += "Recap";
            }
            else
            {
                if (Singleton<ScenarioMain>.Exists)
                {
                    // Variables are replaced only when a ScenarioMain exists; otherwise the raw
                    // custom name is formatted as it is.
                    customFileName = ScenarioMain.ReplaceTextVariables(customFileName, false);
                }
                customFileName = StringUtils.FormatFileName(customFileName, "_", false);
                filename += customFileName;
            }
            filename += ".txt";
            return filename;
        }
    }
}
