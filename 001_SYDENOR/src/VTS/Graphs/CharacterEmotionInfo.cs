/*
 * A flat record of a character's emotion: id, mood name and level. The converting constructor
 * reports the mood as Neutral whenever the level is 0, whatever emotion type is stored.
 */
using SYDENOR.VTS.Avatars;

namespace SYDENOR.VTS.Graphs
{
    public class CharacterEmotionInfo
    {
        public string CharacterId { get; set; }
        public string Mood { get; set; }
        public int Lvl { get; set; }

        public CharacterEmotionInfo() { }

        public CharacterEmotionInfo(string charId, SYDENOR.VTS.Avatars.EmotionInfo info)
        {
            int level = info.Level.Value;

            CharacterId = charId;
            Lvl = level;
            Mood = level == 0 ? EMood.Neutral.ToString() : info.Type.Value;
        }
    }
}
