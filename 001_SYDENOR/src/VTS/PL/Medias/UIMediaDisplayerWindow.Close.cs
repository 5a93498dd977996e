using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.PL.Medias
{
    public partial class UIMediaDisplayerWindow
    {
        /// <summary>
        /// Undoes Open: stops the media, puts the top-right panel back behind the blocks and fades
        /// the window out, destroying it at the end.
        /// </summary>
        public void Close()
        {
            _progressionPanel.Stop();
            ScenarioMain.Instance.MoveTopRightPanelBack();

            Tweener.Begin(gameObject, ANIM_DURATION).Hidden().DestroyGameObjectOnEnd();
        }
    }
}
