namespace SYDENOR.VTS
{
    /// <summary>
    /// A text as spoken by one voice. Its Reference names the sound files of that speech (plus the
    /// extension) in the language folder of the project's sounds: the hash of the voice reference
    /// and the text, so a new text or a new voice gives a new file.
    /// </summary>
    public class SpokenText
    {
        /// <summary>
        /// Average speech rate used when no recorded sound gives the duration.
        /// </summary>
        private const float CHARACTERS_PER_SECOND = 14f;
        private const float MIN_READ_DURATION = 1f;

        /// <summary>
        /// Voice ID for a synthesis voice, or the studio key (ending with the studio reference);
        /// null when the voice is not in the catalogue.
        /// </summary>
        public string VoiceReference { get; private set; }
        public Voice.EProvider Provider { get; private set; }
        public string Text { get; private set; }
        public bool IsPlayer { get; private set; }
        /// <summary>
        /// Sound file name without extension; null when the voice is unknown.
        /// </summary>
        public string Reference { get; private set; }

        #region Constructor
        /// <summary>
        /// Text spoken by a synthesis voice of the catalogue; voice may be null (unknown voice ID).
        /// </summary>
        public SpokenText(Voice voice, string text, bool isPlayer)
            : this(voice?.ID, voice != null ? voice.Provider : Voice.EProvider.NULL, text, isPlayer)
        {
        }

        /// <summary>
        /// Text spoken under a voice reference, e.g. the studio key built by VoiceManager.
        /// </summary>
        public SpokenText(string voiceReference, Voice.EProvider provider, string text, bool isPlayer)
        {
            VoiceReference = voiceReference;
            Provider = provider;
            Text = text;
            IsPlayer = isPlayer;
            Reference = voiceReference == null ? null : GetHash(voiceReference + "##" + text);
        }
        #endregion

        /// <summary>
        /// Time in seconds the text takes to be said, estimated from its length (at least one
        /// second), for when there is no sound to measure.
        /// </summary>
        public float GetEstimatedReadDuration()
        {
            int length = Text == null ? 0 : Text.Trim().Length;
            return System.Math.Max(MIN_READ_DURATION, length / CHARACTERS_PER_SECOND);
        }

        /// <summary>
        /// File-name-safe hash of a key (lowercase hexadecimal MD5).
        /// </summary>
        public static string GetHash(string key)
        {
            return Utils.MD5(key);
        }
    }
}
