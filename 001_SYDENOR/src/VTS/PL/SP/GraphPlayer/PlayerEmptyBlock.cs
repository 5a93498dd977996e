/*
 * Does nothing but pass execution straight on through output 0.
 */
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerEmptyBlock : PlayerBlock
    {
        public override void OnExecute()
        {
            TriggerOutput(0);
        }
    }
}
