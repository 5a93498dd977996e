/*
 * A stored emotion entry holding a type name, level, delay and duration under short keys; type and
 * level are also given the older long key names.
 */
using System;
using UnityEngine;

namespace SYDENOR.VTS.Avatars
{
    public class EmotionInfo : DataObject
    {
        public const string OLD_TYPE_KEY = "EmotionType";
        public const string OLD_LEVEL_KEY = "EmotionLevel";

        public StringData Type { get; private set; }

        public IntData Level { get; private set; }

        public FloatData Delay { get; private set; }

        public FloatData Duration { get; private set; }

        /// <summary>
        /// A level of 0 or below marks the entry as keep, so the default level of 0 makes IsKeep
        /// true.
        /// </summary>
        public bool IsKeep => Level.Value <= 0;

        public EmotionInfo()
        {
        }

        public EmotionInfo(AbstractData data) => Create(data);

        protected override void Create(bool isNew)
        {
            Type = Data.GetOrCreate("t", OLD_TYPE_KEY, string.Empty);
            Level = Data.GetOrCreate("l", OLD_LEVEL_KEY, 0);
            Delay = Data.GetOrCreate("de", 0f);
            Duration = Data.GetOrCreate("du", 0f);
        }
    }
}
