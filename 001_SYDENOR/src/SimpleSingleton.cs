/*
 * Lazily builds one instance of plain class T with its parameterless constructor on first Instance
 * access; Exists reports this without creating it.
 */
namespace SYDENOR
{
    public class SimpleSingleton<T> where T : new()
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }

        public static bool Exists => _instance != null;
    }
}
