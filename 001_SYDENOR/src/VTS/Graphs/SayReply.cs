/*
 * SayReply holds one spoken line: its text, speaker and target ids each with emotion data, and an
 * end delay, all bound to its Data dictionary. Both ids default to "_Player_". The reply reports
 * its text under the Say recap title with the speaker id attached.
 */
using SYDENOR.VTS.Avatars;

namespace SYDENOR.VTS.Graphs
{
    public class SayReply : DataObject
    {
        public const string RECAP_TITLE = "Recap_Title_Say";

        public TextModel Text { get; private set; }
        public StringData SpeakerID { get; private set; }
        public EmotionInfo SpeakerEmotionInfo { get; private set; }
        public StringData TargetID { get; private set; }
        public EmotionInfo TargetEmotionInfo { get; private set; }
        public FloatData EndDelay { get; private set; }

        protected override void Create(bool isNew)
        {
            SpeakerID = Data.GetOrCreate("s", "SpeakerID", "_Player_");
            SpeakerEmotionInfo = new EmotionInfo(Data.GetOrCreateDictionary("e", "SpeakerEmotion"));
            TargetID = Data.GetOrCreate("c", "SpeakerTargetID", "_Player_");
            TargetEmotionInfo = new EmotionInfo(Data.GetOrCreateDictionary("ce"));
            Text = TextModel.GetOrCreateTextModel(Data, "t", "TextModel");
            EndDelay = Data.GetOrCreate("d", 0f);
        }

        /// <summary>
        /// Only the two ids are copied. Text, emotions and end delay stay unchanged.
        /// </summary>
        public void CopyMetaFromOther(SayReply otherReply)
        {
            SpeakerID.Value = otherReply.SpeakerID.Value;
            TargetID.Value = otherReply.TargetID.Value;
        }

        public void OnGetRefs(RefsCollector refs)
        {
            // The empty string leaves the sub-label blank, so the line is listed under the recap
            // title alone.
            refs.AddText(RECAP_TITLE, "", Text, SpeakerID);
        }
    }
}
