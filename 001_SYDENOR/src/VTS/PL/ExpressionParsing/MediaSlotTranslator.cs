/*
 * Component that tweens a scenery media's GameObject toward a target media slot. It moves position
 * and rotation, and an added Vector2 interpolator resizes the media from its current size to the
 * slot's size through SetSize. Init starts the tween after the delay, and Stop halts it and
 * destroys the component.
 */
using UnityEngine;
using SYDENOR.VTS.SceneMedia;
namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class MediaSlotTranslator : MonoBehaviour
    {
        Tweener _tweener;

        public void Init(SceneryMedia sourceSlot, MediaSlot targetSlot, float duration, float delay)
        {
            _tweener = Tweener.Begin(gameObject, duration, false)
                .Smooth(true, true, 2)
                .Position(targetSlot.Position.Value, false)
                .Rotation(targetSlot.Rotation.Value, true)
                .AddInterpolator(new Vector2Interpolator(
                    sourceSlot.GetSize(),
                    targetSlot.Size.Value,
                    new InterpSetter<Vector2>(v => { sourceSlot.SetSize(v); })));
            _tweener.SetDelay(delay);
        }

        public void Stop()
        {
            Tweener.StopRef(ref _tweener);
            Destroy(this);
        }
    }
}
