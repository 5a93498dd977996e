/*
 * Selection change handler given the sender and its new boolean state.
 */
namespace SYDENOR.SelectionManagement
{
	public delegate void SelectionChangeEvent(ISelectable sender, bool newState);
}
