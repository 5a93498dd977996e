/*
 * Stored settings for one click zone: position and size as fractions of the target area, a
 * rotation, a time window and a group ID.
 */
namespace SYDENOR.VTS.Graphs
{
    public class VideoClickZone : DataObject
    {
        public FloatData XPos;
        public FloatData YPos;
        public FloatData Width;
        public FloatData Height;
        public FloatData Rotation;
        public FloatData TimeMin;
        public FloatData TimeMax;

        public IntData GroupId;

        protected override void Create(bool isNew)
        {
            // The defaults centre a 0.2×0.2 zone at 0.5, 0.5. TimeMin and TimeMax at 0 leave the
            // window open on both sides, and GroupId starts at -1.
            base.Create(isNew);
            XPos = Data.GetOrCreate("X", 0.5f);
            YPos = Data.GetOrCreate("Y", 0.5f);
            Width = Data.GetOrCreate("W", 0.2f);
            Height = Data.GetOrCreate("H", 0.2f);
            Rotation = Data.GetOrCreate("Rotation", 0f);
            TimeMin = Data.GetOrCreate("TimeMin", 0f);
            TimeMax = Data.GetOrCreate("TimeMax", 0f);
            GroupId = Data.GetOrCreate("GroupId", -1);
        }
    }
}
