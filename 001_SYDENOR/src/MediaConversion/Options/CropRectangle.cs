/*
 * Mutable integer rectangle: X and Y give its position, Width and Height its size.
 */
namespace SYDENOR.MediaConversion.Options
{
    public class CropRectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
