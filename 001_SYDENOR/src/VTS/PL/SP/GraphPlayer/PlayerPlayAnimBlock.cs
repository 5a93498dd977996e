/*
 * Plays per-character animation clips, or applies poses, on scene avatars after an optional delay,
 * then fires output 0. OnExecute starts a coroutine that waits Model.Delay seconds and then
 * dispatches by mode. In Animation mode with WaitForEnd set, _animCounter counts the clips
 * started, and OnAnimationEnd fires the output when the count returns to zero. Otherwise the
 * output fires at once.
 */
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Graphs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerPlayAnimBlock : GenericPlayerBlock<PlayAnimBlock>
    {
        private int _animCounter = 0;
        private Coroutine _waitCoroutine;
        private bool WaitForEnd => Model.WaitForEnd.Value && Model.Mode.Value == PlayAnimBlock.EAnimationMode.Animation;

        public override void OnExecute()
        {

            _waitCoroutine = _sim.StartCoroutine(Execute_coroutine()); 
            // Without waiting, the output fires in this same call, before any delay elapses or any
            // clip is played.
            if (!WaitForEnd)
            {
                TriggerOutput(0);
            }
        }


        private IEnumerator Execute_coroutine()
        {
            if(Model.Delay.Value > 0)
            {
                yield return new WaitForSeconds(Model.Delay.Value);
            }
            if (Model.Mode.Value == PlayAnimBlock.EAnimationMode.Animation)
                PlayAnimMode();
            else
                PlayPoseMode();
        }




        private void PlayAnimMode()
        {
            foreach (CharacterAnimationInfo charAnim in Model.CharacterAnimations)
            {
                // Entries whose avatar is missing, whose pose check fails or whose clip is null
                // are skipped and do not count toward _animCounter.
                VTSAvatar avatar = this.GetAvatarFromCharID(charAnim.CharacterID.Value);
                if (avatar == null)
                    continue;

                CPose pose = CatalogManager.GetAssetByID<CPose>(charAnim.PoseRef.Value);
                if (!PlayAnimUtils.CheckPoseCompatibility(pose, avatar))
                    continue;

                AnimationClip clip = pose.LoadFromIndex(charAnim.AnimKey.Value);
                if (clip == null)
                    continue;

                _animCounter++;
                avatar.PlayAnimation(clip, OnAnimationEnd, pose.IsSpecific.Value, Model.Loop.Value, Model.LoopDuration.Value);
            }

            // If no clip was started, no end callback will ever arrive, so the output is fired
            // here to keep the graph from stalling.
            if (WaitForEnd && _animCounter == 0)// No anim found
                TriggerOutput();
        }

        private void PlayPoseMode()
        {
            foreach (CharacterSlotLink link in ParentScene.Characters)
            {
                VTSAvatar avatar = this.GetAvatarFromCharID(link.CharacterID.Value);
                if (avatar == null)
                    continue;
                // Every character of the scene is visited; one with no matching entry or no pose
                // reference has its pose cleared with SetPose(null, false).
                CharacterAnimationInfo charAnim = Model.CharacterAnimations.Find(c => c.CharacterID.Value == link.CharacterID.Value);
                if (charAnim == null || charAnim.PoseRef == null)
                {
                    avatar.SetPose(null, false);
                    continue;
                }
                CPose pose = CatalogManager.GetAssetByID<CPose>(charAnim.PoseRef.Value);
                if (PlayAnimUtils.CheckPoseCompatibility(pose, avatar))
                    avatar.SetPose(pose, pose != null);
            }
        }

        private void OnAnimationEnd()
        {
            _animCounter--;
            if (_animCounter == 0 && Model.WaitForEnd.Value)
                TriggerOutput();
        }


        /// <summary>
        /// Fires output 0 only while this block is still the graph's current block, so animation
        /// callbacks that arrive after the graph has moved on are ignored.
        /// </summary>
        private void TriggerOutput()
        {
            if (_sim.GraphManager.Current != this)
                return;
            TriggerOutput(0);
        }

        private VTSAvatar GetAvatarFromCharID(string charID)
        {
            return _sim.GetAvatarByCharacterID(charID, false);
        }

        public override void Exit()
        {
            // Only the waiting case stops the pending coroutine.
            if(_waitCoroutine != null && WaitForEnd)
            {
                _sim.StopCoroutine(_waitCoroutine);
            }
        }
    }

}
