/*
 * Player states from PreProcessing at zero through to Error and Disabled.
 */
namespace ValneNix
{
    public enum GifPlayerState { PreProcessing, Loading, Stopped, Playing, Error, Disabled }
}
