/*
 * A popup that logs a badge view, fits its content to the parent when run in the editor with a
 * smartphone launch device, and then fills the badge list.
 */
using SYDENOR.VTS.PL.SP.Scorm;
using SYDENOR.VTS.PLM.PageHome;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class UIPlayerBadgesPopup : UIPopup
    {
        [SerializeField]
        private UIPlayerBadges _content;

        protected override void OnInit()
        {
            base.OnInit();
            AppStats.Log("ShowBadges");
            if (VTSInfos.Editor)
            {
                SetDisplayFromDevice(VTSPlayer.Instance.LaunchInfo.Device);
            }
            
            _content.Init();
        }

        /// <summary>
        /// Only the smartphone case changes the layout, and other devices keep the existing one.
        /// </summary>
        private void SetDisplayFromDevice(EDevice device)
        {
            switch(device) 
            {
                case EDevice.Smartphone:
                    _content.transform.FitParentRect();
                    break;
            }
        }
    }
}
