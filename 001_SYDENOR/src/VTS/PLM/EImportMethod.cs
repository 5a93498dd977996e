using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.PLM
{
    /// <summary>
    /// How a project was imported (inform on what can be done on the project)
    /// </summary>
    public enum EImportMethod { VTSPerform = 0, URLScheme, ImportButton }
}
