/*
 * Each frame turns a target on or off from the interactable state of the Selectable on this
 * object. With _reversed on, which is the default, the target is active only while that Selectable
 * is not interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIInteractableObserver : MonoBehaviour
    {
        [SerializeField] private GameObject _target;
        [SerializeField] private bool _reversed = true;

        private Selectable _selectable;

        void Awake()
        {
            _selectable = GetComponent<Selectable>();
            UpdateTarget();
        }

        void Update()
        {
            UpdateTarget();
        }

        private void UpdateTarget()
        {
            if (_selectable != null && _target != null)
            {
                var active = _reversed != _selectable.interactable;
                // SetActive is called only when the state actually differs.
                if (_target.activeSelf != active)
                {
                    _target.SetActive(active);
                }
            }
        }
    }
}
