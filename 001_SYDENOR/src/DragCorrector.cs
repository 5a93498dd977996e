using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class DragCorrector : MonoBehaviour
    {
        public int baseTH   = 5;
        public int basePPI  = 210;
        public int dragTH;

        /// <summary>
        /// Scales the drag threshold by screen dpi against 210. For example, 420 dpi gives
        /// 5*420/210 = 10 px. Multiplying before dividing keeps integer truncation to the last
        /// step.
        /// </summary>
        void Start() {
            // SYDENOR Syst√®me de drag to scroll
            // Version enlev√©, Unity √† chang√© son syst√®me de tap / drag dans EventSystem

            // Sur Android, avec l'√©cran utilis√© actuellement, Dpi = 210 (PPI)
            // Il faudait calculer avant si Unity renvoie l'unit√© PPI √©galement sur d'autres appareils, ou pixel
            dragTH = baseTH * ((int)Screen.dpi) / basePPI;

            // Overload de EventSystem.pixelDragThreshold (il ne r√©cup√©rait pas la valeur comme il faut sur MediaPads)
            EventSystem eventS = GetComponent<EventSystem>();
            if(eventS)   { eventS.pixelDragThreshold = dragTH; }
        }
    }
}
