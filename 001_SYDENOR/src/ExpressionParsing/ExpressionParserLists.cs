/*
 * Defines list and dictionary functions for the expression parser and registers them in its shared
 * function registry through AddFunctions, which the parser's static constructor calls. Each class
 * passes its callable name to the Function base and adds typed lambda overloads, each with an
 * example string. Lists are List<object> and dictionaries Dictionary<string, object>. Positions
 * given to get, set, insert and removeAt, and the index returned by randIndex, are 1-based. The
 * overloads added with AddVoidOverload change the collection they receive in place.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace SYDENOR.ExpressionParsing
{
    public static class ListAndDictionaryFunctions
    {
        /// <summary>
        /// Each call constructs one instance through its parameterless constructor and stores it
        /// under its names via ExpressionParser.AddAction.
        /// </summary>
        public static void AddFunctions()
        {
            ExpressionParser.AddFunction<CreateListFunction>();
            ExpressionParser.AddFunction<CreateListRangeFunction>();
            ExpressionParser.AddFunction<CreateDictionaryFunction>();

            ExpressionParser.AddFunction<CollectionClearFunction>();
            ExpressionParser.AddFunction<CollectionCloneFunction>();
            ExpressionParser.AddFunction<CollectionGetFunction>();
            ExpressionParser.AddFunction<CollectionSetFunction>();

            ExpressionParser.AddFunction<ListAddFunction>();
            ExpressionParser.AddFunction<ListAddRangeFunction>();
            ExpressionParser.AddFunction<ListInsertFunction>();
            ExpressionParser.AddFunction<ListRemoveAtFunction>();
            ExpressionParser.AddFunction<ListRemoveAllFunction>();
            ExpressionParser.AddFunction<ListRemoveDuplicatesFunction>();
            ExpressionParser.AddFunction<ListSumFunction>();
            ExpressionParser.AddFunction<ListSortFunction>();
            ExpressionParser.AddFunction<ListReverseFunction>();
            ExpressionParser.AddFunction<ListShuffleFunction>();
            ExpressionParser.AddFunction<ListRandomIndexFunction>();
            ExpressionParser.AddFunction<ListRandomItemFunction>();
            ExpressionParser.AddFunction<ListToStringFunction>();
            ExpressionParser.AddFunction<IsListContentEqualFunction>();

            ExpressionParser.AddFunction<CollectionRemoveFunction>();
            ExpressionParser.AddFunction<CollectionContainsFunction>();

            ExpressionParser.AddFunction<DictionaryContainsKeyFunction>();

            ExpressionParser.AddFunction<CollectionCountFunction>();

            ExpressionParser.AddFunction<DictionaryGetValuesFunction>();
            ExpressionParser.AddFunction<DictionaryGetKeysFunction>();
            ExpressionParser.AddFunction<StringSplitFunction>();
        }
    }

    // CREATION

    public class CreateListFunction : Function
    {
        public CreateListFunction() : base("createList")
        {
            AddOverload( () => new List<object>(), "#{0}();[]");
            // The same value object is added count times, and a count of zero or less returns an
            // empty list.
            AddOverload( (int count, object value) =>
            {
                var list = new List<object>();
                for (int i = 0; i < count; i++)
                {
                    list.Add(value);
                }
                return list;
            }, "#{0}(4, 17);[17, 17, 17, 17];{0}(5, -2);[-2, -2, -2, -2, -2];{0}(3, false);[false, false, false]");
        }
    }

    public class CreateListRangeFunction : Function
    {
        public CreateListRangeFunction() : base("createListRange")
        {
            AddOverload((int max) => CreateRange(1, max), "#{0}(3);[1, 2, 3];{0}(5);[1, 2, 3, 4, 5];{0}(1);[1];{0}(-2);[]");
            AddOverload((int min, int max) => CreateRange(min, max), "#{0}(3, 6);[3, 4, 5, 6];{0}(-3, 1);[-3, -2, -1, 0, 1];{0}(4, 4);[4];{0}(5, 3);[]");
        }

        /// <summary>
        /// Both ends are inclusive, and min greater than max returns an empty list. For example,
        /// (3, 6) gives [3, 4, 5, 6], and the one-argument form with -2 becomes (1, -2), which
        /// gives [].
        /// </summary>
        private List<object> CreateRange(int min, int max)
        {
            var list = new List<object>();
            for (int i = min; i <= max; i++)
            {
                list.Add(i);
            }
            return list;
        }
    }

    public class CreateDictionaryFunction : Function
    {
        public CreateDictionaryFunction() : base("createDictionary")
        {
            AddOverload( () => new Dictionary<string, object>(), "#{0}();{}");
        }
    }


    // COLLECTIONS INTERACTIONS

    public class CollectionClearFunction : Function
    {
        public CollectionClearFunction() : base("clear")
        {
            AddVoidOverload((List<object> list) => list.Clear(), "#{0}([2,3,5]);[]");
            AddVoidOverload((Dictionary<string, object> obj) => obj.Clear(), "#{0}({'foo':3,'bar':5});{}");
        }
    }

    public class CollectionCloneFunction : Function
    {
        public CollectionCloneFunction() : base("clone")
        {
            // Produces a shallow copy: the new collection refers to the same element objects.
            AddOverload((List<object> list) => new List<object>(list), "#{0}([2,3,5]);[2,3,5]");
            AddOverload((Dictionary<string, object> obj) => new Dictionary<string, object>(obj), "#{0}({'foo':3,'bar':5});{'foo':3,'bar':5}");
        }
    }

    public class CollectionGetFunction : Function
    {
        public CollectionGetFunction() : base("get")
        {
            // Position 1 maps to element 0, so ([2,3,5], 2) reads list[1], which is 3. A missing
            // dictionary key throws from the indexer.
            AddOverload((List<object> list, int index) => list[index-1], "#{0}([2,3,5], 2);3");
            AddOverload((Dictionary<string, object> obj, string key) => obj[key], "#{0}({'foo':3,'bar':5}, 'bar');5");
        }
    }


    public class CollectionSetFunction : Function
    {
        public CollectionSetFunction() : base("set")
        {
            // On a list, the 1-based position must already exist. On a dictionary, the indexer
            // adds a missing key, as in the qix example.
            AddVoidOverload((List<object> list, int index, object value) => list[index-1] = value, "#{0}([2,3,5], 2, 17);[2,17,5]");
            AddVoidOverload((Dictionary<string, object> obj, string key, object value) => obj[key] = value, "#{0}({'foo':3,'bar':5}, 'bar', 17);{'foo':3,'bar':17};{0}({'foo':3}, 'qix', 8);{'foo':3,'qix':8}");
        }
    }



    // LISTS

    public class ListAddFunction : Function
    {
        public ListAddFunction() : base("add")
        {
            AddVoidOverload((List<object> list, object value) => list.Add(value), "#{0}([2,3,5], 17);[2,3,5,17]");
            // A count of zero or less adds nothing.
            AddVoidOverload((List<object> list, object value, int count) =>{
                    for (int i = 0; i < count; i++) {
                        list.Add(value);
                    }
                    }, "#{0}([2,3,15], 7, 4);[2,3,15,7,7,7,7]");
        }
    }

    public class ListAddRangeFunction : Function
    {
        public ListAddRangeFunction() : base("addRange")
        {
            AddVoidOverload((List<object> list1, List<object> list2) => list1.AddRange(list2), "#{0}([2,3,5], [8,4]);[2,3,5,8,4]");
        }
    }


    public class ListInsertFunction : Function
    {
        public ListInsertFunction() : base("insert")
        {
            AddVoidOverload((List<object> list, int index, object value) => list.Insert(index - 1, value), "#{0}([2,3,5], 3, 17);[2,3,17,5]");
            // Every copy is inserted at the same position, pushing earlier copies right. ([2,3,5],
            // 3, 17, 4) inserts four times at index 2, giving [2,3,17,17,17,17,5].
            AddVoidOverload((List<object> list, int index, object value, int count) =>{
                    for (int i = 0; i < count; i++) {
                        list.Insert(index - 1, value);
                    }
                    }, "#{0}([2,3,5], 3, 17, 4);[2,3,17,17,17,17,5]");
        }
    }

    public class ListRemoveAtFunction : Function
    {
        public ListRemoveAtFunction() : base("removeAt")
        {
            AddVoidOverload((List<object> list, int index) =>{
                    list.RemoveAt(index-1);                    
                    }, "#{0}([2,3,5], 1);[3,5]");
        }
    }

    public class ListRemoveAllFunction : Function
    {
        public ListRemoveAllFunction() : base("removeAll")
        {
            // object.Equals compares boxed values by type and value, so an int 3 matches int 3 but
            // not a float 3.0.
            AddVoidOverload((List<object> list, object value) => list.RemoveAll(item => object.Equals(item, value)), 
                "#{0}([5,3,5,3,1], 3);[5,5,1];{0}(['foo','bar','qix','foo','bar','bar'], 'bar');['foo','qix','foo']");
        }
    }

    public class ListRemoveDuplicatesFunction : Function
    {
        public ListRemoveDuplicatesFunction() : base("removeDuplicates")
        {
            AddVoidOverload((List<object> list) =>
            {
                var alreadyPresent = new HashSet<object>();
                // HashSet.Add returns false for a value already seen, so FindAll keeps only first
                // occurrences in their original order. For example, [5,3,5,3,1] keeps 5, 3 and 1.
                var result = list.FindAll(i => alreadyPresent.Add(i));
                list.Clear();
                list.AddRange(result);
            }, "#{0}([5,3,5,3,1]);[5,3,1];{0}(['foo','bar','bar','foo','qix','bar']);['foo','bar','qix'];{0}([7,7,7,7]);[7]");
        }
    }

    public class ListSumFunction : Function
    {
        public ListSumFunction() : base("sum")
        {
            // Only int and float items are added, other items are ignored, and the result is
            // always a float. For example, [2,3.7,5] gives 10.7.
            AddOverload( (List<object> list) =>
            {
                float sum = 0;
                foreach (var item in list)
                {
                    if (item is int valueInt)
                    {
                        sum += valueInt;
                    }
                    else if (item is float valueFloat)
                    {
                        sum += valueFloat;
                    }
                }
                return sum;
            }, "#{0}([2,3.7,5]);10.7");

            // Items that are not dictionaries are skipped, and a dictionary lacking the key throws
            // from its indexer. Values that are not int or float add nothing.
            AddOverload((List<object> list, string key) => {
                    float sum = 0;
                    foreach (var item in list) { 
                        if (item is Dictionary<string, object> obj) { 
                            var value = obj[key];
                            if (value is int valueInt) {
                                sum += valueInt;
                            }
                            else if (value is float valueFloat) {
                                sum += valueFloat;
                            }
                        }
                    } 
                    return sum;
                    }, "#{0}([{'foo':3},{'foo':4}], 1);7.0");
        }
    }

    public class ListSortFunction : Function
    {
        public ListSortFunction() : base("sort")
        {
            // The default comparer is used, so the elements must be mutually comparable.
            AddVoidOverload((List<object> list) => list.Sort() ,
                 "#{0}([3,2,17,5,2]);[2,2,3,5,17];{0}(['Paris','Berlin','London']);['Berlin','London','Paris']");
            // Pairs that are not both dictionaries, or whose values under the key are not
            // IComparable, compare as equal, and their relative order is left to List.Sort.
            AddVoidOverload((List<object> list, string key) => list.Sort((a, b) =>{
                    if (a is Dictionary<string, object> dicoA && b is Dictionary<string, object> dicoB)
                    {
                        if (dicoA[key] is IComparable valueA && dicoB[key] is IComparable valueB)
                        { 
                            return valueA.CompareTo(valueB);
                        }
                    }
                    return 0;
                    }), "#{0}([{'foo':3},{'foo':17},{'foo':4}]);[{'foo':3},{'foo':4},{'foo':17}]");
        }
    }

    public class ListReverseFunction : Function
    {
        public ListReverseFunction() : base("reverse")
        {
            AddVoidOverload((List<object> list) => list.Reverse(), "#{0}([13,21,17,8]);[8,17,21,13]");
        }
    }

    public class ListShuffleFunction : Function
    {
        public ListShuffleFunction() : base("shuffle")
        {
            AddVoidOverload((List<object> list) => ListExtensions.Shuffle(list), "#{0}([13,21,17,8]);[21,13,8,17];{0}([18,5,-7,12]);[12,5,-7,18]");
        }
    }

    public class ListRandomIndexFunction : Function
    {
        public ListRandomIndexFunction() : base("randIndex")
        {
            // UnityEngine.Random.Range with int arguments excludes its upper bound, so adding 1
            // yields a position from 1 to Count, matching get's 1-based indexing.
            AddOverload((List<object> list) => UnityEngine.Random.Range(0, list.Count) + 1, "#{0}([13,21,17,8]);3;{0}([13,21,17,8]);1");
        }
    }
}
