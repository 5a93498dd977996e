/*
 * Selectable item: Selected flag, change event, and a single-selection setter.
 */
namespace SYDENOR.SelectionManagement
{
    public interface ISelectable
    {
        bool Selected { get; set; }
        event SelectionChangeEvent OnSelectionChanged;

        void SetAsSingleSelected(bool singleSelected);
    }
}
