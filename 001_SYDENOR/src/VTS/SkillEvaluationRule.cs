/*
 * One scoring band of a skill evaluation: a range from Min to Max, a star count and a comment. A
 * new rule covers 0 to 20 with one star.
 */
namespace SYDENOR.VTS
{
	public class SkillEvaluationRule : DataObject
	{
		public const int DEFAULT_INTERVAL = 20;

		public IntData Min { get; private set; }
		public IntData Max { get; private set; }
		public IntData Stars { get; private set; }
		public TextModel Comment { get; private set; }

		#region Data
		protected override void Create(bool isNew)
		{
			Min = Data.GetOrCreate("Min", 0);
			Max = Data.GetOrCreate("Max", DEFAULT_INTERVAL);
			Stars = Data.GetOrCreate("Stars", 1);
			Comment = TextModel.GetOrCreateTextModel(Data, "Text", false); // for global texts, set forceLocalization parameter to true
		}

		/// <summary>
		/// Sets both bounds without checking that min is below max.
		/// </summary>
		public void SetMinMax(int min, int max)
		{
			Min.Value = min;
			Max.Value = max;
		}
		#endregion
	}
}
