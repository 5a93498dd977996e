/*
 * A block with one input and one output that keeps a dictionary of look-target records, each
 * holding a type, target ID, delay and duration. The dictionary is bound through BindUtils.Bind to
 * the "t" sub-dictionary of the block's parameters. GetCharactersID reports only the keys whose
 * record type is not KEEP.
 */
using UnityEngine;
using System;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
	public class CharacterLookAtBlock : Block, ICharacterBlock
	{
		public ObservableDictionary<CharacterLookTargetInfo> LookTargets { get; private set; }

		public CharacterLookAtBlock() : base("CharacterLookAt")
		{
			EditableParamsInReviewer = true;
			LookTargets = new ObservableDictionary<CharacterLookTargetInfo>();
		}

		protected override void Init(DictionaryData parameters)
		{
			BindUtils.Bind(parameters.GetOrCreateDictionary("t"), LookTargets);
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, wrapping each key in a new StringData.
		/// KEEP entries are skipped, so a block whose targets are all KEEP adds nothing.
		/// </summary>
		public void GetCharactersID(List<StringData> ids)
		{
			foreach (var target in LookTargets)
			{
				if (target.Value.Type.Value != ELookTargetType.KEEP)
					ids.Add(new StringData(target.Key));
			}
		}

		protected sealed override void InitConnectors()
		{
			AddConnector(EBlockConnectorType.Input, -1);
			AddConnector(EBlockConnectorType.Output, -1);
		}
	}

	public class CharacterLookAtBlockInfo : BlockInfoContainer<CharacterLookAtBlock, PlayerCharacterLookAtBlock>
	{
	}

	public class CharacterLookTargetInfo : DataObject
	{
		public IntEnumData<ELookTargetType> Type { get; private set;}
		public StringData TargetID { get; private set;}
		public FloatData Delay { get; private set;}
		public FloatData Duration { get; private set;}

		public CharacterLookTargetInfo()
		{	
		}

		public CharacterLookTargetInfo(AbstractData data)
		{
			Create(data);
		}

		protected override void Create(bool isNew)
		{
			// Each field is read from the backing data, or created with its default when absent:
			// type KEEP, empty target ID, zero delay and zero duration.
			Type = Data.GetOrCreateIntEnum("t", ELookTargetType.KEEP);
			TargetID = Data.GetOrCreate("id", "");
			Delay = Data.GetOrCreate("de", 0f);
			Duration = Data.GetOrCreate("du", 0f);
		}
	}

}
