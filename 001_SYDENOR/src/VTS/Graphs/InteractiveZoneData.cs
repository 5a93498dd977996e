/*
 * Scene-level interactive zone record: a generated random ID under "ID" and a name that defaults
 * to "Zone".
 */
namespace SYDENOR.VTS.Graphs
{
    public class InteractiveZoneData : DataObject
    {
        public StringData ID { get; private set; }
        public StringData Name { get; private set; }

        protected override void Create(bool isNew)
        {
            ID = Data.GetRandomID("ID", 8);
            Name = Data.GetOrCreate("Name", "Zone");
        }
    }
} 
