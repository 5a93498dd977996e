/*
 * A stored expression: a name plus a dictionary of blend shape weights keyed by shape name. Reads
 * of missing shapes return 0, and GetBlendshapeList copies the weights out as a plain Dictionary.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.Avatars
{
    public class BlendshapesExpression : DataObject
    {
        public StringData Name { get; private set; }
        public DictionaryData Blendshapes { get; private set; }

        protected override void Create(bool isNew)
        {
            Name = Data.GetOrCreate("Name", "");
            // Entries stored as "Neutral_1" load as "Neutral", the name that NeutralExpression
            // looks for.
            if (Name.Value == "Neutral_1")
            {
                Name.Value = "Neutral";
            }
            Blendshapes = Data.GetOrCreateDictionary("BlendShapes");
        }

        public int GetBlendShape(string key) => Blendshapes.TryGetInt(key, out var data) ? data.Value : 0;
        public void SetBlendShape(string key, int value) => Blendshapes.GetOrCreate(key, 0).Value = value;

        public Dictionary<string, int> GetBlendshapeList()
        {
            // A fresh dictionary is built on every call, so callers such as ApplyRandomValues can
            // change it without touching the stored values.
            var dict = new Dictionary<string, int>();
            foreach (var key in Blendshapes.Keys)
            {
                var value = Blendshapes.GetInt(key);
                dict.Add(key, value);
            }
            return dict;
        }

        public void RemoveBlendShape(string key)
        {
            Blendshapes.Remove(key);
        }
    }
}
