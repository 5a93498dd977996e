/*
 * Disk-shaped menu. After the base class creates the choices, each one is given its index and an
 * equal share of 360°, and the choices are expected to be UIMenuChoice_Disk. Refreshing the title
 * also rescales the choice container, enlarging it when no title is visible.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMenu_Disk : UIMenu
    {
        //---------------------------------------------------------------------

        protected override void OnInit()
        {
            base.OnInit();

            // Example: 5 choices give slices of 72°.
            float sectionAngle = 360f / Choices.Count;

            for (int i = 0; i < Choices.Count; ++i)
            {
                (Choices[i] as UIMenuChoice_Disk).Init(i, sectionAngle);
            }
        }

        public override void RefreshTitle(string forcedTitle)
        {
            base.RefreshTitle(forcedTitle);

            // Adapat menu scale depending on title presence and device type
            float scale = VTSPlayer.UIScale;
            // Without a visible title, the disk grows by more on smaller devices. For example, a
            // smartphone uses UIScale × 1.3.
            if (!HasVisibleTitle())
            {
                EDevice device = VTSPlayer.Instance.GetDevice();

                if (device == EDevice.Smartphone)
                {
                    scale *= 1.3f;
                }
                else if (device == EDevice.Tablet)
                {
                    scale *= 1.15f;
                }
                else
                {
                    scale *= 1.1f;
                }
            }
            // Applied on every refresh, so it follows changes in whether the title is visible.
            _choicesContainer.SetLocalScale(scale);
        }
    }
}
