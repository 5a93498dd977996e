/*
 * Handler type that receives the Command involved, shaped like CommandEvent.
 */
namespace SYDENOR.UndoRedo
{
	public delegate void CommandRegistered(Command command);
}
