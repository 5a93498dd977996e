using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SYDENOR.MediaConversion.Model;
using SYDENOR.MediaConversion.Options;
using SYDENOR.MediaConversion.Utils;
using SYDENOR.ProcessManagement;

namespace SYDENOR.MediaConversion
{
    /// <summary>
    /// Runs the FFmpeg executable once per task and waits for it to end. A failed run throws with
    /// the last lines FFmpeg wrote. Dispose stops a run that is still going.
    /// </summary>
    public class Engine : IDisposable
    {
        private const int KEPT_ERROR_LINES = 10;

        private static readonly Regex _durationRegex = new Regex(@"Duration: (\d+):(\d+):(\d+(?:\.\d+)?)");

        private readonly string _ffmpegPath;
        private Process _process;

        public Engine(string ffmpegPath)
        {
            _ffmpegPath = ffmpegPath;
        }

        /// <summary>
        /// Writes the input scaled to the size the options ask for.
        /// </summary>
        public void ResizeTexture(MediaFile inputFile, MediaFile outputFile, ConversionOptions options)
        {
            var filter = GetScaleFilter(options) + (options.UseTransparency ? ",format=rgba" : ",format=rgb24");
            Run(FFmpegTask.ResizeTexture, inputFile, outputFile, null, $"-y -vf {Quote(filter)}");
        }

        /// <summary>
        /// Writes the frame found at options.Seek as a picture. A video shorter than Seek gives its
        /// first frame instead.
        /// </summary>
        public void GetThumbnail(MediaFile inputFile, MediaFile outputFile, ConversionOptions options)
        {
            var seek = options.Seek ?? TimeSpan.Zero;
            var inputOptions = "-ss " + seek.TotalSeconds.ToString(CultureInfo.InvariantCulture);
            var outputOptions = "-y -frames:v 1 -update 1";

            Run(FFmpegTask.GetThumbnail, inputFile, outputFile, inputOptions, outputOptions);

            if (!File.Exists(outputFile.Filename) && seek > TimeSpan.Zero)
            {
                Run(FFmpegTask.GetThumbnail, inputFile, outputFile, null, outputOptions);
            }
        }

        /// <summary>
        /// Writes the part of the input inside crop.
        /// </summary>
        public void CropTexture(MediaFile inputFile, MediaFile outputFile, CropRectangle crop)
        {
            var filter = "crop={0}:{1}:{2}:{3}".FormatInvariant(crop.Width, crop.Height, crop.X, crop.Y);
            Run(FFmpegTask.CropTexture, inputFile, outputFile, null, $"-y -vf {Quote(filter)}");
        }

        /// <summary>
        /// Converts the input to the format its output file name gives. commandOptions is passed to
        /// FFmpeg as written, before the output file. A web video is written as H.264/AAC MP4 that
        /// can start playing before it is fully downloaded. Returns true when processInfo was
        /// canceled during the run; the partial output is then deleted.
        /// </summary>
        public bool Convert(MediaFile inputFile, MediaFile outputFile, string commandOptions, bool isWebVideo,
            Action<ConvertProgressEventArgs> onProgress = null, ProcessInfo processInfo = null)
        {
            var outputOptions = commandOptions ?? string.Empty;

            if (isWebVideo)
            {
                outputOptions += " -c:v libx264 -pix_fmt yuv420p -c:a aac -movflags +faststart";
            }

            return Run(FFmpegTask.Convert, inputFile, outputFile, null, outputOptions, onProgress, processInfo);
        }

        /// <summary>
        /// An output that is also the input is written to a temporary file beside it first, then
        /// moved over the input.
        /// </summary>
        private bool Run(FFmpegTask task, MediaFile inputFile, MediaFile outputFile, string inputOptions, string outputOptions,
            Action<ConvertProgressEventArgs> onProgress = null, ProcessInfo processInfo = null)
        {
            if (!File.Exists(inputFile.Filename))
            {
                throw new FileNotFoundException($"FFmpeg {task}: input file not found", inputFile.Filename);
            }

            var target = outputFile.Filename;
            var sameFile = string.Equals(Path.GetFullPath(inputFile.Filename), Path.GetFullPath(outputFile.Filename), StringComparison.OrdinalIgnoreCase);

            if (sameFile)
            {
                target = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(target)),
                    Path.GetFileNameWithoutExtension(target) + ".tmp" + Path.GetExtension(target));
            }

            var arguments = $"-hide_banner -nostdin {inputOptions} -i {Quote(inputFile.Filename)} {outputOptions} -progress pipe:1 -nostats {Quote(target)}";
            var errorLines = new Queue<string>();
            var interrupted = false;

            // FFmpeg describes the input, with its duration, before it starts to convert; progress
            // waits for that description so it knows the whole duration.
            var inputDescribed = new ManualResetEventSlim(false);

