/*
 * Links a skill, by ID, to the rules that turn its value into stars and comments. Flags record
 * whether the skill is used in evaluation and whether stars are shown.
 */
namespace SYDENOR.VTS
{
	public class SkillEvaluationInfo : DataObject
	{
		public ObservableList<SkillEvaluationRule> Rules { get; private set; } = new ObservableList<SkillEvaluationRule>();
		public StringData SkillID { get; private set; }
		public BoolData Used { get; private set; } // Indicate if this skill used in evaluation.
		public BoolData UseStar { get; private set; }

		#region Data
		protected override void Create(bool isNew)
		{
			SkillID = Data.GetOrCreate("Id", "");
			Used = Data.GetOrCreate("u", "Used", true);
			UseStar = Data.GetOrCreate("st", true);
			ListData rulesListData = Data.GetOrCreateList("r", "Rules");
			BindUtils.Bind(rulesListData, Rules);
		}
		#endregion

		#region Get

		/// <summary>
		/// Looks up the skill by ID in the engine's current project. Returns null when no skill
		/// matches.
		/// </summary>
		public Skill GetSkill()
		{
			return VTSEngine.Instance.Project.Skills.Find(x => x.ID.Value == SkillID.Value);
		}

		public string GetName()
		{
			Skill refSkill = VTSEngine.Instance.Project.Skills.Find(x => x.ID.Value == SkillID.Value);
			// Returns null when the skill ID matches no skill in the project.
			return refSkill == null ? null : refSkill.Name.GetText(true).Value;
		}
		#endregion
	}
}
