/*
 * Builds two-way bindings between list or dictionary data and collections of typed DataObject
 * wrappers. Each Bind creates the binding and then calls SetDataConverters, which installs a pair
 * of converters: one wraps a source AbstractData through DataObject.Create<T>, the other unwraps a
 * target item back to its Data.
 */
namespace SYDENOR
{
    public static class BindUtils
    {
        public static ListDataConverterBind<T> Bind<T>(this ListData sourceData, IObservableList<T> dataModel) where T : DataObject, new()
        {
            var binding = new ListDataConverterBind<T>(sourceData, dataModel);
            SetDataConverters(binding);
            return binding;
        }
        
        public static DictionaryDataConverterBind<T> Bind<T>(DictionaryData sourceData, IObservableDictionary<string, T> dataModel) where T : DataObject, new()
        {
            var binding = new DictionaryDataConverterBind<T>(sourceData, dataModel);
            SetDataConverters(binding);
            return binding;
        }

        /// <summary>
        /// The reverse converter returns the wrapper's own DictionaryData reference, so a source
        /// item and its wrapper share the same underlying dictionary.
        /// </summary>
        public static void SetDataConverters<T>(IConverterBind<AbstractData, T> converterBind) where T : DataObject, new()
        {
            converterBind.SetConverters(data =>
            {
                return DataObject.Create<T>(data);
            }, context =>
            {
                return context.Data;
            });
        }
    }
}
