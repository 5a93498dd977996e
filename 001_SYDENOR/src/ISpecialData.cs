namespace SYDENOR
{
    /// <summary>
    /// Marks a data node that does not behave as a plain value of the tree (its setter acts on
    /// something else, as EmotionBlock.ObservableCharacterID renames a key).
    /// </summary>
    public interface ISpecialData
    {
    }
}