            var startInfo = new ProcessStartInfo(_ffmpegPath, arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            using (_process = new Process { StartInfo = startInfo })
            {
                _process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null || e.Data.StartsWith("Stream mapping:"))
                    {
                        inputDescribed.Set();
                    }

                    if (e.Data == null)
                    {
                        return;
                    }

                    var match = _durationRegex.Match(e.Data);

                    if (match.Success && inputFile.Metadata == null)
                    {
                        inputFile.Metadata = new Metadata
                        {
                            Duration = new TimeSpan(0, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), 0)
                                       + TimeSpan.FromSeconds(double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture))
                        };
                    }

                    lock (errorLines)
                    {
                        errorLines.Enqueue(e.Data);

                        if (errorLines.Count > KEPT_ERROR_LINES)
                        {
                            errorLines.Dequeue();
                        }
                    }
                };

                _process.Start();
                _process.BeginErrorReadLine();

                // -progress writes blocks of key=value lines, each block ending with a progress= line.
                var values = new Dictionary<string, string>();
                string line;

                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    var separator = line.IndexOf('=');

                    if (separator < 0)
                    {
                        continue;
                    }

                    var key = line.Substring(0, separator).Trim();
                    values[key] = line.Substring(separator + 1).Trim();

                    if (key != "progress")
                    {
                        continue;
                    }

                    inputDescribed.Wait(TimeSpan.FromSeconds(5));
                    var progress = GetProgress(values, inputFile.Metadata);
                    onProgress?.Invoke(progress);
                    processInfo?.SetProgress((float)Math.Min(1.0, progress.Progress));

                    if (processInfo != null && processInfo.Canceled && !_process.HasExited)
                    {
                        interrupted = true;
                        _process.Kill();
                        break;
                    }
                }

                _process.WaitForExit();

                var exitCode = _process.ExitCode;
                _process = null;

                if (interrupted || exitCode != 0)
                {
                    FileUtils.DeleteFileIfExists(target);
                }

                if (!interrupted && exitCode != 0)
                {
                    string errorText;

                    lock (errorLines)
                    {
                        errorText = string.Join(Environment.NewLine, errorLines);
                    }

                    throw new Exception($"FFmpeg {task} failed with exit code {exitCode}: {errorText}");
                }
            }

            if (sameFile && !interrupted && File.Exists(target))
            {
                File.Move(target, outputFile.Filename, true);
            }

            return interrupted;
        }

        /// <summary>
        /// Without KeepRatio or ResizePreventUpScale the picture takes exactly the asked size.
        /// ResizePreventUpScale makes the asked size a maximum: a larger picture is scaled down to
        /// fit inside it with its proportions kept, a smaller one keeps its size.
        /// </summary>
        private static string GetScaleFilter(ConversionOptions options)
        {
            var width = options.CustomWidth.HasValue ? options.CustomWidth.Value.ToString(CultureInfo.InvariantCulture) : "iw";
            var height = options.CustomHeight.HasValue ? options.CustomHeight.Value.ToString(CultureInfo.InvariantCulture) : "ih";

            if (options.ResizePreventUpScale)
            {
                width = $"min(iw,{width})";
                height = $"min(ih,{height})";
            }

            var filter = $"scale=w='{width}':h='{height}'";

            if (options.KeepRatio || options.ResizePreventUpScale)
            {
                filter += ":force_original_aspect_ratio=decrease";
            }

            return filter;
        }

        private static ConvertProgressEventArgs GetProgress(Dictionary<string, string> values, Metadata metadata)
        {
            var processed = TimeSpan.Zero;

            if (values.TryGetValue("out_time_us", out var time) && long.TryParse(time, out var microseconds) && microseconds > 0)
            {
                processed = TimeSpan.FromTicks(microseconds * 10);
            }

            long.TryParse(values.GetValueOrDefault("frame"), out var frame);
            double.TryParse(values.GetValueOrDefault("fps"), NumberStyles.Float, CultureInfo.InvariantCulture, out var fps);
            long.TryParse(values.GetValueOrDefault("total_size"), out var size);

            double? bitrate = null;
            var bitrateText = values.GetValueOrDefault("bitrate")?.Replace("kbits/s", "");

            if (double.TryParse(bitrateText, NumberStyles.Float, CultureInfo.InvariantCulture, out var kbits))
            {
                bitrate = kbits;
            }

            // A finished run reports the whole duration, even when the last timestamp falls short of it.
            var total = metadata?.Duration ?? TimeSpan.Zero;

            if (values.GetValueOrDefault("progress") == "end")
            {
                processed = total;
            }

            return new ConvertProgressEventArgs(processed, total, frame, fps, (int)(size / 1024), bitrate);
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        public void Dispose()
        {
            try
            {
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // The process ended between the check and the kill.
            }

            _process = null;
        }
    }
}
