using SYDENOR.VTS.Graphs;
using UnityEngine;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public interface IPlayerQuizChoiceObservableItem
    {
        /// <summary>
        /// Each observable item is bound to one quiz choice through Init before it receives
        /// validation events.
        /// </summary>
        UIPlayerQuizChoice PlayerQuizChoice { get; }

        void Init(UIPlayerQuizChoice uiPlayerQuizChoice);

        /// <summary>
        /// Called when the quiz is validated so the item can react to the final answer.
        /// </summary>
        void OnQuizValidated()
;    }

    #region Savable blocks

    /// <summary>
    /// This interface allows a block to save its current state so that it can resume after player game is suspended (quit then restarted for example)
    /// </summary>
    public interface ISavableBlock
    {

        /// <summary>
        /// default state is that there is no data to save and we might consider not adding it.
        /// </summary>
        bool IsInDefaultState();

        /// <summary>
        /// This data will be added to the dictionary containing blocks states, saves should always override (= not append anything)
        /// </summary>
        void SaveInternalState(DictionaryData state);

        /// <summary>
        /// This data will be read from a saved dictionary containing blocks states, loads are expected to restart from a clean state
        /// </summary>
        void LoadInternalState(DictionaryData state);
    }
    #endregion Savable blocks
}
