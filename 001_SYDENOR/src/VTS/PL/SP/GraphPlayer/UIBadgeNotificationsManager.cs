/*
 * Shows badge notifications: each call plays a badge sound and adds a notification prefab to a
 * layout. The sound clip is loaded from the project's media path the first time it is needed. A
 * level switch stops the sound, clears the notifications and forces the clip to be loaded again.
 * The audio source is created in Awake with the project's badge volume and never loops.
 */
using SYDENOR.VTS.Medias;
using System.Collections;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIBadgeNotificationsManager : Singleton<UIBadgeNotificationsManager>
    {
        [SerializeField] private Transform _notifsLayout;
        private AudioSource _audioSource;
        private bool _soundLoaded;

        protected override void Awake()
        {
            base.Awake();
            _audioSource = base.gameObject.AddComponent<AudioSource>();
            _audioSource.spatialize = false;
            _audioSource.volume = ScenarioMain.Instance.Project.BadgeSoundVolume.Value;
            _audioSource.loop = false;

            // The handler subscribed here is removed in OnDestroy, and only while the ScenarioMain
            // instance still exists.
            ScenarioMain.Instance.BeforeSwitchLevel += SwitchLevel;
        }


        private void OnSoundLoaded(MediaElement soundMedia)
        {
            // A missing media element or clip leaves _soundLoaded false, so the next notification
            // tries loading again.
            if (soundMedia != null && soundMedia.clip != null)
            {
                _audioSource.clip = soundMedia.clip;
                _soundLoaded = true;
            }
        }

        protected override void OnDestroy()
        {
            _audioSource.Stop();
            if (ScenarioMain.Exists)
            {
                ScenarioMain.Instance.BeforeSwitchLevel -= SwitchLevel;
            }
            base.OnDestroy();
        }

        public void AddNotification(Badge badge)
        {
            // The sound coroutine runs alongside the synchronous creation of the notification, so
            // the badge appears before a first-time load finishes.
            StartCoroutine(PlaySound());
            var notif = Prefabs.Instantiate<UIBadgeNotification>();
            _notifsLayout.AddChildNormalized(notif, true);
            notif.transform.localRotation = Quaternion.identity;
            notif.Init(badge);
        }

        private IEnumerator PlaySound()
        {
            if (!_soundLoaded)
            {
                MediaElement soundMedia = MediaManager.Instance.GetMediaByPath(ScenarioMain.Instance.Project.BadgeSound.Value);
                yield return MediaManager.Instance.LoadMedia(soundMedia);
                OnSoundLoaded(soundMedia);
            }

            if (_audioSource.clip != null)
            {
                // A new badge restarts the sound instead of overlapping it.
                if (_audioSource.isPlaying)
                {
                    _audioSource.Stop();
                }
                // The coroutine waits frame by frame until the clip reports a positive length, and
                // only then plays it.
                while (_audioSource.clip.length <= 0)
                {
                    yield return null;
                }
                _audioSource.Play();
            }
        }

        private void SwitchLevel(ScenarioMain sim = null)
        {
            _audioSource.Stop();
            _notifsLayout.DestroyAllChildren();
            _soundLoaded = false;
        }
    }
}
