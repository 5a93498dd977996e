/*
 * A gaze reticle shows a dot, a cross or a filling circle, and sends submit events to the Button
 * or Toggle under the player's gaze. The gaze input module calls OnGazeStart and OnGazeExit. These
 * resolve the target Selectable and its UIVRInteraction settings, then either start a timed fill,
 * submit at once, or show a cross when the target is disabled. Update polls the shared fields
 * every frame. It cancels a running fill if its target goes away, and starts an interaction for a
 * target that becomes enabled later. StopInteraction clears all of this state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR
{
    public class GvrReticle : MonoBehaviour, IGvrGazePointer
    {
        [SerializeField] CanvasGroup _uiContainer;
        [SerializeField] Image _growImage;
        [SerializeField] GameObject _point;
        [SerializeField] GameObject _cross;
        /// <summary>
        /// Both angles are in degrees and are only read by GetPointerRadius.
        /// </summary>
        [SerializeField] float _kReticleMinInnerAngle;
        [SerializeField] float _kReticleGrowthAngle = 0.5f;

        private PointerEventData _pointerEvent;
        private Selectable _targetSelectable;
        private UIVRInteraction _vrInteraction;
        /// <summary>
        /// Holds the AutoClick fill tween while a countdown runs and is null otherwise; Update
        /// chooses its branch on this field.
        /// </summary>
        private Tweener _ongoingInteraction;


        void Start()
        {
            // One pointer event is built here and reused for every submit this reticle sends.
            _pointerEvent = new PointerEventData(EventSystem.current);
            _uiContainer.alpha = 0;
            _growImage.fillAmount = 0;
           ShowCross(false);
        }

        void OnEnable()
        {
            // Registers in a static slot, so only the most recently enabled reticle gets gaze
            // callbacks, and disabling any reticle empties the slot.
            GazeInputModule.GazePointer = this;
        }

        void OnDisable()
        {
            GazeInputModule.GazePointer = null;
        }


        public void OnGazeEnabled() { }
        public void OnGazeDisabled() { }

        public void OnGazeStart(Camera camera, GameObject targetObject, Vector3 intersectionPosition, bool isInteractive)
        {
            _targetSelectable = null;

            if (IsValidSelectable(targetObject))
            {
                _targetSelectable = targetObject.GetComponent<Selectable>();
            }
            // The parent is checked after the object, so when both carry a Button or Toggle the
            // parent wins; gazing at a child graphic still selects its control.
            Transform parent = targetObject.transform.parent;
            if(parent != null && IsValidSelectable(parent.gameObject))
            {
                _targetSelectable = parent.GetComponent<Selectable>();
            }


            if (_targetSelectable != null)
            {
                // The component is added when missing, so every gazed Button or Toggle gets the
                // default settings.
                _vrInteraction = _targetSelectable.GetOrAddComponent<UIVRInteraction>();
                if (_vrInteraction.Enable && _targetSelectable.interactable)
                {
                    StartInteraction();
                }
                else
                {
                    // _vrInteraction stays set here, so Update starts the interaction once the
                    // target becomes enabled and interactable.
                    ShowCross(true);
                }
            }
        }

        static bool IsValidSelectable(GameObject target)
        {
            return target.HasComponent<Button>() || target.HasComponent<Toggle>();
        }

        public void OnGazeStay(Camera camera, GameObject targetObject, Vector3 intersectionPosition, bool isInteractive) { }

        public void OnGazeExit(Camera camera, GameObject targetObject)
        {
            if(_vrInteraction != null)
            {
                StopInteraction();
                FadeOut();
            }
        }

        public void OnGazeTriggerStart(Camera camera) { }

        public void OnGazeTriggerEnd(Camera camera) { }

        public void GetPointerRadius(out float innerRadius, out float outerRadius)
        {
            // Example: a minimum of 0° and a growth of 0.5° give an inner radius of 2·tan(0) = 0
            // and an outer radius of 2·tan(0.00873 rad) ≈ 0.0175.
            float min = Mathf.Deg2Rad * _kReticleMinInnerAngle;
            float max = Mathf.Deg2Rad * (_kReticleMinInnerAngle +_kReticleGrowthAngle);
            innerRadius = 2 * Mathf.Tan(min);
            outerRadius = 2 * Mathf.Tan(max);
        }

        private void StartInteraction()
        {
            _vrInteraction = _targetSelectable.GetOrAddComponent<UIVRInteraction>();
            ShowCross(false);
            switch (_vrInteraction.InteractionType)
            {
                case EVRInteraction.AutoClick:
                    if(_vrInteraction.ShowCircle)
                    {
                        Tweener.Begin(_uiContainer.gameObject, 0.2f, true)
                            .Visible()
                            .Smooth(true, true);
                    }
                    else
                    {
                        FadeOut();
                    }
                    // The fill is reset first so the tween runs from 0 to 1 over TimeToClick
                    // seconds; its callback submits and empties the fill again.
                    _growImage.fillAmount = 0;
                    _ongoingInteraction = Tweener.Begin(_growImage.gameObject, _vrInteraction.TimeToClick, false)
                                               .AddInterpolator(new FloatInterpolator(_growImage.fillAmount, 1f, v => _growImage.fillAmount = v))
                                               .SetCallback(()=> { Submit(_pointerEvent); _growImage.fillAmount = 0f; });
                    break;
                case EVRInteraction.InstantClick:
                    // The submit fires on first gaze, and StopInteraction then clears
                    // _vrInteraction so Update does not fire it again every frame.
                    ExecuteEvents.Execute(_vrInteraction.gameObject, _pointerEvent, ExecuteEvents.submitHandler);
                    StopInteraction();
                    break;
            }
        }

        private void Submit(PointerEventData pointer)
        {
            if (_vrInteraction != null)
            {
                _uiContainer.alpha = 0;
                // The pop effect copies the grow image's sprite and colour, then scales to 1.5
                // over 0.4 s while hiding, and destroys itself afterwards.
                GameObject pop = new GameObject("ReticlePopEffect");
                _growImage.transform.AddChildNormalized(pop);
                pop.transform.localEulerAngles = Vector3.zero;
                pop.GetOrAddComponent<RectTransform>().FitParentRect();
                pop.AddComponent<CanvasGroup>();
                // It is moved out of the container so that setting the container's alpha to 0
                // above does not hide it.
                pop.transform.SetParent(_uiContainer.transform.parent);
                var popImage = pop.AddComponent<Image>();
                popImage.sprite = _growImage.sprite;
                popImage.color = _growImage.color;
                Tweener.Begin(pop, 0.4f)
                    .Scale(1.5f)
                    .Smooth(true, false)
                    .Hidden()
                    .SetCallback(() => Destroy(pop));
                ExecuteEvents.Execute(_vrInteraction.gameObject, pointer, ExecuteEvents.submitHandler);
            }
            else
            {
                FadeOut();
            }
            // Clearing the state afterwards means a further auto click needs a new OnGazeStart.
            StopInteraction();
        }

        public void StopInteraction()
        {
            if(_ongoingInteraction != null)
            {
                _ongoingInteraction.Stop(false);
                _ongoingInteraction = null;
            }
            _targetSelectable = null;
            _vrInteraction = null;
            ShowCross(false);
        }

        private void ShowCross(bool showCross)
        {
            _cross.SetActive(showCross);
            _point.SetActive(!showCross);
        }
        private void Update()
        {
            if (_ongoingInteraction != null)
            {
                // A destroyed target compares equal to null in Unity, so a countdown whose target
                // has gone is cancelled and the reticle fades.
                if (_vrInteraction == null || _targetSelectable == null)
                {
                    StopInteraction();
                    FadeOut();
                }
            }
            else if(_vrInteraction != null && _vrInteraction.Enable && _targetSelectable.interactable)
            {
                StartInteraction();
            }
        }

        private void FadeOut()
        {
            Tweener.Begin(_uiContainer.gameObject, 0.1f, true)
                .Hidden()
                .Smooth(true, true);
        }
    }
}
