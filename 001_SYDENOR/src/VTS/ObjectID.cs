/*
 * A data object holding only an ID, obtained through GetRandomID with length 8.
 */
namespace SYDENOR.VTS
{
    public class ObjectID : DataObject
    {
        public StringData ID { get; protected set; }

        protected override void Create(bool isNew)
        {
            ID = Data.GetRandomID("ID", 8);
        }
    }


}
