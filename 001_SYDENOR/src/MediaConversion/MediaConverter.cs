/*
 * Converts, resizes, crops and thumbnails media files through an ffmpeg executable whose path is
 * stored once. Each operation wraps its paths in MediaFile objects, opens a fresh Engine on the
 * stored path, delegates the work and disposes the engine before returning. Only Convert catches
 * failures, turning any exception into an error result handed to onCompleted; the texture and
 * thumbnail methods let engine exceptions reach the caller. GIF inputs can skip ffmpeg and be
 * copied unchanged. ConvertAsync runs Convert on a background thread.
 */
using System;
using System.IO;
using SYDENOR.MediaConversion.Model;
using SYDENOR.MediaConversion.Options;
using SYDENOR.MediaConversion.Utils;

namespace SYDENOR.MediaConversion
{
    public class MediaConverter
    {
        /// <summary>
        /// Passed to every Engine the operations create; set in the constructor but publicly
        /// writable.
        /// </summary>
        public string _ffmpegPath;

        public MediaConverter(string ffmpegPath)
        {
            _ffmpegPath = ffmpegPath;
        }

        public void Convert(string input, string output, Action<ConvertProgressEventArgs> onProgress = null,
            Action<ConversionCompleteEventArgs> onCompleted = null,
            ProcessManagement.ProcessInfo processInfo = null, bool isWebVideo = false)
        {
            // Supplies ffmpeg's -y flag, which overwrites an existing output file, as the command
            // options.
            Convert(input, output, " -y ", onProgress, onCompleted, processInfo, isWebVideo);
        }

        public void Convert(string input, string output, string commandOptions, Action<ConvertProgressEventArgs> onProgress = null,
            Action<ConversionCompleteEventArgs> onCompleted = null,
            ProcessManagement.ProcessInfo processInfo = null, bool isWebVideo = false)
        {
            // A failed conversion is logged and reported through onCompleted; it never throws to
            // the caller.
            var result = new ConversionCompleteEventArgs(false);

            try
            {
                var inputFFMPEG = new MediaFile(input);
                var outputFFMPEG = new MediaFile(output);
                // A new Engine per call, disposed by the using block even when the conversion
                // throws.
                using (var engine = new Engine(_ffmpegPath))
                {
                    // The engine's return value becomes Interrupted; Error stays false on this
                    // path.
                    result.Interrupted = engine.Convert(inputFFMPEG, outputFFMPEG, commandOptions, isWebVideo, onProgress, processInfo);
                }
            }
            catch (System.Exception ex)
            {
                SYDENOR.Utils.LogError(ex.Message + " on Convert");
                // The replacement result resets Interrupted to false, so an error is never also
                // reported as interrupted.
                result = new ConversionCompleteEventArgs(true);
            }

            // Runs on the calling thread after the engine is disposed; a null callback is skipped.
            onCompleted?.Invoke(result);
        }

        /// <summary>
        /// Returns true for any path ending in .gif, in any case, after trying to copy it unchanged
        /// to outputFile. A failed copy, for example because outputFile already exists, is only
        /// logged, and true is still returned so callers skip ffmpeg.
        /// </summary>
        private bool IsAndResizeGif(string inputFile, string outputFile)
        {
            if (inputFile.ToLower().EndsWith(".gif"))
            {
                try
                {
                    File.Copy(inputFile, outputFile);
                }
                catch (System.Exception ex)
                {
                    SYDENOR.Utils.LogWarning(ex.Message + " on Down Scale Texture (gif, copy)");
                }

                return true;
            }

            return false;
        }

        public void ResizeTexture(string inputFile, string outputFile, int width, int height, bool keepRatio = false, bool ignoreGif = true)
        {
            // With ignoreGif true a GIF is copied instead of resized; with it false the
            // short-circuit skips the GIF check and every file goes through ffmpeg.
            if (!ignoreGif || !IsAndResizeGif(inputFile, outputFile))
            {
                var inputFFMPEG = new MediaFile(inputFile);
                var outputFFMPEG = new MediaFile(outputFile);
                using (var engine = new Engine(_ffmpegPath))
                {
                    engine.ResizeTexture(inputFFMPEG, outputFFMPEG,
                        new ConversionOptions()
                        {
                            CustomWidth = width,
                            CustomHeight = height,
                            KeepRatio = keepRatio
                        }
                    );
                }
            }
        }

        public void DownScaleTexture(string inputFile, string outputFile, int maxWidth, int maxHeight)
        {
            // Unlike ResizeTexture, GIFs are always copied here and never sent to ffmpeg.
            if (!IsAndResizeGif(inputFile, outputFile))
            {

                var inputFFMPEG = new MediaFile(inputFile);
                var outputFFMPEG = new MediaFile(outputFile);
                using (var engine = new Engine(_ffmpegPath))
                {
                    // Differs from ResizeTexture in setting ResizePreventUpScale and
                    // UseTransparency and leaving KeepRatio at its default.
                    engine.ResizeTexture(inputFFMPEG, outputFFMPEG,
                        new ConversionOptions()
                        {
                            CustomWidth = maxWidth,
                            CustomHeight = maxHeight,
                            ResizePreventUpScale = true,
                            UseTransparency = true
                        }
                    );
                }
            }
        }

        public void CreateThumbnail(string inputFile, string outputFile)
        {
            var inputFFMPEG = new MediaFile(inputFile);
            var outputFFMPEG = new MediaFile(outputFile);
            using (var engine = new Engine(_ffmpegPath))
            {
                // Only Seek is set, at one second; exceptions from the engine reach the caller.
                engine.GetThumbnail(inputFFMPEG, outputFFMPEG,
                    new ConversionOptions() { Seek = TimeSpan.FromSeconds(1) }
                );
            }
        }

        // Other converters
        public void ConvertAsync(string inputFile, string outputFile, Action<ConversionCompleteEventArgs> onFinish = null, ProcessManagement.ProcessInfo processInfo = null)
        {
            // Returns at once; onFinish runs on the worker thread once the conversion ends.
            var thread = new System.Threading.Thread(() => Convert(inputFile, outputFile, null, onFinish, processInfo));
            // The lambda passes null as commandOptions, so the " -y " default of the shorter
            // overload is not used and isWebVideo stays false.
            thread.IsBackground = true;
            // As a background thread it does not keep the process alive, so a conversion still
            // running at exit stops without onFinish being called.
            thread.Start();
        }

        public void CropTexture(string inputFile, string outputFile, CropRectangle crop)
        {
            var inputFFMPEG = new MediaFile(inputFile);
            var outputFFMPEG = new MediaFile(outputFile);
            using (var engine = new Engine(_ffmpegPath))
            {
                // No catch here, so an engine failure propagates, unlike in Convert.
                engine.CropTexture(inputFFMPEG, outputFFMPEG, crop);
            }
        }
    }
}
