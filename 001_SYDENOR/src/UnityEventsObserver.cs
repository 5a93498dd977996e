/*
 * Forwards Unity's render, audio-filter and destroy messages to C# events that other code can
 * subscribe to. Each event starts with a no-op handler, so it can be raised without a null check.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UnityEventsObserver : MonoBehaviour
    {
        public delegate void PostRenderEvent(GameObject sender);

        public delegate void RenderImageEvent(RenderTexture source, RenderTexture dest);

        public delegate void AudioFilterReadEvent(GameObject sender, float[] data, int channels);

        public delegate void DestroyEvent(GameObject sender);

        public event PostRenderEvent OnPostRenderEvent = a => { };

        public event RenderImageEvent OnRenderImageEvent = (a, b) => { };

        public event AudioFilterReadEvent OnAudioFilterReadEvent = (a, b, c) => { };

        public event DestroyEvent OnDestroyEvent = a => { };

        private GameObject _gameObject;

        private void Awake()
        {
            // The cached GameObject is passed as the sender. OnAudioFilterRead runs on Unity's
            // audio thread, where the gameObject property cannot be read.
            _gameObject = gameObject;
        }

        private void OnPostRender()
        {
            OnPostRenderEvent(_gameObject);
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            OnRenderImageEvent?.Invoke(source, destination);
            // Blit runs after the handlers and writes source into destination.
            Graphics.Blit(source, destination);
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            OnAudioFilterReadEvent(_gameObject, data, channels);
        }

        private void OnDestroy()
        {
            OnDestroyEvent(_gameObject);
        }
    }
}
