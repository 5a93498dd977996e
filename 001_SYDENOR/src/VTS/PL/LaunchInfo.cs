/*
 * Bundles what is needed to start a run: project, scenario, scene, starting block, an optional
 * saved game, and the preview, recording and return-to-editor flags. The constructor fixes the
 * fade at 0.35 and resolves Device once. Call RefreshDevice after the project's preview settings
 * change to recompute it.
 */
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL
{
    public class LaunchInfo
    {
        public Project Project { get; private set; }
        public Scenario Scenario { get; set; }
        public Scene Scene { get; private set; }
        public Block Block { get; set; }
        public GameState SavedGame { get; set; }
        public bool Preview { get; private set; } = false;
        public bool PreviewRecord { get; private set; } = false;
        public float FadeDuration { get; set; }
        public bool GoBackEditor { get; private set; } = false;
        public bool UseTrialTimeLimit { get; set; } = true;
        public bool UseVariableInitializations { get; set; } = false;

        public EDevice Device { get; private set; }

        public LaunchInfo(Project project, Scenario scenario, Scene scene, Block block, bool preview, bool recording, bool backEditor = false)
        {
            Project = project;
            Scenario = scenario;
            Scene = scene;
            Block = block;

            Preview = preview;
            PreviewRecord = recording;

            GoBackEditor = backEditor;

            FadeDuration = 0.35f;

            RefreshDevice();
        }

        public void RefreshDevice()
        {
            Device = GetDeviceToPreview();
        }


        /// <summary>
        /// In the editor, recording or a VR-compatible project always previews as Computer.
        /// Otherwise the project's preview choice is mapped, with IPad folding into Tablet. Outside
        /// the editor, or for a preview value not listed, the app's own device is returned. Project
        /// must be non-null when running in the editor.
        /// </summary>
        private EDevice GetDeviceToPreview()
        {
            if (VTSInfos.Editor)
            {
                if (PreviewRecord || Project.VRCompatible.Value)
                {
                    return EDevice.Computer;
                }
                else
                {
                    switch (Project.PreviewDevice.Value)
                    {
                        case EPreviewDevice.Computer:
                            return EDevice.Computer;
                        case EPreviewDevice.Smartphone:
                            return EDevice.Smartphone;
                        case EPreviewDevice.Tablet:
                            return EDevice.Tablet;
                        case EPreviewDevice.IPad:
                            return EDevice.Tablet;
                    }
                }
            }
            return AppInfos.Device;
        } 
    }
}
