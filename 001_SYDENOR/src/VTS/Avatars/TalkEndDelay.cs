namespace SYDENOR.VTS.Avatars
{
    /// <summary>
    /// When sound and always messages are finished playing & text was clicked, set passed to true
    /// Used to wait some seconds before enabling click to advance after talking or to know if we should move to next data (regardless of text having been skipped)
    /// </summary>
    public class TalkEndDelay
    {
        /// <summary>
        /// Extra seconds after the line so the player can read its end.
        /// </summary>
        public float duration; //add some time at the end of the dialog to let player read this last bit
        public bool passed;
    }
}
