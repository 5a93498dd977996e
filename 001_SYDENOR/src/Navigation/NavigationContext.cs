/*
 * Models one node of a navigation tree. Each context has an optional Parent, and a context flagged
 * NeedParent depends on that parent being open. Open walks up and opens required ancestors before
 * the context itself. Close walks the same chain back down, stopping at any ancestor the incoming
 * context still needs, so shared parents stay open across a switch. The manager drives Open and
 * Close, subclasses react through OnOpen and OnClose, and history widgets read Color, TextGetter
 * and ItemPrefabName to draw the breadcrumb.
 */
namespace SYDENOR.Navigation
{
    using UnityEngine;

    public abstract class NavigationContext
    {
        #region Delegates

        public delegate StringData NavigationTextGetter();

        #endregion // Delegates

        #region Properties

        public bool Opened { get; set; }
        public NavigationContext Parent { get; set; }
        public bool HasParent => this.Parent != null;
        public bool NeedParent { get; set; }
        public bool NeedSubContext { get; set; }

        /// <summary>
        /// A context can stack on the same level if the Parent is kept but
        /// this should not be shown in navigation history.
        /// </summary>
        public bool DisplayInHistory { get; set; }
        public Color Color { get; set; }
        public bool DisplayColorInHistory { get; protected set; }
        public NavigationTextGetter TextGetter { get; protected set; }

        /// <summary>
        /// If null, the UINavigationHistory will use the default UINavigationHistoryItem prefab.
        /// </summary>
        public string ItemPrefabName { get; protected set; }

        #endregion // Properties

        #region Constructors

        public NavigationContext() : this(Color.white)
        { }

        public NavigationContext(Color color)
        {
            this.Color = color;
            this.DisplayInHistory = false;
        }

        #endregion // Constructors

        #region Family

        /// <param name="context"> The sub context to test. </param>
        public bool IsNeededAncestorOf(NavigationContext context)
        {
            // True only if every link from context up to this has NeedParent set. Example: with A
            // <- B <- C, where B and C both need their parent, A is a needed ancestor of C; if B
            // does not need its parent, the check fails at B.
            return context != null
                && context.NeedParent
                && (context.Parent == this || this.IsNeededAncestorOf(context.Parent));
        }

        public bool IsAncestorOf(NavigationContext context)
        {
            return context != null && (context.Parent == this || this.IsAncestorOf(context.Parent));
        }

        public T GetContextInParent<T>() where T: NavigationContext
        {
            T result = this as T;
            if (result != null)
            {
                return result;
            }

            // Returns this when it is a T, otherwise the nearest ancestor that is one, or null
            // once the root is passed.
            return this.Parent != null ? this.Parent.GetContextInParent<T>() : null;
        }

        #endregion // Family

        #region Open/Close

        public void Open()
        {
            if (this.Opened)
            {
                return;
            }

            // Required parents open first, so their OnOpen runs before this one's; a parent that
            // is already open returns at once.
            if (this.NeedParent && this.HasParent)
            {
                this.Parent.Open();
            }

            // Opened is set before OnOpen, so an Open call made again from inside the hook is
            // ignored.
            this.Opened = true;
            this.OnOpen();
        }

        public virtual void OnOpen()
        { }

        public void Close(NavigationContext newContext)
        {
            // Stays open when the incoming context depends on it, which keeps a shared ancestor
            // alive; a null newContext never matches, so the whole chain closes.
            if (!this.Opened || this.IsNeededAncestorOf(newContext))
            {
                return;
            }

            this.OnClose();
            this.Opened = false;

            // The climb stops once the parent is the incoming context itself.
            if (this.NeedParent && this.HasParent && this.Parent != newContext)
            {
                this.Parent.Close(newContext);
            }
        }

        public virtual void OnClose()
        { }

        #endregion // Open/Close

        #region Display

        public virtual void SetDisplayedName(TMPro.TMP_Text label)
        {
            if (this.TextGetter != null)
            {
                // Null or empty text shows as an ellipsis; without a TextGetter the label gets the
                // same placeholder.
                label.ConverterBind(this.TextGetter()).SetConverters(arg => string.IsNullOrEmpty(arg) ? "..." : arg, arg => arg);
                return;
            }
            label.text = "...";
        }

        #endregion // Display
    }
}
