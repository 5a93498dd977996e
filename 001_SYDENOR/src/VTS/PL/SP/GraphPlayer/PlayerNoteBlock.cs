/*
 * A note block does nothing when executed, because its OnExecute body is empty.
 */
namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerNoteBlock : GenericPlayerBlock<SYDENOR.VTS.Graphs.NoteBlock>
	{
		public override void OnExecute()
		{

		}
	}
}
