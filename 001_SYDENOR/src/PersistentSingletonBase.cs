using UnityEngine;

namespace SYDENOR
{
    public abstract class PersistentSingletonBase : MonoBehaviour
    {
        // A container for all our persistent singletons. Useful !
        private static GameObject _globalContainer;

        /// <summary>
        /// Every persistent singleton is parented to one container that survives scene loads, so
        /// DontDestroyOnLoad is called once, not once per singleton.
        /// </summary>
        protected virtual void Awake()
	    {
		    // we prepare the global container for all our persistent systems
		    if (Application.isPlaying)
		    {
                if (_globalContainer == null)
                {
                    // we create a new empty game object that will be our global systems container
                    _globalContainer = new GameObject("[PersistentSingletonContainer]");

                    // we make it persistent
				    GameObject.DontDestroyOnLoad(_globalContainer);
                }

                // we set the parent of our systems to be this global container
			    _globalContainer.transform.AddChildNormalized(this.transform, true);
            }
        }
    }
}
