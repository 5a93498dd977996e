/*
 * Binds a navigation context to a page prefab. Opening the context instantiates the page, links it
 * back to the context and hands it to UINavigationPageManager, which parents it and destroys the
 * page shown before. Closing only forgets the page unless DestroyPageWhenClosed is set, so a page
 * normally stays on screen until the next page replaces it.
 */
namespace SYDENOR.NavigationPages
{
    using SYDENOR.Navigation;
    using UnityEngine;

    public abstract class NavigationPageContext : NavigationContext
    {
        #region Properties

        public string PrefabName { get; private set; }
        public UINavigationPage CurrentPage { get; private set; }
        public bool DestroyPageWhenClosed { get; private set; }

        #endregion // Properties

        #region Constructors

        public NavigationPageContext(string prefabName)
        {
            this.PrefabName = prefabName;
        }

        public NavigationPageContext(string prefabName, Color color) : base(color)
        {
            this.PrefabName = prefabName;
        }

        #endregion // Constructors

        public override void OnOpen()
        {
            base.OnOpen();

            this.CurrentPage = Prefabs.Instantiate<UINavigationPage>(this.PrefabName);
            this.CurrentPage.Context = this;
            UINavigationPageManager.Instance.DisplayPage(this.CurrentPage);
        }

        public override void OnClose()
        {
            base.OnClose();

            if (this.DestroyPageWhenClosed)
            {
                this.CurrentPage.OnDestroyPage(null);
            }
            this.CurrentPage = null;
        }
    }
}
