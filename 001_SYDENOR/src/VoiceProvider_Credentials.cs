using System;

namespace SYDENOR
{
    /// <summary>
    /// Text-to-speech accounts, one per provider and plan. The values are the serialized fields of
    /// the "VoiceProvider_Credentials" prefab.
    /// </summary>
    public class VoiceProvider_Credentials : PersistentSingleton<VoiceProvider_Credentials>
    {
        [Serializable]
        public class App
        {
            public string application;
            public string login;
            public string password;
        }

        public App GoogleFree = new App();
        public App IBMNormal = new App();
        public App MSAzureFree = new App();
        public App ReadSpeakerFree = new App();
        public App ReadSpeakerNormal = new App();
    }
}
