namespace SYDENOR.MediaConversion.Model
{
    public class MediaFile
    {
        // Constructor

        public MediaFile(string filename)
        {
            this.Filename = filename;
        }

        // Properties

        /// <summary>
        /// filename can be either a absolute system path or a reference to a resource
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Only code in the same assembly can set this, so it stays null until that code assigns
        /// it.
        /// </summary>
        public Metadata Metadata { get; internal set; }
    }
}
