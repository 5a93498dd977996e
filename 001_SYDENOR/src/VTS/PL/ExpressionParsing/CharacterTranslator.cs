/*
 * Component that tweens its GameObject toward a character slot's position and rotation over the
 * given duration, starting after the given delay. Init starts the tween, and Stop halts it and
 * destroys this component.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class CharacterTranslator : MonoBehaviour
    {
        Tweener _tweener;

        public void Init(CharacterSlot slot, float duration, float delay)
        {
            _tweener = Tweener.Begin(gameObject, duration, false)
                .Smooth(true, true, 2)
                .Position(slot.Position.Value, false)
                .Rotation(slot.Rotation.Value, true);
            _tweener.SetDelay(delay);
        }

        public void Stop()
        {
            Tweener.StopRef(ref _tweener);
            Destroy(this);
        }
    }
}
