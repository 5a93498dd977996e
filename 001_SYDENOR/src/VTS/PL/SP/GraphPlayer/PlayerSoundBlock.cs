/*
 * Plays graph sound blocks through SoundPlayer objects. Each SoundPlayer is a GameObject with its
 * own AudioSource, kept in a static list of at most eight. Ambient sounds loop, and an ambient
 * block playing the same media only changes the volume. A different ambient sound replaces the
 * current one, with an optional fade. One-shot sounds end themselves when playback stops or is
 * skipped. A block that waits for the end gets output 0 from SoundEnded, while the others continue
 * at once. Ambient players can be saved and restored through their Save keys.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.SceneMedia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerSoundBlock : GenericPlayerBlock<SoundBlock>
    {
        SoundPlayer _sound;

        public override void OnExecute()
        {
            // An ambient block reuses the current ambient player when the media matches, fading to
            // the new volume. Otherwise it fades out or stops that player before starting its own.
            if (Model.IsAmbient)
            {
                SoundPlayer ambiantPlayer = SoundPlayer.GetAmbientSoundPlayer();
                if (ambiantPlayer != null)
                {
                    if (ambiantPlayer.MediaRef == Model.Sound.Value)
                    {
                        ambiantPlayer.SetVolume(Model.Volume.Value, true);
                        TriggerOutput(0);
                        return;
                    }
                    else
                        ambiantPlayer.Interrupt(Model.Fade.Value);
                }
            }

            SceneryMedia media = _sim.GetSceneryMediaBySlotID(Model.SlotIndex.Value);

            // An empty sound reference means stop: a one-shot block stops all non-ambient sounds,
            // and then the graph continues.
            if (string.IsNullOrEmpty(Model.Sound.Value))
            {
                if (Model.IsOneShot)
                    SoundPlayer.StopAllOneShotSounds();
                TriggerOutput(0);
                return;
            }

            // Parenting under the slot's media makes the sound follow it. Init spatializes the
            // sound when a non-default slot is set.
            GameObject soundObject = new GameObject("SoundPlayer");
            if (media != null)
            {
                soundObject.transform.SetParent(media.transform, false);
            }

            _sound = soundObject.AddComponent<SoundPlayer>();
            _sound.Init(this);
            // Ambient sounds loop and never end on their own, so they never hold the graph.
            if (!Model.WaitEnd.Value || Model.IsAmbient)
                TriggerOutput(0);
        }

        public override void Exit()
        {
            if (_sound != null)
            {
                // Clearing WaitEnd stops SoundEnded from firing output after the block has exited.
                _sound.WaitEnd = false;
                if (Model.WaitEnd.Value && Model.IsOneShot)
                    _sound.Interrupt(false);
            }

            base.Exit();
        }
    }

    public class SoundPlayer : MonoBehaviour
    {
        public string MediaRef { get; private set; }
        public bool Ambient { get; private set; }
        public bool WaitEnd { get; set; }
        public bool FadeIn { get; private set; }
        public bool FadingOut { get; private set; }

        PlayerSoundBlock _block;
        AudioSource _audioSource;
        /// <summary>
        /// Volume requested by the block; _volume is the effective value returned by the project
        /// for this media.
        /// </summary>
        float _specificVolume;
        float _volume;
        /// <summary>
        /// Shared registry of live players, used for ambient lookup, bulk stop and pause.
        /// </summary>
        private static List<SoundPlayer> _allSounds = new List<SoundPlayer>();
        const float FADE_DURATION = 4f;

        MediaElement _soundMedia;
        ScenarioMain _sim;

        private void Awake()
        {
            _sim = ScenarioMain.Instance;
            _allSounds.Add(this);
            // Caps the registry at eight players; the oldest are destroyed first.
            while (_allSounds.Count > 8)
            {
                SoundPlayer oldest = _allSounds[0];
                _allSounds.Remove(oldest);
                Destroy(oldest.gameObject);
            }
        }

        private void OnDestroy()
        {
            RemoveFromInstances();
        }

        public void RemoveFromInstances()
        {
            _allSounds.Remove(this);
        }

        public void Init(PlayerSoundBlock block)
        {
            _block = block;
            SoundBlock model = block.Model;
            Init(model.Sound.Value, model.Volume.Value, model.IsAmbient, model.WaitEnd.Value, model.Fade.Value, !model.SlotIndex.IsAtDefaultValue());
        }

        public void Init(UIMessagePlayer block)
        {
            Init(block.Model.Sound.Value, block.Model.Volume.Value, false, false, false, false);
        }

        /// <summary>
        /// Restarts playback from fields restored by LoadAmbiantSound, always as ambient and
        /// non-spatialized. The saved effective volume is passed back in as the requested volume.
        /// </summary>
        public void Init()
        {
            Init(MediaRef, _volume, true, WaitEnd, FadeIn);
        }

        /// <summary>
        /// Configures a new AudioSource, resolves the media and starts loading it. A full spatial
        /// blend of 1 makes the sound 3D with linear falloff to 100 units.
        /// </summary>
        public void Init(string mediaRef, float volume = -1, bool isAmbient = false
            , bool waitEnd = false, bool fadeIn = false, bool spatialized = false)
        {
            Ambient = isAmbient;
            WaitEnd = waitEnd;
            FadeIn = fadeIn;
            _specificVolume = volume;

            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.spatialize = spatialized;
            _audioSource.bypassEffects = false;
            _audioSource.bypassListenerEffects = false;
            _audioSource.bypassReverbZones = false;
            _audioSource.priority = 0; //128 by default. Zero is the highest priority.
            _audioSource.spatialBlend = spatialized ? 1 : 0;
            _audioSource.maxDistance = 100f;
            _audioSource.rolloffMode = AudioRolloffMode.Linear;

            MediaRef = mediaRef;
            _soundMedia = MediaManager.Instance.GetMediaByPath(mediaRef);

            // An unknown media ends the player at once, firing the block's output if it waits.
            if (_soundMedia == null)
            {
                SoundEnded();
                return;
            }

            // Called before loading so _volume is ready when OnSoundLoaded sets the start volume.
            SetVolume();
            _sim.LaunchCoroutine(MediaManager.Instance.LoadMedia(_soundMedia), () => OnSoundLoaded(_soundMedia));
        }

        public void Interrupt(bool fadeOut)
        {
            if (fadeOut)
            {
                // A fading player is excluded from GetAmbientSoundPlayer, so a new ambient sound
                // can start while this one fades to zero over FADE_DURATION seconds.
                FadingOut = true;
                Tweener.Begin(gameObject, FADE_DURATION, true).AddInterpolator(new FloatInterpolator(_audioSource.volume, 0f, value => _audioSource.volume = value)).SetCallback(SelfDestroy);
            }
            else
            {
                SelfDestroy();
            }
        }

        void SelfDestroy()
        {
            RemoveFromInstances();
            if (_audioSource != null)
                _audioSource.Stop();
            Destroy(gameObject);
        }

        public void Pause(bool val)
        {
            if (_audioSource)
            {
                if (val)
                    _audioSource.Pause();
                else
                    _audioSource.UnPause();
            }
        }

        /// <summary>
        /// A media without a clip ends the player. Ambient clips loop.
        /// </summary>
        void OnSoundLoaded(MediaElement soundMedia)
        {
            if (soundMedia.clip == null)
            {
                SoundEnded();
                return;
            }

            // With FadeIn, the volume starts at zero and PlaySoundWhenLoaded ramps it up.
            _audioSource.volume = FadeIn ? 0f : _volume;
            _audioSource.clip = soundMedia.clip;
            _audioSource.loop = Ambient;

            StartCoroutine(PlaySoundWhenLoaded());
        }

        IEnumerator PlaySoundWhenLoaded()
        {
            // Waits while the clip has no length and has not yet loaded or failed to load.
            while (_audioSource.clip.length <= 0 && _audioSource.clip.loadState != AudioDataLoadState.Loaded && _audioSource.clip.loadState != AudioDataLoadState.Failed)
                yield return null;
            _audioSource.Play();

            if (FadeIn)
                Tweener.Begin(gameObject, FADE_DURATION).AddInterpolator(new FloatInterpolator(0f, _volume, value => _audioSource.volume = value));

            if (!Ambient)
            {
                // Waits while the clip plays or time is stopped, so a frozen game does not count
                // as the end. A waited sound ends early when SpaceSkip returns true.
                while ((_audioSource.isPlaying || Time.timeScale == 0f) && !(WaitEnd && _sim.SpaceSkip()))
                    yield return null;
                SoundEnded();
            }
        }

        /// <summary>
        /// Output fires only for players created by a block that waits for the end.
        /// </summary>
        void SoundEnded()
        {
            if (WaitEnd && _block != null)
                _block.TriggerOutput(0);
            Destroy(gameObject);
        }

        public void SetVolume()
        {
            SetVolume(_specificVolume, false);
        }

        /// <summary>
        /// Stores the requested volume and resolves the effective one through the project. It then
        /// sets it directly or tweens to it, by default over 0.5 seconds with smoothing.
        /// </summary>
        public void SetVolume(float volume, bool fade = true, float fadeDuration = 0.5f)
        {
            _specificVolume = volume;
            _volume = _sim.Project.GetSoundVolume(_soundMedia, volume, Ambient);
            if (!fade)
            {
                _audioSource.volume = _volume;
            }
            else
            {
                Tweener.Begin(gameObject, fadeDuration).AddInterpolator(new FloatInterpolator(_audioSource.volume, _volume, value => _audioSource.volume = value)).Smooth(2f);
            }
        }

        public static SoundPlayer GetAmbientSoundPlayer()
        {
            if (_allSounds == null)
                return null;
            // Returns the first ambient player that is not fading out, or null.
            return _allSounds.Find(s => s.Ambient && !s.FadingOut);
        }

        public static void StopAllOneShotSounds()
        {
            // Iterates a copy because Interrupt(false) removes players from _allSounds.
            foreach (SoundPlayer player in new List<SoundPlayer>(_allSounds))
            {
                if (!player.Ambient)
                    player.Interrupt(false);
            }
        }

        public static void PauseCurrentSounds(bool val, bool pauseAmbientSounds)
        {
            foreach (SoundPlayer player in _allSounds)
            {
                // Ambient players are skipped unless pauseAmbientSounds is true.
                if (!pauseAmbientSounds && player.Ambient)
                    continue;

                player.Pause(val);
            }
        }

        public class Save
        {
            public const string MEDIAREF = "mr";
            public const string VOLUME = "v";
            public const string WAITEND = "we";
            public const string FADEIN = "fi";
            public const string FADINGOUT = "fo";
        }

        public void SaveAmbiantSound(DictionaryData state)
        {
            state.GetOrCreate(Save.MEDIAREF, "").Value = MediaRef;
            state.GetOrCreate(Save.VOLUME, 0f).Value = _volume; //We set volume and not specific volume to save the game if made while fading
            state.GetOrCreate(Save.WAITEND, false).Value = WaitEnd;
            state.GetOrCreate(Save.FADEIN, false).Value = FadeIn;
            state.GetOrCreate(Save.FADINGOUT, false).Value = FadingOut;
        }

        /// <summary>
        /// Each key is optional; a missing key leaves the current value. No AudioSource is created
        /// here.
        /// </summary>
        public void LoadAmbiantSound(DictionaryData state)
        {
            if (state.TryGetString(Save.MEDIAREF, out var mediaRef))
                MediaRef = mediaRef.Value;
            
            if (state.TryGetFloat(Save.VOLUME, out var volume))
                _volume = volume.Value;
            
            if (state.TryGetBool(Save.WAITEND, out var waitEnd))
                WaitEnd = waitEnd.Value;

            if (state.TryGetBool(Save.FADEIN, out var fadeIn))
                FadeIn = fadeIn.Value;

            if (state.TryGetBool(Save.FADINGOUT, out var fadingOut))
                FadingOut = fadingOut.Value;
        }
    }
}
