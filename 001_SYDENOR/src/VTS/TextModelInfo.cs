/*
 * Wraps one referenced TextModel with its location, title key and optional speaker, and resolves
 * that speaker's voice data for the project's current context. The constructor only stores the
 * reference; Init must follow, and it looks up the Character, sets ValidSpeaker and, when the
 * speaker is valid, the context character and the sound folder for its language. Spoken-text
 * queries go through VoiceManager for a context ID, and sound files are looked for in that folder
 * as mp3 first, then ogg. DuplicateStudioVoices compares the cached SpokenText with a fresh one
 * and copies voice files over to the new reference.
 */
using SYDENOR.Localization;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using static SYDENOR.VTS.VTSStyles;

namespace SYDENOR.VTS
{
    /// <summary>
    /// A text item including its context
    /// </summary>
    public class TextModelInfo : DataRef
    {
        private Project _project;

        public string LocationType { get; set; }
        public string TitleKey { get; private set; }

        public string CharacterID { get; set; }
        /// <summary>
        /// True whenever a character ID was given, even if Init finds no such character;
        /// ValidSpeaker records whether the character was found.
        /// </summary>
        public bool Spoken => CharacterID != null;

        public TextModel TextModel { get; private set; }
        public Character Character { get; private set; }

        //speech context treatements
        public ContextCharacter ContextCharacter { get; private set; }
        public string SoundDirectory { get; private set; }

        public bool ValidSpeaker { get; private set; }

        //Refs treatements
        public int GraphOrderIndex { get; set; }
        public int AZIndex { get; set; }

        //Refers to the current index in the display collection
        public int CurrentDisplayIndex { get; set; }

        public bool Selected { get; set; }

        public bool ModifiedByTextImport { get; set; }

        public string SourceText { get; set; }

        public SpokenText SpokenText { get; set; }

        public TextModelInfo(RefsCollector textsCollector, string locationType, string titleKey, TextModel target, string characterID = null) : base(textsCollector, target.Data, 0)
        {
            this.LocationType = locationType;
            this.TitleKey = titleKey;
            this.TextModel = target;
            // An empty ID is stored as null, so Spoken is false for "" as well.
            this.CharacterID = !string.IsNullOrEmpty(characterID) ? characterID : null
            ;
        }

        public void Init(Project project)
        {
            _project = project;
            Character = project.GetCharacter(CharacterID);
            // When the character is not found, the speech methods below return null or false and
            // SoundDirectory stays unset.
            ValidSpeaker = Character != null;
            RefreshContextCharacter(_project.ContextID.Value);
        }

        /// <summary>
        /// Can be called again when the project context changes; it does nothing without a valid
        /// speaker.
        /// </summary>
        public void RefreshContextCharacter(string contextID)
        {
            if (!ValidSpeaker)
                return;
            ContextCharacter = _project.GetContextCharacter(Character, contextID);
            SoundDirectory = Path.Combine(_project.RootSoundDirectory, ContextCharacter.Language.Value);
        }

        public bool IsStudioVoice()
        {
            if (!Spoken)
                return false;

            SpokenText spokenText = GetSpokenText();
            if (spokenText != null && spokenText.IsStudioVoice())
                return true;

            return false;
        }

        public bool IsAudioFileMissing()
        {
            if (!Spoken)
                return false;
            SpokenText spokenText = GetSpokenText();
            //necessary when editing a project keep the AudioFileMissing status
            if (spokenText != null && !HasSoundFile(spokenText))
                return true;
            return false;
        }

        public bool HasVoiceSoundFile()
        {
            var spoken = GetSpokenText();
            // Unlike the two checks above, this one does not test Spoken; GetSpokenText already
            // returns null without a valid speaker.
            return spoken != null &&  HasSoundFile(spoken);
        }

        public SpokenText GetSpokenText()
        {
            return GetSpokenTextForContext(_project.ContextID.Value);
        }

        public SpokenText GetSpokenTextForContext(string contextID)
        {
            if (ValidSpeaker)
            {
               return VoiceManager.GetSpokenText(Character, contextID, ContextCharacter, TextModel.GetSpeech(contextID));
            }
            else
                return null;
        }

        /// <summary>
        /// An mp3 is preferred over an ogg; the empty string returned when neither exists is what
        /// HasSoundFile treats as missing.
        /// </summary>
        public string GetSoundFile(SpokenText spokenText)
        {
            string soundFile = GetSoundPath(spokenText, ".mp3");
            if (File.Exists(soundFile))
                return soundFile;
            soundFile = GetSoundPath(spokenText, ".ogg");
            if (File.Exists(soundFile))
                return soundFile;

            return "";
        }

        public bool HasSoundFile(SpokenText spokenText)
        {
            // Empty text counts as having a sound, since there is nothing to voice.
            return string.IsNullOrEmpty(spokenText.Text) || !string.IsNullOrEmpty(GetSoundFile(spokenText));
        }


        public string GetSoundPath(SpokenText spokenText, string extension)
        {
            // For example, Reference "A12" with ".ogg" gives SoundDirectory/A12.ogg.
            string fileName = spokenText.Reference + extension;
            return Path.Combine(SoundDirectory, fileName);
        }

        /// <summary>
        /// Obsolote
        /// </summary>
        public void RefreshSpokenText()
        {
            // Caches the current spoken text in the property that DuplicateStudioVoices later
            // treats as the previous reference.
            SpokenText = GetSpokenText();
        }

        public void DuplicateStudioVoices()
        {
            // The fresh result is compared with the cached SpokenText property, which holds the
            // reference from the last refresh.
            SpokenText spokenText = GetSpokenText();
           
            if(SpokenText != null &&  Spoken && ValidSpeaker &&
                spokenText.IsStudioVoice())
            {
                string oldFileName = Path.Combine(SoundDirectory, SpokenText.Reference);
                string newFileName = Path.Combine(SoundDirectory, spokenText.Reference);
                // Files are copied only when the reference changed, for the ogg, lipsync and mp3
                // files.
                if (oldFileName != newFileName)
                {
                    CopyFileIfExists(oldFileName, newFileName, ".ogg");
                    CopyFileIfExists(oldFileName, newFileName, ".lipsync");
                    CopyFileIfExists(oldFileName, newFileName, ".mp3");
                }
            }
            // The cache is updated whether or not files were copied, so the next call compares
            // against this reference.
            SpokenText = spokenText;
        }
        private void CopyFileIfExists(string oldVoice, string newVoice, string ext)
        {
            string oldFile = oldVoice + ext;
            string newFile = newVoice + ext;
            // An existing target file is kept, and a missing source is skipped.
            if (File.Exists(oldFile) && !File.Exists(newFile))
                File.Copy(oldFile, newFile, true);
        }
    }
}
