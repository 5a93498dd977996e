/*
 * SayBlock holds a list of spoken replies bound to the "s" list of its parameters. Init keeps at
 * least one reply in the list. Reference collection, character-id listing and emotion listing each
 * pass over the replies and take speaker and target from every reply. SetReplies rebuilds the list
 * from plain sentences and can alternate speaker and target between them.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class SayBlock : TransitionBlock, ICharacterBlock, IEmotionBlock
    {
        public BoolData UseEndDelays { get; private set; }
        public ObservableList<SayReply> Replies { get; private set; } = new ObservableList<SayReply>();

        public SayBlock() : base("Say")
        {
            EditableParamsInReviewer = true;
        }

        protected override void Init(DictionaryData parameters)
        {
            UseEndDelays = Data.GetOrCreate("d", false);
            BindUtils.Bind(parameters.GetOrCreateList("s", "Sentences"), Replies);
            Replies.ForceAtLeastOneElement();
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            foreach (SayReply reply in Replies)
            {
                reply.OnGetRefs(refs);
            }
        }

        /// <summary>
        /// Each reply adds two entries, speaker then target, so duplicates are kept.
        /// </summary>
        public void GetCharactersID(List<StringData> ids)
        {
            foreach (SayReply reply in Replies)
            {
                ids.Add(reply.SpeakerID);
                ids.Add(reply.TargetID);
            }
        }

        /// <summary>
        /// Results are produced lazily, two per reply: speaker first, then target.
        /// </summary>
        public IEnumerable<CharacterEmotionInfo> GetCharactersEmotions()
        {
            foreach (SayReply reply in Replies)
            {
                yield return new CharacterEmotionInfo(reply.SpeakerID.Value, reply.SpeakerEmotionInfo);
                yield return new CharacterEmotionInfo(reply.TargetID.Value, reply.TargetEmotionInfo);
            }
        }

        /// <summary>
        /// A null id falls back to the first reply's id, which is read before Clear, so the list
        /// must hold at least one reply in that case. With swap on, the roles alternate. For
        /// example, sentences A, B and C with speaker P and target N give A P→N, B N→P and C P→N.
        /// </summary>
        public void SetReplies(IEnumerable<string> sentences, bool swap, string speakerID = null, string targetID = null)
        {
            if (speakerID == null)
            {
                speakerID = Replies[0].SpeakerID.Value;
            }
            if (targetID == null)
            {
                targetID = Replies[0].TargetID.Value;
            }
            Replies.Clear();

            foreach(string sentence in sentences)
            {
                SayReply sayReply = DataObject.Create<SayReply>(null);
                sayReply.SpeakerID.Value = speakerID;
                sayReply.TargetID.Value = targetID;
                sayReply.Text.Set(sentence);
                Replies.Add(sayReply);
                if (swap)
                {
                    Utils.Swap(ref speakerID, ref targetID);
                }
            }
        }
    }

    public class SayBlockInfo : BlockInfoContainer<SayBlock, PlayerSayBlock> { }
}
