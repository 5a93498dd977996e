/*
 * Gives MonoBehaviours a list of binds that is destroyed along with the GameObject, and builds on
 * it an observable-value base class for UI components. BoundBehaviour collects binds and destroys
 * them all in OnDestroy. ObservableBehaviour<T, C> exposes a value of type T tied to a component C
 * found lazily on the same GameObject. It raises OnValueChanged when a subclass reports a change,
 * and creates value binds with itself as the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class BoundBehaviour : MonoBehaviour
    {
        #region Public properties
        public List<AbstractBind> Binds { get; private set; } = new List<AbstractBind>();
        #endregion

        #region Protected methods
        /// <summary>
        /// The bind is also recorded on the source when that source is itself a BoundBehaviour,
        /// unless it is already there, so destroying either end destroys the bind.
        /// </summary>
        protected AbstractBind AddBind<S>(IObservableValue<S> source, AbstractBind bind)
        {
            Binds.Add(bind);

            if (source is BoundBehaviour)
            {
                BoundBehaviour observableSource = (BoundBehaviour)source;
                if (observableSource != null && !observableSource.Binds.Contains(bind))
                {
                    observableSource.Binds.Add(bind);
                }
            }
            return bind;
        }
        #endregion

        #region Public methods
        public void AddBind(AbstractBind bind)
        {
            Binds.Add(bind);
        }

        public void RemoveBind(AbstractBind bind)
        {
            Binds.Remove(bind);
        }

        public void DestroyAllBinds()
        {
            foreach (var b in Binds)
                b.Destroy();

            Binds.Clear();
        }
        #endregion

        #region Unity methods
        protected virtual void OnDestroy()
        {
            DestroyAllBinds();
            // Binds is null from here on, so no bind may be added or removed once the behaviour is
            // destroyed.
            Binds = null;
        }
        #endregion
    }

    public abstract class ObservableBehaviour<T, C> : BoundBehaviour, IObservableValue<T> where C : Component
    {
        #region Private members
        private C _target = null;

        private string _hierarchyNames = null;
        #endregion

        #region Public properties
        public abstract T Value { get; set; }

        public C Target
        {
            get
            {
                // The component is looked up once and cached; Unity's null check also treats a
                // destroyed component as null, so the lookup repeats in that case.
                if (_target == null)
                {
                    try
                    {
                        _target = gameObject.GetComponent<C>();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }

                    // _hierarchyNames is only filled in Awake, so a lookup that fails before Awake
                    // reports an empty path.
                    if (_target == null)
                        throw new BindException("UnhandledException : The expected script " + typeof(C) + " wasn't found on GameObject " + _hierarchyNames);
                }
                return _target;
            }
            protected set
            {
                _target = value;
            }
        }
        #endregion

        #region Unity methods
        void Awake()
        {
            _hierarchyNames = transform.GetHierarchyNames();
            OnInit();
        }

        protected virtual void OnInit() { }
        #endregion

        #region Protected methods
        protected void OnUpdateSource(T value)
        {
            // Subclasses call this when their component's value changes; old and new are both the
            // new value because the earlier one is not kept.
            OnValueChanged(this, value, value);
        }
        #endregion

        #region Public events
        /// <summary>
        /// Starting with an empty handler means raising the event never needs a null check.
        /// </summary>
        public event ValueChangedEvent<T> OnValueChanged = (a, b, c) => { };
        #endregion

        #region Public methods
        public ValueBind<T> Bind(IObservableValue<T> source)
        {
            return Bind(source, EBindType.TwoWay);
        }

        public ValueBind<T> Bind(IObservableValue<T> source, EBindType bindType)
        {
            // This object is the bind's target, and AddBind also registers the bind on the source
            // when the source is a BoundBehaviour.
            var bind = new ValueBind<T>(source, this, bindType);
            AddBind(source, bind);
            return bind;
        }

        public ValueConverterBind<S, T> ConverterBind<S>(IObservableValue<S> source)
        {
            return ConverterBind<S>(source, EBindType.TwoWay);
        }

        public ValueConverterBind<S, T> ConverterBind<S>(IObservableValue<S> source, EBindType bindType)
        {
            var bind = new ValueConverterBind<S, T>(source, this, bindType);
            AddBind(source, bind);
            return bind;
        }
        #endregion
    }
}
