/*
 * Base for number-entry block screens such as the digicode. OnInit sets the background and the
 * media panel, binds the instruction, and lets the subclass build its controls through
 * OnSpecificInit, then fades the screen in. Input is accepted only once the fade ends, when
 * raycasts are enabled and the instruction voice-over starts.
 */
using UnityEngine;
using SYDENOR.VTS;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL;
using TMPro;
using SYDENOR.VTS.PL.Medias;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public abstract class UINumberAbstractPlayer<TPlayerBlock, TBlock> : UIPlayerBlock<TPlayerBlock, TBlock>
        where TPlayerBlock : PlayerBlockDisplayable<TPlayerBlock, TBlock>
            where TBlock : NumberAbstractBlock
    {
        protected const float ANIM_DURATION = 0.3f;

        [SerializeField]
        protected UIBackgroundMedia _backgroundMedia;
        [SerializeField]
        protected UIPlayerMediaPanel _mediaPanel;
        [SerializeField]
        protected TMP_Text _instruction;

        protected abstract void OnSpecificInit();
        protected override void OnInit()
        {
            _backgroundMedia.SetMediaInfo(Model.BackgroundMedia);

            // Display image panel?
            _mediaPanel.Init(Model.Media, Model.AllowZoom.Value, transform);

            _instruction.VariableTextBind(Model.Instruction);
            // Runs after the media panel and instruction are set, because subclasses read them;
            // the digicode, for example, aligns on the panel's active state.
            OnSpecificInit();

            gameObject.SetVisible(false);
            Tweener.Begin(gameObject, ANIM_DURATION).Visible().Smooth(true).SetCallback(OnOpenAnimEnd);
        }
        void OnOpenAnimEnd()
        {
            gameObject.SetBlocksRaycasts(true);
            VoiceOverPlayer.PlayVoice(gameObject, Model.Instruction, Model.VoiceOverID);
        }
    }
}
