// Stand-in for the Paroxe PDF Renderer asset: the viewer component that shows a PDF document.
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// Shows a PDF document read from the source it is given, with optional bookmark and thumbnail
    /// side panels. Nothing is drawn here: the viewer keeps its settings.
    /// </summary>
    public class PDFViewer : MonoBehaviour
    {
        /// <summary>
        /// Where the document is read from.
        /// </summary>
        public enum FileSourceType
        {
            FilePath
        }

        public FileSourceType FileSource { get; set; }

        /// <summary>
        /// Full path of the document, read when FileSource is FilePath.
        /// </summary>
        public string FilePath { get; set; }

        public bool ShowBookmarksViewer { get; set; } = true;

        public bool ShowThumbnailsViewer { get; set; } = true;
    }
}
