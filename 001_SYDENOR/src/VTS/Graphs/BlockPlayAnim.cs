using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// One character's entry in an animation block: who plays, which pose, and which animation key.
    /// </summary>
    public class CharacterAnimationInfo : DataObject
    {
        public StringData CharacterID { get; private set; }
        public StringData PoseRef { get; private set; }
        public StringData AnimKey { get; private set; }

        protected override void Create(bool isNew)
        {
            CharacterID = Data.GetOrCreate("c", "");
            PoseRef = Data.GetOrCreate("p", "");

            // Convert int to string
            string animKeyDefaultValue;
            IntData oldAnimIndex;
            if (Data.TryGetInt("i", out oldAnimIndex))
                animKeyDefaultValue = oldAnimIndex.Value.ToString();
            else
                animKeyDefaultValue = "";

            // Assign animKey to keep compatibility with Vts Player 1.0
            AnimKey = Data.GetOrCreateWithInitValue("i", "", animKeyDefaultValue);
        }
    }

    /// <summary>
    /// Define a data model for a character animation block
    /// </summary>
    public class PlayAnimBlock : TransitionBlock, ICharacterBlock, IPoseBlock
    {
        public enum EAnimationMode
        {
            Animation,
            Pose,
        }

        /// <summary>
        /// Animation mode
        /// </summary>
        public IntEnumData<EAnimationMode> Mode { get; private set; }

        /// <summary>
        /// Delay in secondes before starting playing animations
        /// </summary>
        public FloatData Delay { get; private set; }

        /// <summary>
        /// Specifies block must wait the end of all animations before ending
        /// </summary>
        public BoolData WaitForEnd { get; private set; }

        /// <summary>
        /// Specifies animations must be played in loop
        /// </summary>
        public BoolData Loop { get; private set; }

        /// <summary>
        /// Duration of animation loop in seconds
        /// </summary>
        public FloatData LoopDuration { get; private set; }

        /// <summary>
        /// Character animation information list
        /// </summary>
        public ObservableList<CharacterAnimationInfo> CharacterAnimations { get; private set; }

        public PlayAnimBlock() : base("PlayAnim")
        {
            CharacterAnimations = new ObservableList<CharacterAnimationInfo>();
        }

        protected override void Init(DictionaryData parameters)
        {
            // The default mode comes from _defaultConfig cast through int, so its numeric value
            // must line up with EAnimationMode.
            Mode = parameters.GetOrCreateIntEnumWithInitValue("t", EAnimationMode.Animation, (EAnimationMode)(int)_defaultConfig);
            Delay = parameters.GetOrCreate("d", 0f);
            WaitForEnd = parameters.GetOrCreate("w", false);
            Loop = parameters.GetOrCreate("l", false);
            LoopDuration = parameters.GetOrCreate("ld", 0f);

            BindUtils.Bind<CharacterAnimationInfo>(parameters.GetOrCreateList("a"), CharacterAnimations);
        }

        /// <summary>
        /// Animation mode keeps the plain key; any other mode appends the stored source value, for
        /// example "Block_PlayAnim_" followed by it.
        /// </summary>
        public string GetTitleKey()
        {
            string titleKey = "Block_PlayAnim";
            if (Mode.Value != EAnimationMode.Animation)
            {
                titleKey += "_" + Mode.SourceValue.Value;
            }

            return titleKey;
        }

        // ICharacterBlock implementation
        public void GetCharactersID(List<StringData> ids)
        {
            foreach (CharacterAnimationInfo ch in CharacterAnimations)
            {
                ids.Add(ch.CharacterID);
            }
        }

        // IPoseBlock implementation
        public IEnumerable<string> GetPosesId()
        {
            foreach (CharacterAnimationInfo ch in CharacterAnimations)
            {
                // Entries with no pose set are skipped, so the sequence can be shorter than
                // CharacterAnimations.
                if (!string.IsNullOrEmpty(ch.PoseRef.Value))
                    yield return ch.PoseRef.Value;
            }
        }
    }

    /// <summary>
    /// Define a data model for a character animation block
    /// </summary>
    public class PlayAnimBlockInfo : BlockInfoContainer<PlayAnimBlock, VTS.PL.SP.GraphPlayer.PlayerPlayAnimBlock>
    {
    }
}
