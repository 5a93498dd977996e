/*
 * A project skill: a random 8-character ID, a text model for its name, and a variable name.
 */
namespace SYDENOR.VTS
{
	public class Skill : DataObject, IProjectElement
	{
		public Project Project { get; set; }

		public StringData ID { get; private set; }
		public TextModel Name { get; private set; }
		public StringData VariableName { get; private set; }
		#region Data

		protected override void Create(bool isNew)
		{
			ID = Data.GetRandomID("Id", 8);
			Name = TextModel.GetOrCreateTextModel(Data, "Names", false);
			VariableName = Data.GetOrCreate("VarName", "v", "");
		}
		
		#endregion

		#region Display/GetDisplayName
		public string GetDisplayName()
		{
			// Shows the name in italics and in quotes.
			return Name.GetText(true).Value.ToItalic().Enquote();
		}
		#endregion
	}
}
