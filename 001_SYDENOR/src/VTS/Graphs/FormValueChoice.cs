/*
 * Data object for one form choice, holding a translatable label under "n" and a flag variable name
 * under "v" that defaults to empty.
 */
namespace SYDENOR.VTS.Graphs
{
    public class FormValueChoice : DataObject
    {
        public TextModel Name { get; private set; }

        public StringData FlagName { get; private set; }

        protected override void Create(bool isNew)
        {
            Name = TextModel.GetOrCreateTextModel(Data, "n");
            FlagName = Data.GetOrCreate("v", string.Empty);
        }
    }
}
