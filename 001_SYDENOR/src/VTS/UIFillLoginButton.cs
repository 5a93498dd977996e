/*
 * Destroys its whole GameObject, required Button included, as soon as Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    [RequireComponent(typeof(Button))]
    public class UIFillLoginButton : MonoBehaviour
    {
        void Start() {
            Destroy(gameObject);
        }
    }
}
