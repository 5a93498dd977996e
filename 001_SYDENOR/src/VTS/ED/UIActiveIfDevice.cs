/*
 * Turns its game object on or off once, in Awake, by matching the enabled device flags against the
 * device that the player reports.
 */
using SYDENOR.VTS.PL;
using UnityEngine;

namespace SYDENOR.VTS.ED
{
    public class UIActiveIfDevice : MonoBehaviour
    {
        [SerializeField]
        private bool _smartphone = true;
        [SerializeField]
        private bool _tablet = true;
        [SerializeField]
        private bool _computer = true;
        
        [SerializeField]
        private bool _web = true;

        private void Awake()
        {
			
            EDevice device = VTSPlayer.I.GetDevice();

            // The web flag does not look at the reported device: in a WebGL build, setting _web
            // keeps the object active even when every device flag is off.
            gameObject.SetActive(
                (_smartphone && device == EDevice.Smartphone) ||
                (_tablet && device == EDevice.Tablet) ||
                (_computer && device == EDevice.Computer) ||
                (_web && AppInfos.WebGL)
            );
			
		}
        
    }
}
