/*
 * Gives an empty list of DataObjects one freshly created element; a list that already has items is
 * left unchanged.
 */
using System.Collections.Generic;

namespace SYDENOR
{
    public static class DataObjectListsExtensions
    {
        public static void ForceAtLeastOneElement<TDataObject>(this IList<TDataObject> list) where TDataObject : DataObject, new()
        {
            if (list.Count == 0)
            {
                list.Add(DataObject.Create<TDataObject>());
            }
        }
    }
}
