/*
 * Holds a character's language, voice, voice volume and ID as stored data, and on load moves
 * values out of a legacy avatar list into those fields. CheckVoices then replaces a voice that is
 * no longer offered for the character's language and gender. The two Has...Voice checks split
 * characters on the single "STUDIO_VTS" value.
 */
using SYDENOR.VTS.Catalog;
using System.Collections.Generic;

namespace SYDENOR.VTS
{
    public class ContextCharacter : DataObject
    {
        public StringData Language { get; private set; }
        public StringData Voice { get; private set; }
        public FloatData VoiceVolume { get; private set; }
        public StringData ID { get; private set; }
        /// <summary>
        /// This is a plain string that is not kept in Data, so it has a value only when the legacy
        /// migration in Create ran during this load.
        /// </summary>
        public string OldAvatarID { get; private set; }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            Language = Data.GetOrCreate("Language", "l", "");
            Voice = Data.GetOrCreate("Voice", "");
            VoiceVolume = Data.GetOrCreate("VoiceVolume", 0.8f);
            ID = Data.GetOrCreate("ID", "");

            // ID and Voice must already exist above, because the migration writes into them. Only
            // the first list entry is read, and both list keys are then removed so the stored data
            // does not migrate twice.
            if (Data.ContainsKey("Avatars") || Data.ContainsKey("a"))
            {
                ListData avatars = Data.GetOrCreateList("Avatars", "a");
                if (avatars.Count > 0 && avatars[0] is DictionaryData avatarDict)
                {
                    if (avatarDict.TryGetString("ID", out StringData avatarID))
                    {
                        ID.Value = avatarID.Value;
                    }

                    if (avatarDict.TryGetString("AvatarID", out StringData oldAvatarID))
                    {
                        OldAvatarID = oldAvatarID.Value;
                    }

                    if (avatarDict.TryGetString("Voice", out StringData newVoice))
                    {
                        Voice.Value = newVoice.Value;
                    }
                }

                Data.Remove("Avatars");
                Data.Remove("a");
            }
            // These keys are dropped whether or not the migration ran.
            Data.Remove("r");
            Data.Remove("t");
        }

        public void CheckVoices(Character character)
        {
            if (character.IsPlayer)
            {
                CheckVoice(Voice, EGender.Generic);
            }
            else
            {
                CAvatar avatarConf = CatalogManager.GetAvatar(character.AvatarID.Value);
                // Players always use the generic gender. Other characters use the catalog avatar's
                // gender, or generic when no avatar matches.
                CheckVoice(Voice, avatarConf?.Gender ?? EGender.Generic);
            }
        }

        private void CheckVoice(StringData voiceID, EGender gender)
        {
            List<Voice> voices = new List<Voice>(VoiceManager.GetVoices(Language.Value, gender));
            // Deprecated and expired voices are filtered out, so a stored ID naming one of them is
            // replaced by the first remaining voice.
            voices.RemoveAll((Voice V) => (V.IsDeprecated || V.IsExpired));
            if (!voices.ContainsOne(v => v.ID == voiceID.Value))
            {
                voiceID.Value = voices[0].ID;
            }
        }

        public bool HasSyntheticVoice()
        {
            // This is the exact complement of HasStudioVoice, so an empty voice counts as
            // synthetic.
            return Voice.Value != "STUDIO_VTS";
        }

        public bool HasStudioVoice()
        {
            return Voice.Value == "STUDIO_VTS";
        }
    }

}
