/*
 * Writes a JPEG of the screen to Documents/VTS/Screenshots as a coroutine, optionally downscales
 * it, then opens its folder.
 */
using System;
using System.Collections;
using System.IO;
using SYDENOR.MediaConversion;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Profiling;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS
{
	public static class ScreenshotManager
	{
		static bool _needWarmup = true;

		public static Coroutine TakeScreenshot(bool fullResolution)
		{
			return VTSEngine.LaunchCoroutine(TakeScreenshotCoroutine(fullResolution));
		}

		static IEnumerator TakeScreenshotCoroutine(bool fullResolution)
		{
			string screenshotName = "VTS_" + Utils.DateNowForFile;
			string destFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VTS", "Screenshots", screenshotName + ".jpg");

			Directory.CreateDirectory(Path.GetDirectoryName(destFile));

			// Creates the destination file empty before any capture.
			File.Create(destFile).Close();

			// The first capture taken while no scenario is paused is a throwaway: it is written
			// under a "_warmup" name, deleted after 0.3 s, and the flag is cleared for the rest of
			// the run.
			if (_needWarmup)
			{
				if(!ScenarioMain.Exists || !ScenarioMain.Instance.Paused)
				{
					_needWarmup = false;
					string warmupScreenshotFile = FileUtils.RenameFile(destFile, screenshotName + "_warmup");
					ScreenCapture.CaptureScreenshot(warmupScreenshotFile);
					yield return new WaitForSeconds(0.3f);
					FileUtils.DeleteFileIfExists(warmupScreenshotFile);
				}
			}

			ScreenCapture.CaptureScreenshot(destFile);
			// ScreenCapture writes at the end of the frame, so the coroutine waits one frame
			// before continuing.
			yield return null;

			if(!fullResolution)
			{
				yield return new WaitForSeconds(0.5f);
				MediaConverter converter = new MediaConverter(VTSPaths.FfmpegPath);
				// Downscales in place to 1280×720 using ffmpeg, half a second after the capture.
				converter.DownScaleTexture(destFile, destFile, 1280, 720);
			}

			Utils.Log("Screenshot : " + destFile);
			FileUtils.OpenFolderAndSelectFile(destFile);
		}
	}
}
