/*
 * A button that opens the documentation for Key through VTSUtils.OpenDoc and adds a WebLinkCursor
 * to its object; a click with an empty key does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIOpenDocButton : MonoBehaviour
    {
        [SerializeField]
        private string _key;

        public string Key
        {
            get => _key;
            set => _key = value;
        }

        private void Start()
        {
            // Needs a Button on the same object.
            GetComponent<Button>().AddListener(OpenURL);
            this.GetOrAddComponent<WebLinkCursor>();
        }

        private void OpenURL()
        {
            if (string.IsNullOrEmpty(_key))
                return;
            VTSUtils.OpenDoc(_key);
        }
    }
}
