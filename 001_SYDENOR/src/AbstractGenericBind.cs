/*
 * Holds a source and a target plus the direction rules, and runs the bind's lifecycle:
 * construction syncs once and then subscribes, Destroy unsubscribes and drops both references.
 * Subclasses supply the sync and subscription logic and push every change through TryUpdateTarget
 * or TryUpdateSource.
 */
using System;

namespace SYDENOR {
    // used for binding different source/target typed objects normally not supported with Observables
    public abstract class AbstractGenericBind<OS, OT> : AbstractBind {
        public OS Source { get; private set;  }
        public OT Target { get; private set; }

        protected AbstractGenericBind(OS source, OT target) : this(source, target, EBindType.TwoWay) { }

        protected AbstractGenericBind(OS source, OT target, EBindType bindType) {
            if (source == null)
                throw new ArgumentException("Bind source cannot be null");
            if (target == null)
                throw new ArgumentException("Bind target cannot be null");

            Source = source;
            Target = target;
            BindType = bindType;
            // UpdateBind runs before SubscribeToEvents and inside the base constructor, so a
            // subclass constructor body has not run yet when the first sync happens.
            UpdateBind();
            SubscribeToEvents();
        }

        protected abstract void UpdateBind();
        protected abstract void SubscribeToEvents();
        protected abstract void UnsubscribeFromEvents();

        protected void TryUpdateTarget(Action action) {
            // Skipped while a target-to-source update is in progress, so the source event that
            // update raises does not echo back, and always for OneWayToSource binds.
            if (!_allowTargetUpdate || BindType == EBindType.OneWayToSource)
                return;

            // Exceptions are logged rather than thrown, and the guard flag is restored in both
            // cases.
            _allowSourceUpdate = false;
            try {
                action();
            } catch (Exception e) {
                Utils.LogError(e.ToString());
            }
            _allowSourceUpdate = true;
        }

        protected virtual void TryUpdateSource(Action action) {
            if (!_allowSourceUpdate || BindType == EBindType.OneWay)
                return;

            _allowTargetUpdate = false;
            try {
                action();
            } catch (Exception e) {
                Utils.LogError(e.ToString());
            }
            _allowTargetUpdate = true;
        }

        public override void Destroy() {
            if (_destroyed)
                return;
            _destroyed = true;

            UnsubscribeFromEvents();
            Source = default(OS);
            Target = default(OT);
        }

        public override bool Handles(object value) {
            return (object)Source == value || (object)Target == value;
        }
    }
}
