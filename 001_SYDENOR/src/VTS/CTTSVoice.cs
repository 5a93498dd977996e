using System;

namespace SYDENOR.VTS
{
    /// <summary>
    /// The cloud text-to-speech voice a character slot speaks with, known by its voice ID
    /// (Voice.ID): two voices of the same ID are the same voice.
    /// </summary>
    public sealed class CTTSVoice : IEquatable<CTTSVoice>
    {
        public string ID { get; }

        public CTTSVoice(string id)
        {
            ID = id ?? string.Empty;
        }

        public bool Equals(CTTSVoice other)
        {
            return other != null && other.ID == ID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CTTSVoice);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
