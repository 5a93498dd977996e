/*
 * Handler type that receives a single Command and returns nothing.
 */
namespace SYDENOR.UndoRedo
{
	public delegate void CommandEvent(Command command);
}
