/*
 * Base for binds: bind direction, per-side echo-guard flags, a destroyed flag, teardown and an
 * ownership test.
 */
namespace SYDENOR {
    public abstract class AbstractBind {
        public EBindType BindType { get; set; }
        protected bool _allowSourceUpdate = true, _allowTargetUpdate = true, _destroyed = false;

        public abstract void Destroy();

        public abstract bool Handles(object value);
    }
}
