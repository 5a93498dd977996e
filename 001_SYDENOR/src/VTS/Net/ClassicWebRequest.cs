/*
 * Sends one HTTP request with UnityWebRequest and reports its outcome through the VTSWebRequest
 * hooks. LaunchRequestAction chooses DELETE, POST or GET and picks where the response goes: an
 * in-memory buffer, or a file at _tempTargetPath when _downloadBigData is set. It then starts the
 * request without waiting. While it runs, IsDone and Progress read the request's state. PostRun
 * then stores the text or moves the downloaded file, and turns any error into a code through
 * GetHttpCodeFromMessage. StopAndReleaseMemory aborts the request, disposes it and deletes the
 * temporary file.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

namespace SYDENOR.VTS.Net
{
    public class ClassicWebRequest : VTSWebRequest
    {
        private UnityWebRequest _unityWebRequest;
	    private DownloadHandlerFile _downloadHandlerFile;

	    /// <summary>
	    /// Failing to delete the temporary file is only logged here. The Test variant below skips
	    /// the base call and lets a delete exception propagate.
	    /// </summary>
	    public override void StopAndReleaseMemory()
        {
		    base.StopAndReleaseMemory();
		    if (_unityWebRequest != null)
		    {
			    _unityWebRequest.Abort();
			    // A file download handler is disposed on its own before the request so the file
			    // handle is released.
			    if (_downloadBigData)
				    _unityWebRequest.downloadHandler.Dispose();
			    _unityWebRequest.Dispose();
			    _unityWebRequest = null;
		    }

		    try
		    {
			    FileUtils.DeleteFileIfExists(_tempTargetPath);
		    }
		    catch (Exception e)
		    {
			    Utils.LogError(e.Message);
		    }
	    }

	    public override void StopAndReleaseMemoryTest()
	    {
		    if (_unityWebRequest != null)
		    {
			    _unityWebRequest.Abort();
			    if (_downloadBigData)
				    _unityWebRequest.downloadHandler.Dispose();
			    _unityWebRequest.Dispose();
			    _unityWebRequest = null;
		    }

		    FileUtils.DeleteFileIfExists(_tempTargetPath);
	    }

        #region WWW Related

	    protected override void LaunchRequestAction(string uriparm)
	    {
		    // DELETE is chosen over POST data, and GET is the fallback when there is no body.
		    if (_isDeleteRequest)
            {
				_unityWebRequest = UnityWebRequest.Delete(uriparm);
			} else if (_postDataInfo.HasPostData)
            {
				_unityWebRequest = UnityWebRequest.Post(uriparm, _postDataInfo.GetWWWForm());
            } else
            {
				_unityWebRequest = UnityWebRequest.Get(uriparm);
			}

			if (!ValideCertificate) _unityWebRequest.certificateHandler = new AcceptAllCertificatesSignedWithASpecificKeyPublicKey();

            if (!_downloadBigData)
            {
				_unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
            } else
            {
				// Any leftover file is removed before DownloadHandlerFile writes to it.
				// removeFileOnAbort stops an aborted download from leaving a partial file behind.
				FileUtils.DeleteFileIfExists(_tempTargetPath);
				_downloadHandlerFile = new DownloadHandlerFile(_tempTargetPath);
                _downloadHandlerFile.removeFileOnAbort = true;
				_unityWebRequest.downloadHandler = _downloadHandlerFile;
			}

			foreach (KeyValuePair<string, string> keyValue in _headers)
			{
				_unityWebRequest.SetRequestHeader(keyValue.Key, keyValue.Value);
			}

			if (Verbose)
				Debug.Log("url = " + _unityWebRequest.url);

			// This returns at once; completion is seen only through IsDone.
			_unityWebRequest.SendWebRequest();
	    }

	    protected override void PostRun()
	    {
		    // Result is filled only for in-memory downloads. A file download leaves Result
		    // unchanged, and its file is moved only when there is no error.
		    if (!_downloadBigData)
		    {
			    Result = _unityWebRequest.downloadHandler.text;
			    if (Verbose)
				    Debug.Log("result = " + Result);

			    AddConsoleSubItem("Result", Result);
		    }

            if (!string.IsNullOrEmpty(_unityWebRequest.error))
            {
			    SetError(_unityWebRequest.error);
		    }
            else if (_downloadBigData)
			    MoveFile();

		    base.PostRun();
	    }

	    public override float Progress()
	    {
		    if (_unityWebRequest == null)
			    return 0;
		    return _unityWebRequest.downloadProgress;
        }

	    protected override bool IsDone()
	    {
		    return _unityWebRequest != null && _unityWebRequest.isDone;
	    }

	    /// <summary>
	    /// DNS-failure messages map to TIMEOUT first. Next, a non-success response code takes a
	    /// code parsed from the body, falling back to responseCode. Otherwise the first word of the
	    /// error text is parsed: "404 Not Found" gives 404, and text that isn't a number gives 0.
	    /// </summary>
	    protected override int GetHttpCodeFromMessage(string param = null)
	    {
		    int httpCode = REQUEST_SUCCEED_CODE;
		    if (!string.IsNullOrEmpty(param))
		    {
			    if (param.Equals("Cannot resolve destination host")||param.Contains("Unable to resolve host"))
			    {
				    return TIMEOUT;
			    }
		    }
		    if (_unityWebRequest.responseCode != REQUEST_SUCCEED_CODE)
		    {
			    int res = GetErrorCodeFromResult();
			    if (res != 0) return res;
			    return (int)_unityWebRequest.responseCode;
		    }

		    if (string.IsNullOrEmpty(param))
			    return httpCode;
		    if (_unityWebRequest != null)
			    int.TryParse(_unityWebRequest.error.Split(' ')[0], out httpCode);
		    return httpCode;
	    }

	    private int GetErrorCodeFromResult()
	    {
		    // For file downloads Result is not refreshed, so the existing Result is parsed.
		    if (!_downloadBigData )
			    Result = _unityWebRequest.downloadHandler.text;
		    return GetErrorCodeFromParam(Result);
	    }
	    #endregion
    }
	
	
	/// <summary>
	/// Certificate handler that accepts a server certificate whose chain the system trusts.
	/// </summary>
	class AcceptAllCertificatesSignedWithASpecificKeyPublicKey : CertificateHandler
	{
		/// <summary>
		/// The certificate is accepted only when its chain verifies against the system store. The
		/// using block disposes it after the check.
		/// </summary>
		protected override bool ValidateCertificate(byte[] certificateData)
		{
			using (X509Certificate2 certificate = new X509Certificate2(certificateData))
			{
				return certificate.Verify();
			}
		}
	}    
}
