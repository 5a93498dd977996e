/*
 * Shows one texture from a list in a popup. Previous and next buttons step through the list with
 * wrap-around and appear only when it holds more than one image, and Set sizes each image to fit
 * the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UIFullscreenImage : UIPopup
    {
        private List<Texture2D> _images;

        [SerializeField]
        private RawImage _image;

        [SerializeField]
        private LayoutElement _layout;

        [SerializeField]
        private Button _previous;

        [SerializeField]
        private Button _next;

        public int Index { get; private set; }

        public void Init(Texture2D target)
        {
            Init(new List<Texture2D>() { target });
        }

        public void Init(List<Texture2D> images, int startIndex = 0)
        {
            Init();
            // startIndex is not range-checked and must point into the list.
            _images = images;
            Index = startIndex;
            Set();

            bool needArrows = _images.Count > 1;
            _previous.SetActive(needArrows);
            _previous.AddListener(Previous);
            _next.SetActive(needArrows);
            _next.AddListener(Next);
        }

        private void Previous()
        {
            Index--;
            Index = Utils.Mod(Index, _images.Count);
            Set();
        }

        private void Next()
        {
            Index++;
            // With 3 images, index 2 becomes 3, then 0.
            Index = Index % _images.Count;
            Set();
        }

        private void Set()
        {
            Texture2D tex = _images[Index];

            _image.texture = tex;

            // The height is capped at the screen height minus 140 and at the texture's own height,
            // so small images are not enlarged; for example, a 1920x1080 texture on a 1000-high
            // screen gets a height of 860 and a width of about 1529.
            float height = Mathf.Min(CanvasCoords.ScreenRect.height - 140, tex.height);

            float ratio = (float)tex.width / tex.height;

            _layout.preferredHeight = height;
            _layout.preferredWidth = height * ratio;
        }
    }
}
