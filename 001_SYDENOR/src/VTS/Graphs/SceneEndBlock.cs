/*
 * End block for a scene's inner graph, carrying a settable Scene reference.
 */
namespace SYDENOR.VTS.Graphs
{
    public class SceneEndBlock : AbstractGroupEndBlock
    {
        public Scene Scene { get; set; }

        public SceneEndBlock() : base("SceneEnd")
        {
        }
    }
}
