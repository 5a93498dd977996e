/*
 * Search filter contract: Matches tells whether an item fits the given text.
 */
namespace SYDENOR
{
    public interface ISearchableItem
    {
        bool Matches(string text);
    }
}
