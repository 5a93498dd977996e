/*
 * Gives a DataObject two persisted fields, a string Key and a boolean NewState that defaults to
 * true. Create fetches each one from Data, or adds it there if it is missing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SYDENOR.VTS
{
    // Component in order to store flag data in FlagData container.
    public class FlagInfo : DataObject
    {
        #region Public properties
        public StringData Key { get; private set; }
        public BoolData NewState { get; private set; }

        #endregion

        #region DataObject
        protected override void Create(bool isNew) {
            base.Create(isNew);

            Key = Data.GetOrCreate("f", "Key", string.Empty);
            NewState = Data.GetOrCreate("s", "NewState", true);
        }
        #endregion
    }
}
