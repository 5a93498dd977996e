/*
 * Stores a variable name and whether it shows in stats, which default to empty and false when
 * absent.
 */
namespace SYDENOR.VTS
{
    public class PerformVar : DataObject
    {
        public StringData VarName { get; private set; }
        public BoolData VisibleInStats { get; private set; }

        protected override void Create(bool isNew)
        {
            VarName = Data.GetOrCreate("VarName", "");
            VisibleInStats = Data.GetOrCreate("VisibleInStats", false);
        }
    }


}
