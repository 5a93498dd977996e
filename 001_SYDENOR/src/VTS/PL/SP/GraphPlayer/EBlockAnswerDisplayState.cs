/*
 * Answer display phases; with no explicit values, PlayerAnswering is 0, the default.
 */
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public enum EBlockAnswerDisplayState
    {
        PlayerAnswering,
        AnswerDisplayed,
        ExitAnimation
    }

}
