/*
 * Badge data with a name, a description, a variable it sets, and an image that is either custom
 * media or a default key. GetRefs reports these to a RefsCollector.
 */
namespace SYDENOR.VTS
{
	public class Badge : ObjectID
	{
		public const string DEFAULT_IMAGE_PREFIX = "default:";
		public StringData Image { get; private set; }
		public TextModel Name { get; private set; }
		public TextModel Description { get; private set; }
		public StringData VariableName { get; private set; }

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			Image = Data.GetOrCreate("Image", string.Empty);
			Name = TextModel.GetOrCreateTextModel(Data, "Name", false);
			Description = TextModel.GetOrCreateTextModel(Data, "Description", false);
			VariableName = Data.GetOrCreate("v", string.Empty);
		}

		public void GetRefs(RefsCollector refs)
		{
			// refs.badgeID holds this badge's ID only while its refs are added, and is reset to
			// null at the end.
			refs.badgeID = ID.Value;

			refs.AddText(Name);
			refs.AddText(Description);

			if (UseCustomImage())
				refs.AddMediaRef(Image, 0.18f);

			var textName = Name.GetText();
			if (textName.IsNullOrEmpty)
			{
				refs.AddSuggestion(ESuggestionType.Warning, null, "BadgeWithoutName", GetBadgeNumber());
			}
			if (Description.GetText().IsNullOrEmpty)
			{
				var textString = textName.HasValue ? textName.Value.Enquote() : GetBadgeNumber().ToString();
				refs.AddSuggestion(ESuggestionType.Warning, null, "BadgeWithoutDescription", textString);
			}

			if (!VariableName.IsNullOrEmpty)
				refs.AddVariable_Set(VariableName);

			refs.badgeID = null;

			// One-based position in the project's badge list; for example, the third badge gives
			// 3.
			int GetBadgeNumber()
			{
				return refs.Project.Badges.IndexOf(this) + 1;
			}
		}

		public bool UseCustomImage()
		{
			return Image.HasValue && !Image.Value.StartsWith(DEFAULT_IMAGE_PREFIX);
		}
		/// <summary>
		/// Example: default:star gives star.
		/// </summary>
		public string GetDefaultImageKey()
		{
			return Image.Value.RemovePrefix(DEFAULT_IMAGE_PREFIX);
		}

		public override string ToString()
		{
			return Name.GetText().Value;
		}
	}
}
