/*
 * Drives a target object from a toggle's state: either its active state or, with _setInteractable,
 * its interactability. Start fills in the toggle and the target from this object when they are
 * unset, subscribes to the toggle, and applies the current state only when _auto is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UICopyToggle : MonoBehaviour
    {
        [SerializeField] private bool _setInteractable;
        [SerializeField] private bool _reversed;
        [SerializeField] private bool _translucentIfNotInteractable = true;
        [SerializeField] private bool _auto = true;
        [SerializeField] private Toggle _sourceToggle;
        [SerializeField] private GameObject _target;

        private void Start()
        {
            if (_sourceToggle == null)
            {
                _sourceToggle = GetComponent<Toggle>();
            }

            if (_target == null)
            {
                _target = gameObject;
            }

            if (_sourceToggle != null)
            {
                _sourceToggle.AddListener(UpdateObjectState);
                if (_auto)
                {
                    UpdateObjectState(_sourceToggle.isOn);
                }
            }
        }

        private void UpdateObjectState(bool toggleValue)
        {
            // _reversed inverts the mapping: reversed and on gives false, reversed and off gives
            // true.
            var show = toggleValue != _reversed;

            if (_setInteractable)
            {
                Selectable selectable;
                if (_target.TryGetComponent(out selectable))
                {
                    selectable.interactable = show;
                }
                else
                {
                    // Without a Selectable, a CanvasGroup (added if missing) stands in for it.
                    // Alpha is 1 when shown, otherwise 0.5, or 0 with translucency off. Raycasts
                    // and interaction are blocked whenever the target is not shown.
                    var canvas = _target.GetOrAddComponent<CanvasGroup>();
                    canvas.alpha = show ? 1 : (_translucentIfNotInteractable ? .5f : 0);
                    canvas.blocksRaycasts = show;
                    canvas.interactable = show;
                }
            }
            else
            {
                _target.SetActive(show);
            }
        }
    }
}
