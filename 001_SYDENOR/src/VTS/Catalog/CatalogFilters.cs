/*
 * Keeps named sets of filter categories in a static dictionary keyed by string. Each set is built
 * from list data whose entries carry an ID, a LocName and a Values list of ID/LocName pairs. Get
 * adds an empty set for an unknown key unless told not to, and CreateFromData rebuilds the set
 * stored under a key.
 */
using System.Collections.Generic;
using System.Text;

namespace SYDENOR.VTS.Catalog
{
    public static class CFilters
    {
        /// <summary>
        /// With createIfNotExists false, an unknown key logs a warning and returns null without
        /// adding an entry.
        /// </summary>
        public static CAssetFilters Get(string key, bool createIfNotExists = true)
        {
            if (!_filters.ContainsKey(key))
            {
                if(!createIfNotExists)
                {
                    Utils.LogWarning("Trying to get CatalogFilters for undefined key : " + key);
                    return null;
                }
                _filters.Add(key, new CAssetFilters());
            }
            return _filters[key];
        }

        static Dictionary<string, CAssetFilters> _filters = new Dictionary<string, CAssetFilters>();

        public static void CreateFromData(string key, ListData data)
        {
            var filters = Get(key, true);
            // Clearing first means a second call for the same key replaces its categories instead
            // of appending to them.
            filters.Clear();

            foreach (DictionaryData category in data)
            {
                var id = category.GetInt("ID");
                var locName = category.GetString("LocName");
                var cat = filters.AddCategory(id, locName);

                // Values are added to the category created just above, in list order.
                foreach (DictionaryData value in category.GetList("Values"))
                {
                    var valueid = value.GetInt("ID");
                    var valuelocName = value.GetString("LocName");
                    cat.AddValue(valueid, valuelocName);
                }
            }
        }

    }

    public class CAssetFilters
    {

        public List<CFilterCategory> Categories { get; private set; } = new List<CFilterCategory>(); 

        public CFilterCategory AddCategory(int id, string name)
        {
            var c = new CFilterCategory(id, name); 
            Categories.Add(c);
            return c;
        }

        public void Clear()
        {
            Categories.Clear();
        }
    }

}
