/*
 * Holds one conversation line: who spoke, what was said and the scene it belongs to; only the
 * scene stays writable after construction.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL.SP
{
    public class ConversationReply
    {
        public readonly string speakerID;
        public readonly string text;
        public Scene scene;

        public ConversationReply(string speakerID, string text, Scene scene)
        {
            this.speakerID = speakerID;
            this.text = text;
            this.scene = scene;
        }
    }
}
