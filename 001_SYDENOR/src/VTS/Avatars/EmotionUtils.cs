/*
 * An extension that parses a string into an EMood by its case-sensitive name, falling back to
 * Neutral when parsing fails.
 */
namespace SYDENOR.VTS.Avatars
{
    public static class EmotionUtils
    {
        public static EMood GetEmotionFromKey(this string emotionKey)
        {
            if (System.Enum.TryParse(emotionKey, out EMood type))
                return type;
            return EMood.Neutral;
        }
    }
}
