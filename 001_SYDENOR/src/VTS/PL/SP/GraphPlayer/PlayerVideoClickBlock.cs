/*
 * Player block for a clickable video whose UI outlives a single execution. The first execution
 * creates the UI through the base class, and later ones restore the existing UI instead. The block
 * also keeps the choices already picked and a seen counter between executions.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerVideoClickBlock : PlayerBlockDisplayable<PlayerVideoClickBlock, VideoClickBlock>
    {
        #region Members

        public List<int> AlreadySelectedChoices { get; private set; }
        public int AlreadySeen { get; set; }
        #endregion
        #region PlayerBlock overrides

        public override void OnInit()
        {
            AlreadySelectedChoices = new List<int>();
        }

        public override void OnExecute()
        {
            if (UIPlayerBlock == null)
            {
                base.OnExecute();
            }
            else
            {
                ((UIVideoClickPlayer)UIPlayerBlock).Restore();
            }
        }
        #endregion
    }
}
