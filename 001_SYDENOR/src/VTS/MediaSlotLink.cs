/*
 * A slot link that adds a media reference, an aspect and a background colour. The aspect and the
 * colour are stored as ints and exposed through enum-typed properties.
 */
namespace SYDENOR.VTS
{
    public class MediaSlotLink : ScenerySlotLink
    {
        public StringData Media { get; private set; }
        public IntData AspectData { get; private set; }
        public EAspect Aspect
        {
            get
            {
                // The cast does not check the range, so a stored int outside EAspect comes back as
                // that raw number.
                return (EAspect)AspectData.Value;
            }
            set
            {
                AspectData.Value = (int)value;
            }
        }

        public IntData BackgroundColorData { get; private set; }
        public EBackgroundColor BackgroundColor
        {
            get
            {
                return (EBackgroundColor)BackgroundColorData.Value;
            }
            set
            {
                // Setting the property writes the enum's underlying int straight into the stored
                // data.
                BackgroundColorData.Value = (int)value;
            }
        }

        protected override void Create(bool isNew)
        {
            base.Create(isNew);
            Media = Data.GetOrCreate("m", "Reference", "");
            AspectData = Data.GetOrCreate("a", "AspectIndex", 1);
            BackgroundColorData = Data.GetOrCreate("b", "BackgroundColorIndex", 2);
        }
    }
}
