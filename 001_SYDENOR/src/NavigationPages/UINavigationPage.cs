/*
 * Base for pages shown by UINavigationPageManager: OnInit receives the page being replaced,
 * OnDestroyPage destroys the page's object by default, and destruction clears the link to the
 * context.
 */
namespace SYDENOR.NavigationPages
{
    using UnityEngine;

    public abstract class UINavigationPage : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// The context attached to this page.
        /// </summary>
        public NavigationPageContext Context { get; set; }

        #endregion // Properties

        #region MonoBehaviour

        public virtual void OnInit(UINavigationPage previousPage)
        { }

        public virtual void OnDestroyPage(UINavigationPage newPage)
        {
            Destroy(this.gameObject);
        }

        #endregion // MonoBehaviour

        protected virtual void OnDestroy()
        {
            this.Context = null;
        }
    }
}
