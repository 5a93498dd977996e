/*
 * Handler that receives the selectable object concerned by a selection event.
 */
namespace SYDENOR.SelectionManagement
{
	public delegate void ObjectSelectionEvent(ISelectable obj);
}
