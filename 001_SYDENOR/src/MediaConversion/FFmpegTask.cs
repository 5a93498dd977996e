/*
 * Internal list of media task kinds, starting with Convert at zero.
 */
namespace SYDENOR.MediaConversion
{
	internal enum FFmpegTask { Convert, GetMetaData, GetThumbnail, ResizeTexture, CropTexture }
}
