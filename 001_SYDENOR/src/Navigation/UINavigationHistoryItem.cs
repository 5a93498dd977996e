/*
 * Renders one breadcrumb entry for a context: its name, its color on every listed image, and a
 * separator shown only when the context has a parent. The history widget calls Init once and
 * UpdateOnContextChange on each later change; subclasses extend OnInit.
 */
namespace SYDENOR.Navigation
{
    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    public class UINavigationHistoryItem : MonoBehaviour
    {
        #region Properties

        public Button Button => this._button;
        public NavigationContext Context { get; private set; }

        #endregion // Properties

        #region Members

        [SerializeField]
        private Image[] _colored;
        [SerializeField]
        private TMP_Text _text;
        [SerializeField]
        private GameObject _separator;
        [SerializeField]
        private Button _button;

        #endregion // Members

        #region Methods

        public void Init(NavigationContext context)
        {
            this.Context = context;

            this.Context.SetDisplayedName(this._text);

            foreach (Image colored in this._colored)
            {
                colored.color = context.Color;
            }

            if (this._separator != null)
            {
                this._separator.SetActive(context.HasParent);
            }

            this.OnInit();
        }

        protected virtual void OnInit()
        { }

        public virtual void UpdateOnContextChange(bool activated)
        {
            this.Context.SetDisplayedName(this._text);
            // Items past the current position on the path are dimmed to 60% opacity instead of
            // being removed.
            this.gameObject.SetOpacity(activated ? 1f : 0.6f);
        }

        #endregion // Methods
    }
}
