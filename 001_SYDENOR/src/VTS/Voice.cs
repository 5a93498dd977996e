using System;

namespace SYDENOR.VTS
{
    /// <summary>
    /// One voice of the catalogue built by VoiceManager: a speech-synthesis voice of a provider, or
    /// the studio voice (recorded files). A voice given an expiration date is deprecated, and
    /// expired once that date has passed.
    /// </summary>
    public class Voice
    {
        /// <summary>
        /// Services a voice comes from; NULL stands for "any provider" in VoiceManager filters.
        /// </summary>
        public enum EProvider { Google, MSAzure, IBM, Acapela, ReadSpeaker, STUDIO, NULL }

        /// <summary>
        /// Reference stored in the project (ContextCharacter.Voice), unique in the catalogue.
        /// </summary>
        public string ID { get; private set; }
        public string Name { get; private set; }
        public EProvider Provider { get; private set; }
        /// <summary>
        /// Name of the voice in the provider's service, e.g. "fr-FR#fr-FR-Wavenet-B#1".
        /// </summary>
        public string NameInService { get; private set; }
        public EGender Gender { get; private set; }
        public string Region { get; private set; }
        /// <summary>
        /// Locale in the provider's form, e.g. "FR_FR" (Google, ReadSpeaker) or "fr-FR" (Azure, IBM).
        /// </summary>
        public string Localization { get; private set; }
        /// <summary>
        /// Language key with its region when they differ, e.g. "FR-CA".
        /// </summary>
        public string CompleteKey { get; private set; }
        /// <summary>
        /// Set on deprecated voices: the date from which the voice is no longer served.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        public bool IsStudio => Provider == EProvider.STUDIO;
        public bool IsDeprecated => ExpirationDate.HasValue;
        public bool IsExpired => ExpirationDate.HasValue && DateTime.Now >= ExpirationDate.Value;

        public virtual string DisplayName => Name;

        #region Constructor
        public Voice(string id, string name, EProvider provider, string nameInService, EGender gender, string region = null, string localization = null, string completeKey = null)
        {
            ID = id;
            Name = name;
            Provider = provider;
            NameInService = nameInService;
            Gender = gender;
            Region = region;
            Localization = localization;
            CompleteKey = completeKey;
        }
        #endregion
    }
}
