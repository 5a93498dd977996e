/*
 * Loops three elements sideways in a four-step Tweener chain: an instant hidden jump to the right,
 * a visible slide back to the start, a slide left by TRANSLATION, then a further slide left while
 * hiding, before starting over. Start gives the elements the delays 0, 0.1 and 0.2 s so they move
 * one after another.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public class UILoadingConnexion : MonoBehaviour
    {
        private const float DURATION = 0.2f;
        private const float DIRECTION = 50f;
        private const float TRANSLATION = 25f;

        [SerializeField]
        private GameObject _firstElement;

        [SerializeField]
        private GameObject _secondElement;
        [SerializeField]
        private GameObject _thirdElement;
        /// <summary>
        /// The struct is passed by value, and each callback captures its own copy. Setting delay to
        /// 0 in Step4 therefore carries into the next Step1 and Step2, so the stagger only applies
        /// on the first cycle.
        /// </summary>
        struct ObjectToAnimate
        {
            public float step1;
            public float step2;
            public float step3;
            public float step4;
            public GameObject theGameObject;
            public float duration;
            public float delay;
        }

        void Start()
        {
            InitAnimStartElement(_firstElement, DIRECTION, DURATION, 0);
            InitAnimStartElement(_secondElement, DIRECTION, DURATION, 0.1f);
            // The third delay reuses DURATION, which is 0.2 s.
            InitAnimStartElement(_thirdElement, DIRECTION, DURATION, DURATION);
        }

        private void InitAnimStartElement(GameObject theGameObject, float direction, float duration, float delay)
        {
            var anObjectToAnimate = new ObjectToAnimate();
            // Example with a start x of 0: step1 is 50, step2 is 0, step3 is -25 and step4 is -75.
            anObjectToAnimate.step1 = theGameObject.transform.localPosition.x + direction;
            anObjectToAnimate.step2 = theGameObject.transform.localPosition.x;
            anObjectToAnimate.step3 = theGameObject.transform.localPosition.x - TRANSLATION;
            anObjectToAnimate.step4 = theGameObject.transform.localPosition.x - direction - TRANSLATION;
            anObjectToAnimate.theGameObject = theGameObject;
            anObjectToAnimate.duration = duration;
            anObjectToAnimate.delay = delay;
            Step1(anObjectToAnimate);
        }

        void Step1(ObjectToAnimate anObjectToAnimate)
        {
            // A zero-length tween moves the element at once while it is hidden.
            Tweener.Begin(anObjectToAnimate.theGameObject, 0f).Hidden().PositionX(anObjectToAnimate.step1)
                .SetCallback(() =>
                {
                    Step2(anObjectToAnimate);
                });
        }
        void Step2(ObjectToAnimate anObjectToAnimate)
        {
            Tweener.Begin(anObjectToAnimate.theGameObject, anObjectToAnimate.duration).SetDelay(anObjectToAnimate.delay).PositionX(anObjectToAnimate.step2).Visible()
                .SetCallback(() =>
                {
                    Step3(anObjectToAnimate);
                });
        }
        void Step3(ObjectToAnimate anObjectToAnimate)
        {
            Tweener.Begin(anObjectToAnimate.theGameObject, anObjectToAnimate.duration).PositionX(anObjectToAnimate.step3)
                .SetCallback(() =>
                {
                    Step4(anObjectToAnimate);
                });
        }
        void Step4(ObjectToAnimate anObjectToAnimate)
        {
            // Changes only this copy; the lambda below passes it on to Step1.
            anObjectToAnimate.delay = 0;
            Tweener.Begin(anObjectToAnimate.theGameObject, anObjectToAnimate.duration).PositionX(anObjectToAnimate.step4).Hidden()
                .SetCallback(() =>
                {
                    Step1(anObjectToAnimate);
                });
        }
    }
}
