/*
 * Each frame copies the color of a configured source Graphic onto the Graphic on this object, once
 * Start has cached it; nothing happens while either one is missing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UICopyColor : MonoBehaviour
    {
        [SerializeField] private Graphic _source;

        private Graphic _target;
        
        void Start()
        {
            _target = GetComponent<Graphic>();
        }

        private void Update()
        {
            if (_target != null && _source != null)
            {
                _target.color = _source.color;
            }
        }
    }
}
