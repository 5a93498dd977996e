/*
 * Models the categories and replies of a QA block, each backed by a Data dictionary whose keys are
 * read or created in Create. A category keeps its parent block so that every reply it builds
 * shares that block's ReplyTypeData object, and this shared value decides in OnGetRefs whether a
 * reply's answer text is collected. Replies are bound to their stored list through converters, and
 * an empty list gets one default entry. Reference gathering flows from category to reply,
 * collecting texts, the variables read by the condition, and the flag the reply sets.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

using SYDENOR.VTS.Avatars;

namespace SYDENOR.VTS.Graphs
{
    public class QaCategory : DataObject
    {
        public QaBlock ParentQaBlock { get; private set; }

        public TextModel Name { get; private set; }

        public ObservableList<QaReply> Replies { get; private set; } = new ObservableList<QaReply>();

        /// <summary>
        /// The parent must be non-null before Create runs, because Create reads its ReplyTypeData
        /// for each reply it builds.
        /// </summary>
        public QaCategory(QaBlock parentQaBlock)
        {
            this.ParentQaBlock = parentQaBlock;
        }

        protected override void Create(bool isNew)
        {
            Name = TextModel.GetOrCreateTextModel(Data, "n", "Name");

            // The converters turn each stored dictionary into a QaReply and each QaReply back into
            // its Data, which keeps Replies and the stored list in step.
            ListDataConverterBind<QaReply> replyBind = new ListDataConverterBind<QaReply>(Data.GetOrCreateList("r", "Replies"), Replies);
            replyBind.SetConverters(
                    (data) =>
                    {
                        QaReply reply = new QaReply(ParentQaBlock.ReplyTypeData);
                        reply.Create(data);
                        return reply;
                    },
                    (reply) => { return reply.Data; });

            // Create a default reply with default content
            if (Replies.Count == 0)
            {
                // After Create, a category always has at least one reply. This one is built with
                // null data, so its keys take their defaults.
                QaReply reply = new QaReply(ParentQaBlock.ReplyTypeData);
                reply.Create(null);
                Replies.Add(reply);
            }
        }

        public void OnGetRefs(RefsCollector refs, bool vocalizePlayer)
        {
            refs.AddText(QaBlock.RECAP_TITLE, "Recap_Element_Category", Name);

            foreach (QaReply reply in this.Replies)
            {
                reply.OnGetRefs(refs, vocalizePlayer);
            }
        }
    }

    public class QaReply : DataObject
    {
        public IntData ReplyType { get; private set; }

        public StringData SpeakerID { get; private set; }

        public EmotionInfo SpeakerEmotionInfo { get; private set; }

        public TextModel Question { get; private set; }

        public StringData TargetID { get; private set; }

        public EmotionInfo TargetEmotionInfo { get; private set; }

        public TextModel Answer { get; private set; }

        public StringData Condition { get; private set; }

        public StringData SelectedFlag { get; private set; }

        public ListData Scores { get; private set; }

        /// <summary>
        /// The IntData is held by reference rather than copied out as a number, so a later change
        /// to the block's reply type shows up in every reply's OnGetRefs.
        /// </summary>
        public QaReply(IntData replyType)
        {
            ReplyType = replyType;
        }

        protected override void Create(bool isNew)
        {
            SpeakerID = Data.GetOrCreate("k", "SpeakerID", "_Player_");
            SpeakerEmotionInfo = new EmotionInfo(Data.GetOrCreateDictionary("e", "SpeakerEmotion"));
            Question = TextModel.GetOrCreateTextModel(Data, "q", "Question");

            TargetID = Data.GetOrCreate("t", "TargetID", string.Empty);
            TargetEmotionInfo = new EmotionInfo(Data.GetOrCreateDictionary("m"));
            Answer = TextModel.GetOrCreateTextModel(Data, "a", "Answer");

            // Change separated emotion type and level keys into a single key containing a dictionary data
            StringData oldEmotionType;
            // The old keys are removed after their values are moved, so a later Create on the same
            // Data does not overwrite TargetEmotionInfo with them again.
            if (Data.TryGetString("EmotionType", out oldEmotionType))
            {
                TargetEmotionInfo.Type.Value = oldEmotionType.Value;
                Data.Remove("EmotionType");
            }

            IntData oldEmotionLevel;
            if (Data.TryGetInt("EmotionLevel", out oldEmotionLevel))
            {
                TargetEmotionInfo.Level.Value = oldEmotionLevel.Value;
                Data.Remove("EmotionLevel");
            }

            Condition = Data.GetOrCreate("c", "Condition", string.Empty);
            SelectedFlag = Data.GetOrCreate("f", string.Empty);
            Scores = Data.GetOrCreateList("s", "Scores");
            ScoreData.CheckScoreList(Scores);
        }

        public void OnGetRefs(RefsCollector refs, bool vocalizePlayer)
        {
            // With player voice off, a question whose speaker is "_Player_" is collected with an
            // empty speaker. For example, vocalizePlayer false and SpeakerID "_Player_" gives "".
            // Any other speaker keeps its ID.
            string questionSpeakerID = SpeakerID.Value;
            if (!vocalizePlayer && SpeakerID.Value == "_Player_")
                questionSpeakerID = string.Empty;

            refs.AddText(QaBlock.RECAP_TITLE, "Recap_Element_Question", Question, questionSpeakerID);
            // The answer text is collected only for SingleMessage replies. For other reply types,
            // the answer is left out.
            if (ReplyType.Value == (int)EQaReplyType.SingleMessage)
            {
                refs.AddText(QaBlock.RECAP_TITLE, "Recap_Element_Answer", Answer, TargetID);
            }

            refs.SearchVariableRefsInExpression(Condition);
            refs.AddVariable_Set(SelectedFlag, null);
        }

        /// <summary>
        /// Only the speaker, the target and both emotion types and levels are copied. The question,
        /// answer, condition, flag and scores stay unchanged.
        /// </summary>
        public void CopyMetaFromOther(QaReply otherReply)
        {
            SpeakerID.Value = otherReply.SpeakerID.Value;
            TargetID.Value = otherReply.TargetID.Value;
            SpeakerEmotionInfo.Type.Value = otherReply.SpeakerEmotionInfo.Type.Value;
            SpeakerEmotionInfo.Level.Value = otherReply.SpeakerEmotionInfo.Level.Value;
            TargetEmotionInfo.Type.Value = otherReply.TargetEmotionInfo.Type.Value;
            TargetEmotionInfo.Level.Value = otherReply.TargetEmotionInfo.Level.Value;
        }
    }
}
