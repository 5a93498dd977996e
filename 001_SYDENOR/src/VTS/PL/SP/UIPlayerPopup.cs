namespace SYDENOR.VTS.PL.SP
{
    /// <summary>
    /// OpenPopup pauses the game, so if you want a popup to straight up ignore all the interactions received by the
    /// player, inherit from this class.
    /// </summary>
    public class UIPlayerPopup : UIPopup
    {
        protected override void OnOpenAnimationEnd()
        {
            // The close may already have started during the open animation; pausing then would
            // leave the game paused after the popup has gone.
            if(!Closed)
                ScenarioMain.Instance.PauseGame(true);
        }

        protected override void OnClose()
        {
            ScenarioMain.Instance.PauseGame(false);
        }
    }
}
