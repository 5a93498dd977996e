using SYDENOR.UIStyle;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using UnityEngine.Events;

namespace SYDENOR.PDF
{
    /// <summary>
    /// Loads a viewer prefab from Resources and attaches it under a given parent. Only one viewer
    /// is tracked at a time in _pdf.
    /// </summary>
    public class PDFDisplayer : MonoBehaviour
    {
        public enum EType
        {
            Internal,
            Full
        }

        private const string PREFAB_INTERNAL = "PDFViewer_InternalPrefab";
        private const string PREFAB_FULL = "PDFViewer_FullPrefab";
        private const string PREFAB_UNSUPPORTED = "PDFViewer_FallbackPrefab";

        private static GameObject _pdf;

        /// <summary>
        /// Destroys only the last viewer created; an earlier one whose reference was overwritten
        /// stays alive.
        /// </summary>
        public static void DestroyPDF()
        {
            Destroy(_pdf);
        }

        /// <summary>
        /// Display a PDF from its path.
        /// </summary>
        /// <param name="type">Kind of viewer to use.</param>
        /// <param name="pathWithFilename">Full path to the PDF file to show.</param>
        /// <param name="parent">Transform the viewer is attached to.</param>
        /// <param name="filename">Name of the PDF file.</param>
        /// <returns></returns>
        public static IEnumerator DisplayPDF(EType type, string pathWithFilename, Transform parent, string filename)
        {
            var supported = true;

            // Waits one frame end before instantiating, so the parent layout is built first.
            yield return new WaitForEndOfFrame();

            if(!supported)
            {
                _pdf = Instantiate(Resources.Load(PREFAB_UNSUPPORTED)) as GameObject;
                _pdf.transform.SetParent(parent, false);

                // Path slashes are forced to one form because the string is passed to the browser
                // page.
                var externalEval = "window.open('" + pathWithFilename.ForceSlashes() + "')";

                _pdf.GetComponent<Button>().AddListener(delegate{ Application.ExternalEval(externalEval);});
                yield break;
            }

            // The type picks the embedded or full-screen prefab; any value other than Internal
            // gives the full one.
            _pdf = Instantiate(Resources.Load((type == EType.Internal) ? PREFAB_INTERNAL : PREFAB_FULL)) as GameObject;
            PDFViewer pdfViewer = _pdf.GetComponentInChildren<PDFViewer>();
            pdfViewer.FileSource = PDFViewer.FileSourceType.FilePath;
            pdfViewer.FilePath = pathWithFilename;

            if (AppInfos.IsSmartphone)
            {
                //need to force the right and the left gap
                pdfViewer.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                pdfViewer.ShowBookmarksViewer = false;
                pdfViewer.ShowThumbnailsViewer = false;
            }
            // Parented with worldPositionStays false so the viewer takes the parent's local
            // layout, not its world position.
            _pdf.transform.SetParent(parent, false);
            
            yield return null;
        }
    }
}
