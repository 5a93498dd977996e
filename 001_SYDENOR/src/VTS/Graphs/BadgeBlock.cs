/*
 * A block holding one badge ID under parameter key "bid", with one input and one output connector.
 * BadgeBlockInfo pairs it with PlayerBadgeBlock as the type arguments of BlockInfoContainer.
 */
using UnityEngine;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
	public class BadgeBlock : Block
	{
		public StringData BadgeID { get; private set; }

		public BadgeBlock() : base("Badge")
		{
		}

		protected override void Init(DictionaryData parameters)
		{
			BadgeID = parameters.GetOrCreate("bid", string.Empty);
		}

		protected sealed override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Input, -1);
			AddConnector(EBlockConnectorType.Output, -1);
		}

		protected override void OnGetRefs(RefsCollector refs)
		{
			base.OnGetRefs(refs);

			// The ID is registered as used even when it matches no badge. The check below then
			// reports any unmatched ID, including the empty default unless some badge has an empty
			// ID, as a "MissingBadge" error on the BadgeID field.
			refs.UsedBadges.Add(BadgeID.Value);

			//Check the badge id
			if (!Project.Badges.ContainsOne((b) => b.ID.Value == BadgeID.Value))
			{
				refs.AddSuggestion(ESuggestionType.Error, BadgeID, "MissingBadge");
			}
		}
	}

	public class BadgeBlockInfo : BlockInfoContainer<BadgeBlock, PlayerBadgeBlock>
	{
	}
}
