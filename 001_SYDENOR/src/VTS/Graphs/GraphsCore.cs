/*
 * Declares the shared vocabulary of the graph system: delegates that build a Block for an owning
 * Graph, enums for block categories, connectors, form fields, quiz layouts and display modes, and
 * interfaces that blocks implement to report what they use. Most of the reporting interfaces fill
 * a collection the caller supplies (a list, a HashSet or a RefsCollector) rather than returning a
 * new one, so one collection can be passed through many blocks to gather results for a whole
 * graph. The font, emotion and pose interfaces return enumerables instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public delegate Block BlockConstructor(Graph owner);
    /// <summary>
    /// Unlike BlockConstructor, this also receives the type string, so one delegate can build
    /// blocks for several type names.
    /// </summary>
    public delegate Block DefaultBlockConstructor(string type, Graph owner);

    /// <summary>
    /// None is 0, so a category field that is never set reads as None.
    /// </summary>
    public enum EBlockCategory { None = 0, Internal, Transition, Interaction, Utils, Scene, Scenario, Custom, Snippet }

    public enum EBlockConnectorType { Input = 0, Output = 1 }

    // THESE VALUES CANNOT BE CHANGED - In some plugin, we try to force this enum value with the form blocks.
    public enum EFormValueType
    {
        /// <summary>
        /// Each value is fixed explicitly, so adding a member in the middle would not shift the
        /// others, but reusing a number would make two kinds read as one.
        /// </summary>
        SingleLineText = 0,
        MultiLineText = 1,
        Password = 2,
        Checkbox = 3,
        MultipleCheckboxes = 4,
        RadioButtons = 5,
        Dropdown = 6,
        Decimal = 7,
        Integer = 8,
        Slider = 9,
        Stars = 10,
        Heads = 11
    }

    public enum EReturnMode { LastCheckpoint = 0, LastBlock = 1 }

    public enum EDragDropDisplay { Mode1 = 0, Mode2, Mode3, LinkAndReorder }
    public enum EQuizMode { SingleSelection = 0, MultiSelection, Reorder, MultipleChoice }
    public enum EQuizDisplay { List = 0, ListWithMedia, Grid, GridWithText }
    public enum EPairingRandomMode { Both = 0, Left, Right }

    public enum EInteractiveZoneOptionsCategory
    {
        Placement = 0, Media, Text, Style, Options
    }


    #region QA cinematic enums

    public enum EQaReplyType { QuestionAnswer = 0, Question, MultiQuestion, SingleMessage }
    public enum EQaOutputType { Single = 0, Multiple, Loop }

    #endregion QA cinematic enums

	public enum ELookMode { NoChange=0, Lock, Unlock }
	/// <summary>
	/// KEEP is 0, the default of any unset ELookTargetType field, so an untouched field keeps the
	/// current target.
	/// </summary>
	public enum ELookTargetType {KEEP = 0, Auto, Forward, Character, POI, Manual}

    #region Scored Choice utils Interface

    public interface IScoredChoicesBlock
    {
        BoolData EnableScore { get; }
        BoolData RandomDisplay { get; }
    }
	#endregion Scored Choice utils Interface

	#region Graph Element Interface
	public interface ICustomVarSetterBlock {
		/// <summary>
		/// Adding into a HashSet means a variable assigned by several blocks appears only once in
		/// the gathered set.
		/// </summary>
		void GetAssignedCustomVars(HashSet<string> variables);
	}
	
	public interface IFlagBlock
	{
		void GetFlags(List<StringData> flagList);
	}

	public interface IScoreBlock
	{
		void GetScoreLists(List<ListData> list, bool usedOnly);
	}

	public interface IFontBlock
	{
		IEnumerable<string> GetFontsId();
	}

	/// <summary>
	/// Use this interface to simplify the groupe dependencies search for blocks using other grahs
	/// </summary>
	public interface IGroupBlock
	{
		Graph Graph { get; }
		Block StartBlock {get;}
		Block EndBlock {get;}
	}

	public interface IEmotionBlock {
		IEnumerable<CharacterEmotionInfo> GetCharactersEmotions();
	}

	public interface IPoseBlock
	{
		IEnumerable<string> GetPosesId();
	}

	public interface ICharacterBlock
	{
		void GetCharactersID(List<StringData> ids);
	}

	/// <summary>
	/// This is helpful as the voice over use a variable id, but needs to be adjusted during the publication. 
	/// </summary> 
	public interface IVoiceOverBlock {
		void GetVoiceOverID(RefsCollector refs);
	}

	#endregion Graph Element Interface

	#region Time component enum
	/// <summary>
	/// Hidden is 0, so a time display that is never set stays hidden.
	/// </summary>
	public enum ETimeDisplayMode
	{
		Hidden = 0,
		Normal = 1,
		Countdown = 2,
		MinSec = 3
	}
	#endregion Time component enum

}
