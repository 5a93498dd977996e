using SYDENOR;
using SYDENOR.Localization;
using UnityEngine;

namespace SYDENOR.VTS.PLM
{
    /// <summary>
    /// iOS import that accepts ".vtsios" packages. It does no permission step.
    /// </summary>
    public class ImportCommandIOS : PlayerImportCommand
    {
        public ImportCommandIOS() : base()
        {
            //constructor
            _platformeExtension = ".vtsios";
        }
    }
}
