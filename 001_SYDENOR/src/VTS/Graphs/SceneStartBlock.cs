/*
 * Start block for a scene's inner graph, with parameters and a settable Scene reference.
 */
namespace SYDENOR.VTS.Graphs
{
    public class SceneStartBlock : AbstractGroupStartBlock
    {
        public Scene Scene { get; set; }

        public SceneStartBlock() : base("SceneStart")
        {
            HasParams = true;
        }
    }
}
