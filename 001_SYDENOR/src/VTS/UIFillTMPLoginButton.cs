/*
 * Removes the whole GameObject carrying it, its required Button included, as soon as Start runs,
 * so nothing of it stays in the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR.VTS
{
    [RequireComponent(typeof(Button))]
    public class UIFillTMPLoginButton : MonoBehaviour
    {
        void Start() {
            Destroy(gameObject);
        }

        // Update is called once per frame
        void Update()
        {
        }
        
    }
}
