/*
 * Keeps the single page currently on screen.
 */
namespace SYDENOR.NavigationPages
{
    using UnityEngine;
    
    public class UINavigationPageManager : Singleton<UINavigationPageManager>
    {
        #region Properties

        public UINavigationPage CurrentPage { get; private set; }

        #endregion // Properties

        public void DisplayPage(UINavigationPage newPage)
        {
            UINavigationPage previousPage = this.CurrentPage;
            this.CurrentPage = newPage;

            // The new page is parented, stretched to fill this object and initialized before the
            // previous one is torn down, so OnInit can still reach the old page; a null page just
            // removes the current one.
            if (newPage != null)
            {
                newPage.transform.SetParent(this.transform);
                newPage.GetComponent<RectTransform>().FitParentRect();
                newPage.OnInit(previousPage);
            }

            if (previousPage != null)
            {
                previousPage.OnDestroyPage(newPage);
            }
        }
    }
}
