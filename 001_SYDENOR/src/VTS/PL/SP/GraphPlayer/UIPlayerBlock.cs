/*
 * Base for the MonoBehaviour that shows a player block on screen. Init stores the block cast to PB
 * and its model, caches the scenario, project and VR mode, and places the object through
 * SetPositionInUI before calling the OnInit hook. PlayerBlockDisplayable creates it on execute and
 * calls Interrupt on exit.
 */
using SYDENOR.VTS.Graphs;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public abstract class UIPlayerBlock<PB, B> : MonoBehaviour where PB : GenericPlayerBlock<B> where B : Block
    {
        [SerializeField]
        protected RectTransform _contentRect;

        public PB Block { get; protected set; }
        public B Model { get; protected set; }

        protected ScenarioMain _sim;
        protected Project _project;
        protected bool _vr;

        public void Init(GenericPlayerBlock<B> block)
        {
            // Throws InvalidCastException if the block is not a PB.
            Block = (PB)block;
            Model = block.Model;
            _sim = Singleton<ScenarioMain>.Instance;
            _project = _sim.Project;
            _vr = _sim.VR;

            SetPositionInUI();
            OnInit();
        }

        protected virtual void OnInit()
        {
        }

        public virtual void Interrupt()
        {
        }

        protected virtual void SetPositionInUI()
        {
            // Default placement under the scenario's block UI; subclasses can override to place it
            // elsewhere.
            Singleton<ScenarioMain>.Instance.AddToBlockUI(transform);
        }

        public void ShowFullscreenMedia(SYDENOR.VTS.Medias.MediaElement media)
        {
            SYDENOR.VTS.PL.Medias.UIMediaDisplayerWindow.Show(transform, media);
        }
    }

    public abstract class UIPlayerBlock<B> : UIPlayerBlock<GenericPlayerBlock<B>, B> where B : Block
    {
    }
}
