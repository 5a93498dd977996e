/*
 * Returns the StringData stored under key, filling it with StringUtils.RandomString(length) only
 * when it is null or empty, so a value already set is kept.
 */
namespace SYDENOR
{
    public static class DictionaryDataExtensions
    {
        public static StringData GetRandomID(this DictionaryData dictionary, string key, int length)
        {
            StringData sd = dictionary.GetOrCreate(key, string.Empty);
            if (sd.IsNullOrEmpty)
            {
                sd.Value = StringUtils.RandomString(length);
            }

            return sd;
        }
    }
}
