/*
 * Block that assigns emotions to characters, keyed by character id in a dictionary stored under
 * "e" and bound to the observable Emotions. Character ids are handed out as ObservableCharacterID
 * values, so renaming an id moves its emotion entry to the new key.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Avatars;

namespace SYDENOR.VTS.Graphs
{
    public class EmotionBlock : Block, ICharacterBlock, IEmotionBlock
    {
        public ObservableDictionary<EmotionInfo> Emotions { get; private set; }


        public EmotionBlock() : base("Emotion")
        {
            Emotions = new ObservableDictionary<EmotionInfo>();
        }


        protected override void Init(DictionaryData parameters)
        {
            BindUtils.Bind<EmotionInfo>(
                parameters.GetOrCreateDictionary("e", "CharactersEmotions"),
                Emotions
            );
        }


        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }


        public void GetCharactersID(List<StringData> ids)
        {
            foreach (KeyValuePair<string, EmotionInfo> emotion in Emotions)
            {
                // Entries marked as keep are left out of the character id list but are still
                // returned by GetCharactersEmotions.
                if (!emotion.Value.IsKeep)
                {
                    ids.Add(new ObservableCharacterID(Emotions, emotion.Key));
                }
            }
        }


        public IEnumerable<CharacterEmotionInfo> GetCharactersEmotions()
        {
            foreach (KeyValuePair<string, EmotionInfo> emotion in Emotions)
            {
                yield return new CharacterEmotionInfo(emotion.Key, emotion.Value);
            }
        }


        public class ObservableCharacterID : StringData, ISpecialData
        {
            private ObservableDictionary<EmotionInfo> _emotions;


            public ObservableCharacterID(ObservableDictionary<EmotionInfo> emotions, string id) : base(id)
            {
                _emotions = emotions;
                _value = id;
            }


            /// <summary>
            /// Only the setter is overridden. Setting a value removes the entry under the old key
            /// and stores the same EmotionInfo under the new key. Without a dictionary the set
            /// returns early, so the id itself stays unchanged.
            /// </summary>
            public override string Value
            {
                set
                {
                    if (_emotions == null) return;
                    EmotionInfo emotionInfo = _emotions[_value];
                    _emotions.Remove(_value);

                    _value = value;
                    _emotions[value] = emotionInfo;
                }
            }
        }
    }
}
