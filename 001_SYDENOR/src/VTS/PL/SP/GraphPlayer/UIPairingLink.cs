/*
 * Draws a straight UI line between two pairing snippets by stretching, centering and rotating its
 * RectTransform, and colors the line along with the snippets at both ends. SetSource must come
 * first, because it caches the RectTransform that every placement uses.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    [RequireComponent(typeof(RectTransform))]
    public class UIPairingLink : MonoBehaviour
    {
        private RectTransform _rectTransform;


        [SerializeField]
        private Graphic[] _graphics;
        public UIPairingSnippet Source { get; private set; }

        public UIPairingSnippet Target { get; private set; }
        
        public void SetSource(UIPairingSnippet source)
        {
            _rectTransform = GetComponent<RectTransform>();
            Source = source;
            UpdatePlacement(CanvasCoords.ControlPos);
        }

        public void SetTarget(UIPairingSnippet target)
        {
            Target = target;
            UpdatePlacement();
        }

        public void UpdatePlacement()
        {
            if (Target == null)
                return;
            UpdatePlacement(Target.GetCenterPos());
        }

        /// <summary>
        /// Source at (0,0), target at (3,4) and lossyScale.x 1 give a center at (1.5,2), a 5 by 2
        /// rect and a 53.13° angle. Vector3.Angle is unsigned, so the sign comes from whether the
        /// target lies above the source.
        /// </summary>
        public void UpdatePlacement(Vector3 targetPos)
        {
            Vector3 sourcePos = Source.GetCenterPos();
            Vector3 dir = targetPos - sourcePos;

            Vector3 worldPos = sourcePos + dir / 2;
            Vector2 size = new Vector2(dir.magnitude / _rectTransform.lossyScale.x, 2);
            _rectTransform.sizeDelta = size;
            _rectTransform.position = worldPos;
            float angle = Vector3.Angle(Source.transform.right, dir);
            _rectTransform.localRotation = Quaternion.Euler(0, 0, targetPos.y > sourcePos.y ? angle : -angle);
        }

        public bool Contains(UIPairingSnippet snippet) => Source == snippet || Target == snippet;

        /// <summary>
        /// Reuses the first graphic's current color, so enabling the line again recolors its
        /// snippets to match it.
        /// </summary>
        public void ApplyColor()
        {
            if (Source == null)
                return;
            SetColor(_graphics.First()?.color ?? Color.white);
        }

        public void SetColor(Color color)
        {
            foreach (Graphic graph in _graphics)
            {
                graph.color = color;
            }
            Source.SetColor(color);
            Target?.SetColor(color);
        }


        //STYLE

        private void OnEnable()
        {
            ApplyColor();
        }

        private void OnDisable()
        {
			Source.SetColor(Color.white);
			Target?.SetColor(Color.white);
        }
    }
}
