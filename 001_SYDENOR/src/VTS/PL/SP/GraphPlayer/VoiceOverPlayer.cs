/*
 * Plays a character's voice for a text on a given GameObject, reusing one VoiceOverPlayer
 * component per object. Each new voice first stops the previous one, and destroying the object
 * stops playback.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class VoiceOverPlayer : MonoBehaviour
    {
        public static void PlayVoice(GameObject container, TextModel text, StringData characterID)
        {
            // Nothing plays, and no component is added, unless both the character ID and the text
            // have values.
            if (characterID.HasValue && text.HasValue)
            {
                container.GetOrAddComponent<VoiceOverPlayer>().PlayVoice(text, characterID);
            }
        }

        private void PlayVoice(TextModel text, StringData characterID)
        {
            StopSound();
            _loadCoroutine = StartCoroutine(Singleton<ScenarioMain>.Instance.PlayVoice(text, characterID.Value));
        }

        private void OnDestroy()
        {
            StopSound();
        }

        private Coroutine _loadCoroutine;
        public void StopSound()
        {
            if (_loadCoroutine != null)
            {
                StopCoroutine(_loadCoroutine);
                _loadCoroutine = null;
            }
            // Runs even when no coroutine was started here.
            VTSEngine.StopSound();
        }
    }
}
