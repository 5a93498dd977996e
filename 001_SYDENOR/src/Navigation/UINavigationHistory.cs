/*
 * Draws a breadcrumb of the current context and its ancestors, and wires back and forward buttons
 * to a NavigationManager. After Init subscribes to OnPostContextSet, each context change takes one
 * of two paths. If the new context, or its nearest displayed ancestor, is already on the path, the
 * existing items are only re-shaded; otherwise the path is rebuilt from scratch. Items are created
 * only for contexts with DisplayInHistory, yet every context on the chain is remembered in
 * _contexts for the next comparison.
 */
namespace SYDENOR.Navigation
{
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.Collections.Generic;

    public class UINavigationHistory : MonoBehaviour
    {
        #region Members

        [SerializeField]
        private Button _previousButton;
        [SerializeField]
        private Button _nextButton;

        [SerializeField]
        private HorizontalLayoutGroup _pathLayout;

        private NavigationManager _navigationManager;
        /// <summary>
        /// The full chain from the last rebuilt context up to the root, including contexts that are
        /// not shown.
        /// </summary>
        private List<NavigationContext> _contexts = new List<NavigationContext>();

        /// <summary>
        /// Default item prefab name; a context's own ItemPrefabName takes precedence.
        /// </summary>
        public string ItemPrefabName { get; set; }

        #endregion // Members

        #region Methods

        #region Init

        public void Init(NavigationManager navigationManager)
        {
            this._navigationManager = navigationManager;
            this._navigationManager.OnPostContextSet += this.OnContextChanged;

            if (this._previousButton != null)
            {
                this._previousButton.AddListener(navigationManager.GoToPrevious);
            }

            if (this._nextButton != null)
            {
                this._nextButton.AddListener(navigationManager.GoToNext);
            }

            // Draws the initial state for whatever context is already current.
            this.OnContextChanged(null, navigationManager.Current);
        }

        #endregion // Init

        private void OnContextChanged(NavigationContext previousContext, NavigationContext newContext)
        {
            if (this._previousButton != null)
            {
                // One history entry is the current context, so going back needs at least two.
                this._previousButton.interactable = this._navigationManager.HistoryCount > 1;
            }

            if (this._nextButton != null)
            {
                this._nextButton.interactable = this._navigationManager.NextCount > 0;
            }

            // A hidden context whose nearest displayed ancestor is already drawn keeps the
            // existing path and only changes its shading.
            if (this._contexts.Count > 0 && !newContext.DisplayInHistory)
            {
                NavigationContext updateContext = newContext;

                while (updateContext != null && !updateContext.DisplayInHistory)
                {
                    updateContext = updateContext.Parent;
                }

                if (updateContext != null && this._contexts.ContainsOne(c => Equals(c, updateContext)))
                {
                    this.UpdateHistoryItems(newContext);
                    return;
                }
            }

            if (this._contexts.ContainsOne(context => context.Equals(newContext)))
            {
                this.UpdateHistoryItems(newContext);
                return;
            }

            this._contexts.Clear();

            // Destroy children:
            foreach (object child in this._pathLayout.transform)
            {
                Destroy(((Transform) child).gameObject);
            }

            // The type name of UINavigationHistoryItem is the fallback prefab name.
            string prefabName = this.ItemPrefabName ?? typeof(UINavigationHistoryItem).Name;

            // Walks from the new context up to the root. Each item is moved to first sibling, so
            // the root ends up leftmost and the new context rightmost.
            while (newContext != null)
            {
                this._contexts.Add(newContext);
                if (newContext.DisplayInHistory)
                {
                    UINavigationHistoryItem item = Prefabs.Instantiate<UINavigationHistoryItem>(newContext.ItemPrefabName ?? prefabName);
                    this._pathLayout.transform.AddChildNormalized(item, true);
                    item.Init(newContext);
                    item.transform.SetAsFirstSibling();

                    // A copy is needed because the loop reassigns newContext; capturing it
                    // directly would leave every button seeing null.
                    NavigationContext tmpContext = newContext;
                    item.Button.AddListener(() =>  this._navigationManager.SetAndRegisterContext(tmpContext));
                }

                newContext = newContext.Parent;
            }
        }

        private void UpdateHistoryItems(NavigationContext newContext)
        {
            NavigationContext actualContext = newContext;

            while (actualContext != null && !actualContext.DisplayInHistory)
            {
                actualContext = actualContext.Parent;
            }

            // Children are in root-first order: items up to and including the nearest displayed
            // context stay at full opacity, and later ones are dimmed. Example: with the path Root
            // > A > B and A current, Root and A stay full and B is dimmed.
            bool deactivate = false;
            
            foreach (object child in this._pathLayout.transform)
            {
                UINavigationHistoryItem item = ((Transform)child).GetComponent<UINavigationHistoryItem>();
                item.UpdateOnContextChange(!deactivate);

                if (item.Context.Equals(actualContext))
                {
                    deactivate = true;
                }
            }
        }

        private void OnDestroy()
        {
            if (this._navigationManager != null)
            {
                // Unsubscribes so the manager no longer calls into a destroyed component.
                this._navigationManager.OnPostContextSet -= this.OnContextChanged;
            }
        }

        #endregion // Methods
    }
}
