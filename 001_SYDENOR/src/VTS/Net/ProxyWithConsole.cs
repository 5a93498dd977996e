/*
 * Runs a web request through an external proxy executable and reads the proxy's standard output
 * back as the response. LaunchRequestAction writes the URL, method, download path and post values
 * to a data file under the persistent data folder, then starts the LaunchTheProcess coroutine.
 * That coroutine configures the process and hands it to a worker thread in ThreadProc, which
 * parses progress and collects output lines until a line starting with "finish" or the end of the
 * stream. The coroutine polls until the process is gone or has exited. _requestIsDone, read by
 * IsDone, is the shared flag that the thread, ForcedExit, SetError and the coroutine all set.
 * PostRun joins the collected lines into Result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Thread = System.Threading.Thread;

namespace SYDENOR.VTS.Net
{
	/// <summary>
	/// Web request with an external process
	/// </summary>
	public class ProxyWithConsole : VTSWebRequest
	{
		/// <summary>
		/// Assigned on the worker thread in ThreadProc and set to null by ForcedExit or
		/// StopAndReleaseMemory, so readers must allow for null.
		/// </summary>
		private Process _process;
		/// <summary>
		/// Non-empty output lines from the proxy, except lines starting with "log : ".
		/// GetHttpCodeFromMessage reads the first entry as the error text.
		/// </summary>
		private List<string> _response;
		private bool _requestIsDone = false;
		/// <summary>
		/// The URL data.
		/// </summary>
		private UrlData _urlData = null;

		/// <summary>
		/// Fraction built from the integer percentages the proxy prints; for example, an output
		/// line "42" gives 0.42.
		/// </summary>
		private float _progress = 0;

        /// <summary>
        /// Folder that receives the request data file; it is also the process's working directory.
        /// </summary>
        private string _dataContainer;

        /// <summary>
        /// Last non-empty error text, taken from SetError or from the first response line, and
        /// parsed by GetHttpCodeFromMessage.
        /// </summary>
        public string _param = string.Empty;

        ProcessStartInfo _processStartInfo;

        /// <summary>
        /// Ends the polling loop in LaunchTheProcess; the thread sets it on a "finish" line, and
        /// the loop sets it itself when the process is null or has exited.
        /// </summary>
        private bool _finish = false;

        /// <summary>
        /// Stops the and release memory.
        /// </summary>
        public override void StopAndReleaseMemory()
        {
	        base.StopAndReleaseMemory();
	        try
	        {
		        // The empty catch absorbs what Kill throws when the process has already exited or
		        // _process is null, so the field is still cleared.
		        _process.Kill();
	        }
	        catch
	        {
		        
	        }
	        _process = null;
        }

        /// <summary>
        /// Deletes the data.
        /// </summary>
        /// <returns>The data.</returns>
        IEnumerator DeleteData()
        {
	        // Waits one second before removing the file at _targetPath; a failed delete is logged,
	        // not rethrown.
	        yield return new WaitForSeconds(1);

	        try
	        {
		        File.Delete(_targetPath);
	        }
	        catch (Exception e)
	        {
		        Utils.Log(e.Message);
	        }
	        
        }

        /// <summary>
        /// Launchs the request action.
        /// </summary>
        /// <param name="uriparm">Uriparm.</param>
        protected override void LaunchRequestAction(string uriparm)
        {
            _requestIsDone = false;
            _response = new List<string>();
            _progress = 0f;
            _dataContainer = Path.Combine(Application.persistentDataPath, "Request");
            // A timestamp to the second plus 8 random characters, so requests launched in the same
            // second still get separate files unless the random parts match.
            String dataName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss--") + StringUtils.RandomString(8) + ".data";
            _urlData = new UrlData(uriparm, true, null);
            if (_isDeleteRequest)
            {
                _urlData._method = "DELETE";
            }
            if (_downloadBigData)
            {
                // For big downloads the proxy receives _targetPath as its download path;
                // LaunchTheProcess removes any file already there before starting it.
                _urlData._downloadPath = _targetPath;
            }
            foreach (RequestParam rparam in _postDataInfo.Data)
            {
                string value = rparam.Value as string;
                if (value != null)
                {
                    // String values are URL-escaped before being written to the data file and ints
                    // are written as they are; other types are skipped, as in
                    // PostDataInfo.GetWWWForm.
                    _urlData.AddPostData(rparam.Name, UnityWebRequest.EscapeURL(value));
                }
                else
                {
                    int pint;
                    object obj = rparam.Value;
                    if (obj is int)
                    {
                        pint = (int)obj;
                        _urlData.AddPostData(rparam.Name, pint);
                    }
                }
            }
            _urlData.SaveData(_dataContainer, dataName);
            // No process is started unless the data file is found on disk after SaveData;
            // otherwise SetError marks the request done.
            if (!File.Exists(Path.Combine(_dataContainer, dataName)))
            {
                SetError(" Couldn't save file : " + Path.Combine(_dataContainer, dataName));
	            return;
            }
            // The argument string starts with a space before the file path; the path is quoted,
            // so a data folder containing spaces stays a single argument.
            string debugstring = " \"";
            debugstring += Path.Combine(_dataContainer, dataName) + "\"";
            VTSEngine.LaunchCoroutine(LaunchTheProcess(debugstring));
        }

        /// <summary>
        /// Launchs the process.
        /// </summary>
        /// <returns>The the process.</returns>
        /// <param name="arguments">Arguments.</param>
        IEnumerator LaunchTheProcess(string arguments)
        {
	        _finish = false;
	        yield return new WaitForSeconds(0.1f);
	        try
	        {
		        // Removes a previous file at _targetPath before the proxy runs; a failed delete is
		        // logged and the request still proceeds.
		        FileUtils.DeleteFileIfExists(_targetPath);
	        }
	        catch (Exception e)
	        {
		        Utils.Log(e.Message);
	        }
	        yield return new WaitForSeconds(0.1f);
	        
	        // Resolves to <dataPath>/Libs/<runtime platform name>/ProxyExe/VTSProxy.exe.
	        String processpath = Path.Combine(Application.dataPath + @"/Libs/", 
		        Utils.GetRuntimePlatformName(Application.platform), @"ProxyExe/VTSProxy.exe");
	        _processStartInfo = new ProcessStartInfo(processpath);
	        _processStartInfo.WorkingDirectory = _dataContainer;
	        _processStartInfo.Arguments = arguments;
	        _processStartInfo.RedirectStandardOutput = true;
	        _processStartInfo.RedirectStandardError = true;
	        _processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
	        _processStartInfo.CreateNoWindow = true;
	        // Redirecting standard output and error requires UseShellExecute to be false; both
	        // streams are decoded as UTF-8.
	        _processStartInfo.UseShellExecute = false;
	        _processStartInfo.StandardOutputEncoding =  new System.Text.UTF8Encoding();
	        _processStartInfo.StandardErrorEncoding =  new System.Text.UTF8Encoding();
	        
	        _response = new List<string>();
	        
	        // Starting and reading the process happen on a separate thread, because ReadLine
	        // blocks until the proxy writes a line.
	        Thread th = new Thread(ThreadProc);
	        th.Start();
	        
	        // The first check comes after 1 s and later ones every 0.2 s. A null _process also
	        // ends the loop, so the thread must have started the process before the first check.
	        float wait = 1;
	        while (!_finish)
	        {
		        yield return new WaitForSeconds(wait);
		        wait = 0.2f;
		        if (_process == null || _process.HasExited)
		        {
			        _finish = true;
		        }
	        }
	        if (_downloadBigData)
	        {
		        // Big downloads get an extra half second before the request is reported done.
		        yield return new WaitForSeconds(0.5f);
	        };
	        
	        _requestIsDone = true;
        }

        /// <summary>
        /// Threads the proc.
        /// </summary>
        public void ThreadProc()
        {
	        _process = Process.Start(_processStartInfo);
	        _process.Exited += new EventHandler(ForcedExit);
	        int index = 0;
	        bool exit = false;
	        try
	        {
		        while (!_process.StandardOutput.EndOfStream && !exit)
		        {
			        string line = (_process.StandardOutput.ReadLine());
			        index++;
			        
			        int result;
			        // Bare integer lines are progress percentages; "finish" is excluded before
			        // parsing.
			        if (line != "finish" && Int32.TryParse(line, out result))
			        {
				        _progress = (float)result / 100;
			        }

			        // A line starting with "finish" stops the reading loop and marks the request
			        // done; the line itself is still added to _response below.
			        if (!String.IsNullOrEmpty(line) && line.StartsWith("finish"))
			        {
				        exit = true;
				        _finish = true;
				        _requestIsDone = true;
			        }
			        
			        // Numeric progress lines pass this filter, so they are also kept in _response
			        // and joined into Result by PostRun.
			        if (!String.IsNullOrEmpty(line) && !line.StartsWith("log : "))
			        {
				        _response.Add(line);
			        }
		        }
	        }
	        catch (Exception e)
	        {
		        Utils.Log(e.Message);
		        // A read failure is logged and marks the request done, so IsDone stops waiting on
		        // it.
		        _requestIsDone = true;
	        }
        }

        /// <summary>
        /// Forceds the exit.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The command line parameter.</param>
        private void ForcedExit(object sender, EventArgs e)
        {

	        // Marks the request done and releases the process; the polling loop then sees a null
	        // _process and finishes.
	        _requestIsDone = true;
	        _process.Dispose();
	        _process = null;
        }

        protected override void PostRun()
        {
	        // str stays null unless some line other than exactly "finish" was collected, so Result
	        // is set only in that case. Lines are joined without separators; for example,
	        // ["{\"a\":", "1}", "finish"] gives "{\"a\":1}".
	        string str = null;
	        foreach (string line in _response)
	        {
		        if (line != "finish")
		        {
			        str += line;
		        }
	        }
	        if (str != null)
	        {
		        Result = str;
		        AddConsoleSubItem("Result", str);
	        }

	        base.PostRun();
        }

        /// <summary>
        /// Progress this instance.
        /// </summary>
        /// <returns>The progress.</returns>
        public override float Progress()
        {
	        return _progress;
        }

        /// <summary>
        /// Determines whether is done.
        /// </summary>
        /// <returns><c>true</c> if is done; otherwise, <c>false</c>.</returns>
        protected override bool IsDone()
        {
	        return _requestIsDone;
        }

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected override void SetError(string param)
        {
	        Utils.LogError("An error ocurred with the proxy enabled.");
	        Utils.LogError("Error" + param);
	        // Marks the request done and keeps a non-empty message in _param before the base class
	        // records the error.
	        _requestIsDone = true;
	        if (!String.IsNullOrEmpty(param))
	        {
		        _param = param;
	        }
	        base.SetError(param);
        }

        /// <summary>
        /// Gets the http code from message.
        /// </summary>
        /// <returns>The http code from message.</returns>
        /// <param name="param">Parameter.</param>
        protected override int GetHttpCodeFromMessage(string param = null)
        {
	        // The first response line replaces param, and a non-empty value is stored in _param. A
	        // non-zero code from GetErrorCodeFromParam is returned first. Otherwise,
	        // host-resolution messages map to TIMEOUT; for example, "Unable to resolve host x"
	        // returns TIMEOUT when the parsed code is 0. Anything else returns the success code.
	        var codevalue = REQUEST_SUCCEED_CODE;
	        if (_response.Count > 0)
	        {
		        param = _response[0];
	        }
	        if (!String.IsNullOrEmpty(param))
	        {
		        _param = param;
	        }
	        int code = GetErrorCodeFromParam(_param);
	        if (code != 0)
	        {
		        return code;
	        };
	        if (!String.IsNullOrEmpty(_param))
	        {
		        if (_param.Equals("Cannot resolve destination host") || _param.Contains("Unable to resolve host"))
		        {
			        return TIMEOUT;
		        }
	        }
	        return codevalue;
        }        
        
    }
}
