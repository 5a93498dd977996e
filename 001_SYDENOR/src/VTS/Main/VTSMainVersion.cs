/*
 * Holds a Version string stored in its data under "Version", created as empty when missing.
 */
using SYDENOR.VTS.PL;

namespace SYDENOR.VTS.Main
{
    public class VTSMainVersion : DataObject
    {
        public StringData Version { get; private set; }

        protected override void Create(bool isNew)
        {
            Version = Data.GetOrCreate("Version", "");
        }
    }
}
