/*
 * Numbers the steps used to bring older project data up to date, with explicit sequential values
 * from 0 to 22. Since each value is set by hand, inserting a member does not shift existing
 * numbers, and a new step takes the next free number.
 */
namespace SYDENOR.VTS.Retrocompatibility
{
    public enum EUpgradeSteps
    {
        TextModelDictionaries = 0,
        SoundsAndVoices = 1,
        KeysAndAutoscroll = 2,
        Contexts = 3,
        MediaSlotLinkEnumAsInt = 4,
        Characters = 5,
        LocalizedDescription = 6,
        AdaptMP3toIOS = 7,
        NewErgo = 8,
        SlideshowDurationAsFloat = 9,
        MergeDefaultSceneries = 10,
        NewVideoPlayer = 11,
        FlagNames = 12,
        FixDefaultSceneriesUpdate = 13,
        CleanKeysAndGraphes = 14,
        AnimIndexesToKeys = 15,
        DeleteRandomAndContextAvatars = 16,
        ForceVideoSize = 17,
        NewInteractiveZoneCoordsSystem = 18,
        TextPaddingOnInteractiveZones = 19,
        HoverColorExpressionsOnInteractiveZones = 20,
        TMPro = 21,
        FormRadioButtons = 22
    }
}
