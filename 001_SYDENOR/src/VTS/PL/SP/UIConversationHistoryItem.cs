/*
 * Fills one history row with a reply's text and, when a character preview is assigned, shows the
 * speaker in it.
 */
using SYDENOR.VTS.PL.Menu;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP
{
    public class UIConversationHistoryItem : MonoBehaviour
    {
        [SerializeField] private UICharacterPreview _characterPreview;
        [SerializeField] private TMP_Text _text;

        public void Init(ConversationReply reply)
        {
            _text.text = reply.text;

            // Without an assigned preview, the row only shows the text.
            if (_characterPreview)
            {
                _characterPreview.SetCharacter(reply.speakerID);
            }
        }
    }
}
