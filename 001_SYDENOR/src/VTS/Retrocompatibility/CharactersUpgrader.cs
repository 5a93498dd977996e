/*
 * Converts a project saved in an older format to per-character data. For each scene, the slot
 * "Avatar" strings become character IDs, and the numeric slot references in say, QA and emotion
 * blocks are rewritten to those IDs. One Character is then created per distinct ID, with an avatar
 * taken from the catalog. Next, every character's per-context language and voice are set from the
 * old "UsedVoices" table and the "VoicesIdConversion" resource, FR-CA sounds are moved into FR,
 * and studio voice files are renamed from their old hash names to the references the voice manager
 * now produces. Upgrade assigns Project and UsedVoices before the private helpers read them, so
 * those helpers only work during an Upgrade call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS.Retrocompatibility
{
	public class CharactersUpgrader
	{
		private const string ALEA_REF_VALUE = "_Random_";
		private const string ALEA_REF_VALUE_MEN = "_Random_Men_";
		private const string ALEA_REF_VALUE_WOMEN = "_Random_Women_";
		/// <summary>
		/// Joins a random prefix to its per-scene counter, so the second men slot in a scene
		/// becomes "_Random_Men_#2".
		/// </summary>
		private const string RANDOM_SEPARATOR = "#";
		
        private Project Project { get; set; }
        private List<Block> Blocks { get; set; }
        private DictionaryData UsedVoices { get; set; }

        public void Upgrade(string directory, Project project, List<Block> blocks)
        {
            Project = project;
            Blocks = blocks;

            // Process avatars
            List<string> claims = new List<string>();

            // Gather all used "Avatar" ids from character slots
            foreach (var scene in project.GetAllScenes())
            {
	            // The counters restart for every scene. The same random ID can therefore come up
	            // in several scenes, and it then maps to a single claim and a single character.
	            Dictionary<string, int> usedRandoms = new Dictionary<string, int>{
		            {ALEA_REF_VALUE, 0},
		            {ALEA_REF_VALUE_MEN, 0},
		            {ALEA_REF_VALUE_WOMEN, 0}
	            };
	            
                List<CharacterSlotLink> charactersList = new List<CharacterSlotLink>(scene.Characters);
                // Sorting by slot number makes the random counters follow slot order, and it makes
                // charactersList[0], used below for mainClaim, the slot with the lowest number.
                charactersList.Sort(delegate (CharacterSlotLink a, CharacterSlotLink b) { return a.Slot.Value.CompareTo(b.Slot.Value); });
                
                foreach (var c in charactersList)
                {
                    // The old "Avatar" value is read through GetAndRemove. A missing or empty
                    // value leaves the slot's CharacterID untouched and adds no claim.
                    StringData avatarString = c.GetAndRemove<StringData>("Avatar");
                    if (avatarString != null && !String.IsNullOrEmpty(avatarString.Value))
                    {
	                    var avatarId = avatarString.Value;

	                    // All three random keys begin with "_Random_", so this test catches each
	                    // of them. For example, the first "_Random_Women_" slot in a scene gets
	                    // the ID "_Random_Women_#1".
	                    if (avatarId.StartsWith(ALEA_REF_VALUE))
	                    {
		                    usedRandoms[avatarId]++;
		                    avatarId = avatarId + RANDOM_SEPARATOR + usedRandoms[avatarId];
	                    }
	                    
	                    c.CharacterID.Value = avatarId;

	                    // AddIfNew keeps claims distinct, so slots in different scenes that share
	                    // an avatar ID share one character.
	                    claims.AddIfNew(avatarId);
                    }
                }

// AvatarID et TargetID des sayBlock

                foreach (var sayBlock in scene.Graph.GetBlocksRecursively<SayBlock>())
                {
	                foreach (var saysBlockReply in sayBlock.Replies)
	                {
		                // When the old index is missing, negative, or matches no slot, "_Player_"
		                // is used, so unassigned speakers and targets fall back to the player.
		                saysBlockReply.SpeakerID.Value = GetCharacterID(saysBlockReply, "AvatarID", charactersList, "_Player_");
		                saysBlockReply.TargetID.Value = GetCharacterID(saysBlockReply, "TargetID", charactersList, "_Player_");
	                }
                }

                // QA replies without a valid slot target the character in the lowest-numbered
                // slot. If the scene has no characters, they get an empty string.
                var mainClaim = (charactersList.Count > 0) ? charactersList[0].CharacterID.Value : string.Empty;
                
                foreach (var qaBlock in scene.Graph.GetBlocksRecursively<QaBlock>())
                {
                    foreach (var cat in qaBlock.ReplyCategories)
                    {
                        foreach (var qaReply in cat.Replies)
                        {
                            // The old "AvatarID" slot of a QA reply fills its TargetID, not a
                            // speaker.
                            qaReply.TargetID.Value = GetCharacterID(qaReply, "AvatarID", charactersList, mainClaim);
                        }
                    }
                }

                foreach (var emotionBlock in scene.Graph.GetBlocksRecursively<EmotionBlock>())
                {
                    var emotions = emotionBlock.Parameters.GetAndRemove<ListData>("Emotions");
                    if (emotions != null)
                    {
	                    for (var n = 0 ; n < emotions.Count ; n ++)
	                    {
		                    // The position n in the old emotion list is treated as the old slot
		                    // index. Positions that match no slot give an empty ID and are
		                    // skipped.
		                    var id = GetCharacterID(n, charactersList, string.Empty);
		                    if (!string.IsNullOrEmpty(id))
		                    {
			                    emotionBlock.Emotions[id] = DataObject.Create<EmotionInfo>(emotions[n].Clone());
		                    }
	                    }
                    }
                }
            }

            // Add all contexts to the player
            foreach (var context in project.Contexts)
            {
                // The player, like every character created below, gets one ContextCharacter per
                // project context. SetLanguageAndVoices then fills these entries.
                project.PlayerCharacter.ContextCharacters.Add(context.ID.Value, DataObject.Create<ContextCharacter>());
            }


            List<CAvatar> availableAvatars = CatalogManager.GetAllAvatars();


            // Create one character for each claim
            foreach (string claimId in claims)
            {
                Character character = DataObject.Create<Character>();

                character.ID.Value = claimId;

                // Match Avatar
                string avatarId = claimId;

                if (claimId.StartsWith(ALEA_REF_VALUE))
                {
                    List<CAvatar> matches = new List<CAvatar>();

                    // Splitting on "#" separates the plain "_Random_" claims, such as
                    // "_Random_#3", from "_Random_Men_#1". Both start with "_Random_", but only
                    // the plain one leaves "_Random_" as its first part, and it may take any
                    // avatar.
                    if (claimId.Split(RANDOM_SEPARATOR.ToCharArray())[0] == ALEA_REF_VALUE)
                    {
                        matches = availableAvatars;
                    }else if (claimId.StartsWith(ALEA_REF_VALUE_MEN))
                    {
                        matches = availableAvatars.FindAll(delegate (CAvatar a) { return (a.Gender == EGender.Man); });
                    }
                    else if (claimId.StartsWith(ALEA_REF_VALUE_WOMEN))
                    {
                        matches = availableAvatars.FindAll(delegate (CAvatar a) { return (a.Gender == EGender.Woman); });
                    }
                    // The first matching catalog avatar is used, not a random one. If nothing
                    // matches, AvatarID keeps the claim string itself.
                    if (matches.Count > 0)
                    {
                        avatarId = matches[0].ID.Value;
                    }
                }

                foreach (var context in project.Contexts)
                {
                    character.ContextCharacters.Add(context.ID.Value, DataObject.Create<ContextCharacter>());
                }

                character.AvatarID.Value = avatarId;

                project.Characters.Add(character);
            }

            // Process voice and language
            // Get existing voice ids

            UsedVoices = project.GetAndRemove<DictionaryData>("UsedVoices");
			// The old "Voices" entry is dropped. UsedVoices, read just above, becomes the only
			// source that GetOldVoiceID uses.
			project.Data.Remove("Voices");

			// Maps old voice IDs to new voice IDs. GetNewVoiceID reads it through TryGetString.
			DictionaryData voiceIdMatch = (DictionaryData) DataFactory.CreateFromJson(Resources.Load<TextAsset>("VoicesIdConversion").text);

            // This must run after the character loop above, since it walks the ContextCharacters
            // added there and reads the UsedVoices set just before.
            SetLanguageAndVoices(project.PlayerCharacter, voiceIdMatch);
            foreach (Character character in project.Characters)
            {
                SetLanguageAndVoices(character, voiceIdMatch);
            }

            // Move all sounds from FR-CA to FR


            string FRCA = Path.Combine(project.RootSoundDirectory, "FR-CA");



            // FR-CA sounds are copied into FR and the FR-CA folder is removed, so later lookups by
            // language root only need the FR folder.
            if (Directory.Exists(FRCA))
            {
                string FR = Path.Combine(project.RootSoundDirectory, "FR");
                Directory.CreateDirectory(FR);

                FileUtils.CopyFiles(FRCA, FR, "*");
                Directory.Delete(FRCA, true);
            }

            // Repair wrong sounds name in the library
            List<TextModelInfo> tms = Project.GetTextsRefs(true).Texts.FindAll(delegate (TextModelInfo t) { return t.Spoken; });


            // Originals are deleted only after every character and context has been processed, so
            // a file still exists if a later iteration looks for it.
            List<string> filesToRemove = new List<string>();


            DictionaryData oldStudioIDs = (DictionaryData) DataFactory.CreateFromJson(Resources.Load<TextAsset>("StudioVoicesIdConversion").text);



            foreach (var character in Project.GetAllCharacters())
            {
	            var characterID = character.ID.Value;
                // The ID is copied to a local before the delegate captures it.
                List<TextModelInfo> txts = tms.FindAll(delegate (TextModelInfo t) { return (t.CharacterID == characterID); });

                if (txts.Count == 0)
                    continue;

                foreach (var c in Project.Contexts)
                {
                    ContextCharacter cC = Project.GetContextCharacter(character, c.ID.Value);


                    string targetDirectory = Path.Combine(project.RootSoundDirectory, cC.Language.Value);
                    Directory.CreateDirectory(targetDirectory);


                    // Only studio voices are renamed. Files for other voices keep their names.
                    if (cC.Voice.Value.Contains("STUDIO_VTS"))
                    {
                        // The character ID is used as the UsedVoices key. For characters created
                        // above, it is the claim, meaning the old avatar string.
                        StringData oldID = GetOldVoiceID(character.ID.Value, c.MainLanguage.Value);

                        if (oldID != null)
                        {
                            StringData oldSID = oldStudioIDs.TryGet<StringData>(oldID.Value);

                            if (oldSID != null)
                            {
                                foreach (TextModelInfo t in txts)
                                {
                                    string speech = t.TextModel.GetSpeech(c.ID.Value);

                                    // The old file name is the hash of
                                    // "oldStudioID##characterID##speech". The new name comes from
                                    // the reference of the current SpokenText.
                                    string k = oldSID.Value + "##" + character.ID.Value + "##" + speech;
                                    k = SpokenText.GetHash(k);


                                    SpokenText spoken = VoiceManager.GetSpokenText(character, c.ID.Value, cC, speech);


                                    string old = Path.Combine(targetDirectory, k);
                                    string n = spoken.Reference;


                                    try
                                    {
                                        foreach (var i in new string[] { ".wav", ".ogg", ".mp3", ".lipsync" })
                                        {
                                            string file = old + i;

                                            if (File.Exists(file))
                                            {
                                                // The returned path is used as the copy destination.
                                                // The original is queued for deletion, not moved, so
                                                // a failed copy keeps the source.
                                                string key = FileUtils.RenameFile(file, n);


                                                File.Copy(file, key);
                                                filesToRemove.Add(file);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // An I/O error skips the remaining extensions for this
                                        // text only. Files already copied for it stay queued for
                                        // deletion.
                                        continue;
                                    }

                                }
                            }
                        }
                    }
                }
            }


            foreach (string p in filesToRemove)
            {
                File.Delete(p);
            }
        }

        private string GetCharacterID(DataObject sourceObject, string oldSlotIdKey, List<CharacterSlotLink> slotLinks, string defaultValue)
        {
            // The old integer key is taken off the source object, whatever the result.
            var oldReplyCharacterId = sourceObject.GetAndRemove<IntData>(oldSlotIdKey);
            if (oldReplyCharacterId == null || oldReplyCharacterId.Value < 0)
            {
                return defaultValue;
            }

            return GetCharacterID(oldReplyCharacterId.Value, slotLinks, defaultValue);
        }

        /// <summary>
        /// Scans in list order and returns the CharacterID of the first slot whose number equals
        /// the index.
        /// </summary>
        private string GetCharacterID(int oldSlotIndex, List<CharacterSlotLink> slotLinks, string defaultValue)
        {
            foreach (var link in slotLinks)
            {
                if (link.Slot.Value == oldSlotIndex)
                {
                    return link.CharacterID.Value;
                }
            }

            return defaultValue;
        }


        /// <summary>
        /// The language is set to the root key of the context's main language. The player's voice
        /// is looked up by its character ID, and other characters by their avatar ID.
        /// </summary>
        private void SetLanguageAndVoices(Character character, DictionaryData voiceIdMatch)
        {
            foreach (var aLink in character.ContextCharacters)
            {
                // Set language
                ContextCharacter contextCharacter = aLink.Value;
                Context ctx = Project.GetContext(aLink.Key);
                contextCharacter.Language.Value = VTSLanguages.GetRootKey(ctx.MainLanguage.Value);

                string newVoiceId;
                if (character.IsPlayer)
                {
                    newVoiceId = GetNewVoiceID(character.ID.Value, ctx.MainLanguage.Value, voiceIdMatch);
                }
                else
                {
                    newVoiceId = GetNewVoiceID(character.AvatarID.Value, ctx.MainLanguage.Value, voiceIdMatch);
                }

                contextCharacter.Voice.Value = newVoiceId;
            }
        }

        /// <summary>
        /// Tries three sources in order. First, the old voice ID converted through voiceIdMatch.
        /// Next, the first non-deprecated, non-expired voice for the avatar's gender and the
        /// language root. Otherwise, an empty string, which is also returned when the catalog has
        /// no avatar for the ID.
        /// </summary>
        private string GetNewVoiceID(string avatarID, string oldLanguageID, DictionaryData voiceIdMatch)
        {
            StringData oldVoiceID = GetOldVoiceID(avatarID, oldLanguageID);


            // The character has an old voice and this voice can be converted to a new ID
            StringData newID;
            if (oldVoiceID != null && voiceIdMatch.TryGetString(oldVoiceID.Value, out newID))
            {
                return newID.Value;
            }

            var avatar = CatalogManager.GetAvatar(avatarID);

            if (avatar == null)
            {
                return string.Empty;
            }


            // Now find a random voice for the character
            List<Voice> voices = VoiceManager.GetVoices(
                VTSLanguages.GetRootKey(oldLanguageID),
                avatar.Gender,
                Voice.EProvider.NULL
                );


			// Remove old voices
			voices.RemoveAll(V => V.IsDeprecated || V.IsExpired);


            if (voices.Count > 0)
                return voices[0].ID;

            return string.Empty;
        }

        /// <summary>
        /// UsedVoices holds a dictionary per ID, keyed by old language ID. This returns null when
        /// there is no table, no entry for the ID, or no voice for the language.
        /// </summary>
        private StringData GetOldVoiceID(string avatarID, string oldLanguageID)
        {
            DictionaryData charVoices;
            if (UsedVoices != null && UsedVoices.TryGetDictionary(avatarID, out charVoices))
            {
                return charVoices.TryGet<StringData>(oldLanguageID);
            }

            return null;
        }

    }



}    
