using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SYDENOR.MediaConversion;
using SYDENOR.MediaConversion.Options;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// Makes, with the installed ffmpeg, a 64x32 picture (left half red, right half blue) and a
    /// two-second video with sound, shared by the tests of this class.
    /// </summary>
    public class MediaConversionFiles : IDisposable
    {
        public string Folder { get; }
        public string FfmpegPath { get; }
        public string Picture => Path.Combine(Folder, "picture.png");
        public string Video => Path.Combine(Folder, "video.mp4");

        public MediaConversionFiles()
        {
            // Takes the first PATH folder holding a file named exactly "ffmpeg". When no folder
            // has one, the bare name is left for the process start to resolve.
            FfmpegPath = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .Select(folder => Path.Combine(folder, "ffmpeg"))
                .FirstOrDefault(File.Exists) ?? "ffmpeg";
            // A GUID-named folder keeps runs apart. Dispose deletes it with everything the tests
            // wrote into it.
            Folder = Path.Combine(Path.GetTempPath(), "MediaConversionTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);

            // Two 32x32 colour sources are stacked side by side into a single 64x32 frame. Red
            // covers x 0..31 and blue covers x 32..63, and the crop test depends on that split.
            RunFfmpeg("-f", "lavfi", "-i", "color=red:s=32x32", "-f", "lavfi", "-i", "color=blue:s=32x32",
                "-filter_complex", "[0][1]hstack,format=rgba", "-frames:v", "1", Picture);
            // The video is 64x48 at 10 frames a second, with a sine sound. -shortest ends the file
            // at the shorter stream, so it lasts 2 seconds, which the Convert test asserts as
            // TotalDuration.
            RunFfmpeg("-f", "lavfi", "-i", "testsrc=duration=2:size=64x48:rate=10", "-f", "lavfi", "-i", "sine=duration=2",
                "-pix_fmt", "yuv420p", "-shortest", Video);
        }

        private void RunFfmpeg(params string[] arguments)
        {
            // Standard error is redirected so that ffmpeg's own message becomes the text of a
            // failed assert.
            var startInfo = new ProcessStartInfo(FfmpegPath) { UseShellExecute = false, RedirectStandardError = true };
            // "-loglevel error" limits standard error to real errors. "-y" overwrites existing
            // files without a prompt, which would otherwise wait on input that never comes.
            startInfo.ArgumentList.Add("-loglevel");
            startInfo.ArgumentList.Add("error");
            startInfo.ArgumentList.Add("-y");

            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            using (var process = Process.Start(startInfo))
            {
                // Standard error is read to its end before waiting. Waiting first can hang once
                // ffmpeg fills the pipe and blocks on it.
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    public class MediaConversionTests : IClassFixture<MediaConversionFiles>
    {
        private readonly MediaConversionFiles _files;
        private readonly MediaConverter _converter;

        public MediaConversionTests(MediaConversionFiles files)
        {
            _files = files;
            _converter = new MediaConverter(files.FfmpegPath);
        }

        [Fact]
        public void ResizeTexture_WritesTheAskedSize()
        {
            var output = Output("resized.bmp");

            _converter.ResizeTexture(_files.Picture, output, 20, 10);

            Assert.Equal((20, 10), ReadBitmap(output).Size);
        }

        [Fact]
        public void ResizeTexture_KeepRatio_FitsInsideTheAskedSize()
        {
            var output = Output("ratio.bmp");

            // The 64x32 picture fitted into 40x40 is scaled by 40/64 = 0.625, which gives 40x20.
            _converter.ResizeTexture(_files.Picture, output, 40, 40, keepRatio: true);

            Assert.Equal((40, 20), ReadBitmap(output).Size);
        }

        [Fact]
        public void DownScaleTexture_ShrinksKeepingRatio_NeverEnlarges_AndRewritesInPlace()
        {
            var larger = Output("larger.bmp");
            // 64x32 already fits inside 1280x720, so the picture is left at its own size rather
            // than enlarged.
            _converter.DownScaleTexture(_files.Picture, larger, 1280, 720);
            Assert.Equal((64, 32), ReadBitmap(larger).Size);

            // A screenshot is downscaled into its own file.
            var screenshot = Output("screenshot.png");
            File.Copy(_files.Picture, screenshot);
            // Input and output are the same path. 64x32 fitted into 32x32 is halved to 32x16.
            _converter.DownScaleTexture(screenshot, screenshot, 32, 32);
            var png = File.ReadAllBytes(screenshot);
            Assert.Equal((32, 16), (ReadBigEndian(png, 16), ReadBigEndian(png, 20)));
            // Rewriting in place must leave no temporary file behind.
            Assert.Empty(Directory.GetFiles(_files.Folder, "screenshot.tmp*"));
        }

        [Fact]
        public void CreateThumbnail_WritesAFrameOfTheVideo()
        {
            var output = Output("thumbnail.bmp");

            _converter.CreateThumbnail(_files.Video, output);

            Assert.Equal((64, 48), ReadBitmap(output).Size);
        }

        [Fact]
        public void CropTexture_WritesTheRectangle()
        {
            var output = Output("cropped.bmp");

            // X = 40 falls inside the blue half (32..63), and the rectangle ends at x 50.
            _converter.CropTexture(_files.Picture, output, new CropRectangle { X = 40, Y = 2, Width = 10, Height = 5 });

            var bitmap = ReadBitmap(output);
            Assert.Equal((10, 5), bitmap.Size);
            // The blue half: the colour sources go through YUV, so blue comes back near 255.
            var (red, green, blue) = bitmap.FirstPixel;
            Assert.True(red < 8 && green < 8 && blue > 247, $"{red} {green} {blue}");
        }

        [Fact]
        public void Convert_WritesTheTargetFormatAndReportsTheEnd()
        {
            var output = Output("sound.wav");
            ConversionCompleteEventArgs completed = null;
            ConvertProgressEventArgs lastProgress = null;

            _converter.Convert(_files.Video, output, progress => lastProgress = progress, result => completed = result);

            Assert.False(completed.Error);
            Assert.False(completed.Interrupted);
            // The last progress report must reach 1.0, compared to three decimal places.
            Assert.Equal(1.0, lastProgress.Progress, 3);
            Assert.Equal(TimeSpan.FromSeconds(2), lastProgress.TotalDuration);
            // A WAV file starts with the four ASCII bytes "RIFF".
            Assert.Equal("RIFF", new string(File.ReadAllBytes(output).Take(4).Select(b => (char)b).ToArray()));
        }

        [Fact]
        public void MissingInput_ConvertReportsAnError_TexturesThrow()
        {
            var missing = Path.Combine(_files.Folder, "missing.mp4");
            ConversionCompleteEventArgs completed = null;

            // Only the completion callback is given, so there is no progress handler.
            _converter.Convert(missing, Output("missing.wav"), onCompleted: result => completed = result);

            Assert.True(completed.Error);
            Assert.False(File.Exists(Output("missing.wav")));
            // Texture operations throw on a missing input instead of reporting it through a
            // callback.
            Assert.Throws<FileNotFoundException>(() => _converter.CreateThumbnail(missing, Output("missing.png")));
        }

        private string Output(string name)
        {
            return Path.Combine(_files.Folder, name);
        }

        /// <summary>
        /// PNG keeps its width and height big-endian at bytes 16 and 20.
        /// </summary>
        private static int ReadBigEndian(byte[] bytes, int index)
        {
            // For example, bytes 00 00 00 40 read as 64.
            return bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3];
        }

        /// <summary>
        /// Reads the size and the top-left pixel (red, green, blue) of an uncompressed BMP file.
        /// </summary>
        private static ((int, int) Size, (int, int, int) FirstPixel) ReadBitmap(string file)
        {
            var bytes = File.ReadAllBytes(file);
            // These are BMP header offsets: pixel data offset at 10, width at 18, height at 22,
            // and bits per pixel at 28.
            var dataOffset = BitConverter.ToInt32(bytes, 10);
            var width = BitConverter.ToInt32(bytes, 18);
            var height = BitConverter.ToInt32(bytes, 22);
            var pixelBytes = BitConverter.ToInt16(bytes, 28) / 8;

            // Rows are stored bottom-up, each padded to four bytes.
            var rowSize = (width * pixelBytes + 3) / 4 * 4;
            // In a bottom-up file the top row is the last row stored.
            var first = dataOffset + (Math.Abs(height) - 1) * rowSize;

            // BMP stores each pixel as blue, green, red, so the bytes are read in reverse.
            return ((width, Math.Abs(height)), (bytes[first + 2], bytes[first + 1], bytes[first]));
        }
    }
}
