/*
 * Hands out random items from a list, by default never the same item twice in a row and every item
 * once before any repeats. Item refills a working copy from the base list whenever the copy is
 * empty. It then draws random indices until a pick passes the repeat rule, and removes the
 * accepted pick from the copy when cycling. The base list is kept by reference, so Count and later
 * refills follow changes to it.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public class RandomizedList<T>
    {
        private readonly bool _noRepeat;
        private readonly bool _allBeforeRepeat;

        private readonly List<T> _baseList;
        private List<T> _copyList;
        private T _lastItem;

        public int Count => _baseList.Count;

        public RandomizedList(List<T> list, bool noRepeat = true, bool allBeforeRepeat = true)
        {
            _baseList = list;
            _copyList = new List<T>();
            _noRepeat = noRepeat;
            _allBeforeRepeat = allBeforeRepeat;
        }

        public T Item
        {
            get
            {
                // An empty base list yields default(T), which also becomes the last item.
                T result = default(T);

                if (_baseList.Count != 0)
                {
                    if (_copyList.Count == 0)
                    {
                        _copyList = _baseList.Clone();
                    }

                    bool legal = false;

                    // Safeguard
                    int tryCount = 0;

                    do
                    {
                        tryCount++;

                        int randomIndex = UnityEngine.Random.Range(0, _copyList.Count);
                        result = _copyList[randomIndex];
                        // A repeat is accepted when repeats are allowed, when one candidate
                        // remains, or after twice as many tries as candidates; with 3 candidates
                        // the sixth draw passes even if it matches.
                        legal = !_noRepeat ||
                                !result.Equals(_lastItem) ||
                                _copyList.Count <= 1 ||
                                tryCount >= _copyList.Count * 2;

                        if (legal && _allBeforeRepeat)
                        {
                            _copyList.RemoveAt(randomIndex);
                        }

                    } while (!legal);
                }

                _lastItem = result;
                return result;
            }
        }
    }
}
