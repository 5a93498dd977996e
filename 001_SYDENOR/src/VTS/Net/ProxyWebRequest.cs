/*
 * Sends an HTTP request through a configurable proxy with HttpWebRequest, using begin/end
 * callbacks. LaunchRequestAction configures the request, starts writing any POST body through
 * AsyncWriteWebRequest, and then starts getting the response through AsyncReadWebRequest. That
 * callback allocates the full buffer and begins a ReadCallBack chain. Each pass of the chain
 * decodes one chunk into text and copies its bytes, then starts the next read. _requestIsDone is
 * set either at end of stream or by SetError, and IsDone reports it. PostRun copies the decoded
 * text into Result, and _param carries the last error message into GetHttpCodeFromMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

namespace SYDENOR.VTS.Net
{
    public class ProxyWebRequest : VTSWebRequest
    {
        /// <summary>
        /// Size of bufferRead and the most bytes each BeginRead asks for.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

		private HttpWebRequest _request;
        private RequestState _requestState;
		private bool _requestIsDone;
		private HttpWebResponse _response;
        
        /// <summary>
        /// Only clears the stored error message; the request is not aborted.
        /// </summary>
        public override void StopAndReleaseMemoryTest()
		{
			_param = null;
		}
		
      	public override void StopAndReleaseMemory()
      	{
	        base.StopAndReleaseMemory();
	        // Aborts the in-flight request and drops both buffers and the state so they can be
	        // collected.
	        if (_request != null)
	        {
		        // Cancel active request
		        _request.Abort();
		        _request = null;
		        _requestState.bufferFull = null;
		        _requestState.bufferRead = null;
		        _requestState = null;
	        }
        }

      	/// <summary>
      	/// AsyncState holds the POST bytes passed to BeginGetRequestStream. Closing the stream
      	/// completes the body.
      	/// </summary>
      	private void AsyncWriteWebRequest(IAsyncResult result)
      	{
	        try
	        {
		        byte[] data = (byte[])result.AsyncState;
                
		        Stream dataStream = _request.EndGetRequestStream(result);
		        dataStream.Write(data, 0, data.Length);
		        dataStream.Close();
	        }
	        catch (WebException e)
	        {
		        SetError(e.Message);
	        }
        }
		
		/// <summary>
		/// The full buffer is sized to ContentLength when that is known, otherwise to
		/// _coefPreAllocatedBufferData MiB (a coefficient of 0.5 gives 524288 bytes). On failure, a
		/// response body is preferred over the exception message whenever its ContentLength is
		/// non-zero, which includes -1 for an unknown length.
		/// </summary>
		private void AsyncReadWebRequest(IAsyncResult result)
		{
			try
			{
				RequestState state = (RequestState)result.AsyncState;
				HttpWebRequest request = state.request;
				
				state.response = (HttpWebResponse)request.EndGetResponse(result);
				Stream responseStream = state.response.GetResponseStream();
				
				state.streamResponse = responseStream;
			
				// for big downloads
				if (state.response.ContentLength > 0)
				{
					state.bufferFull = new byte[state.response.ContentLength];
				}
				else
				{
					state.bufferFull = new byte[(int) (_coefPreAllocatedBufferData * 1024f * 1024f)];
				}

				// Start reading the bytes form response
				responseStream.BeginRead(state.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), state);
			}
			catch (WebException e)
			{
				Console.WriteLine(e.Status);

				if (e.Response != null && e.Response.ContentLength != 0)
				{
					using (Stream stream = e.Response.GetResponseStream())
					{
						using (var errorstream = new StreamReader(stream))
						{
							string exceptionContent = errorstream.ReadToEnd();
							UnityEngine.Debug.Log(exceptionContent);
							SetError(exceptionContent);
						}
					}
				}
				else
				{
					SetError(e.Message);
				}
			}
		}

		// HTTP request callback method
		private void ReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				RequestState reqState = (RequestState)asyncResult.AsyncState;
				Stream responseStream = reqState.streamResponse;
				int read = responseStream.EndRead(asyncResult);

				// A read of zero bytes ends the chain. The stateful UTF-8 decoder keeps a
				// multibyte character that is split across two chunks intact. Take a 2000-byte
				// buffer where a second 1024-byte read brings the total to 2048: the buffer grows
				// to 2048 bytes plus the coefficient in MiB, the old bytes 0–1023 are copied
				// across, and the new chunk lands at offset 1024.
				if (read > 0)
				{
					reqState.totalByteRead += read;
					char[] chars = new char[reqState.decoder.GetCharCount(reqState.bufferRead, 0, read)];
					reqState.decoder.GetChars(reqState.bufferRead, 0, read, chars, 0);
					reqState.requestData.Append(chars);
					
					if (reqState.bufferFull.Length < reqState.totalByteRead)
					{
						byte[] pcTemp = new byte[reqState.totalByteRead + (int) (_coefPreAllocatedBufferData * 1024f * 1024f)];
						Buffer.BlockCopy(reqState.bufferFull, 0, pcTemp, 0, reqState.totalByteRead - read);
						Buffer.BlockCopy(reqState.bufferRead, 0, pcTemp, reqState.totalByteRead - read, read);
						reqState.bufferFull = pcTemp;
					} else
						Buffer.BlockCopy(reqState.bufferRead, 0, reqState.bufferFull, reqState.totalByteRead - read, read);
					
					responseStream.BeginRead(reqState.bufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), reqState);
				}
				else
				{
					// Success is signalled only here; errors signal completion through SetError.
					_requestIsDone = true;
					responseStream.Close();
				}

			}
			catch (WebException e)
			{
				Console.WriteLine(e.Status);
				if (e.Response != null && e.Response.ContentLength != 0)
				{
					using (Stream stream = e.Response.GetResponseStream())
					{
						using (var errorstream = new StreamReader(stream))
						{
							string exceptionContent = errorstream.ReadToEnd();
							UnityEngine.Debug.Log(exceptionContent);
							SetError(exceptionContent);
						}
					}
				}
				else
				{
					SetError(e.Message);
				}
			}
		}

		/// <summary>
		/// With neither DELETE nor POST data, Method stays at its default of GET. The timeout is
		/// converted to milliseconds.
		/// </summary>
		protected override void LaunchRequestAction(string uriparm)
		{
			_request = (HttpWebRequest) WebRequest.Create(uriparm);

			if (!ValideCertificate)
			{
				// The certificate is accepted only when there are no SSL policy errors at all.
				_request.ServerCertificateValidationCallback = delegate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
				{
					return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
				};
			}
			
			_request.Proxy = Proxy;
			_request.Timeout = (int)(TimeoutInSeconds * 1000);
			
			AddHeaderForProxy(_request);
			
			if (_isDeleteRequest)
			{
				_request.Method = "DELETE";
			}
			else if (_postDataInfo.HasPostData)
			{
				_request.Method = "POST";

				// Add Post Data as binary data in request stream
				byte[] dataArray = _postDataInfo.GetBytes();
				
				_request.ContentLength = dataArray.Length;

				_request.BeginGetRequestStream(new AsyncCallback(AsyncWriteWebRequest), dataArray);
			}

			// Every launch gets a new state, and the done flag is reset before the response is
			// requested.
			_requestState = new RequestState { request = _request };
	        
			_response = null;
			_requestIsDone = false;
			
			_request.BeginGetResponse(new AsyncCallback(AsyncReadWebRequest), _requestState);
		}

		/// <summary>
		/// Only Content-Type, Accept and Authorization are copied onto the request; any other key
		/// in _headers is ignored.
		/// </summary>
		private void AddHeaderForProxy(HttpWebRequest request)
		{
			foreach (KeyValuePair<string, string> keyValue in _headers)
			{
				switch (keyValue.Key)
				{
					case "Content-Type":
						request.ContentType = keyValue.Value;
						break;
					case "Accept":
						request.Accept = keyValue.Value;
						break;
					case "Authorization":
						request.PreAuthenticate = true;
						request.Headers.Add(keyValue.Key, keyValue.Value);
						break;
				}
			}
		}

  		protected override void PostRun()
		{
			// Result is set only when a response arrived; after a failure it keeps its previous
			// value.
			_response = _requestState.response;
			if (_response != null)
			{
				Result = _requestState.requestData.ToString();
				AddConsoleSubItem("Result", _requestState.requestData.ToString());
			}
            base.PostRun();
        }

        public override float Progress()
        {
	        // For example, 512 bytes read of a 2048-byte ContentLength gives 0.25. An unknown or
	        // zero length reports 0.
	        if ( _requestState != null && _requestState.response != null && _requestState.response.ContentLength > 0)
            {
				// Progress = Total_Byte_Read / Total_File_Size
				return _requestState.totalByteRead / (float)_requestState.response.ContentLength;
            }

            return 0;
        }

        protected override bool IsDone()
        {
	        return _requestIsDone;
        }

        /// <summary>
        /// Marks the request done so waiting on IsDone ends. A non-empty message is kept in _param
        /// for GetHttpCodeFromMessage.
        /// </summary>
        protected override void SetError(string param)
        {
	        Utils.LogError("An error ocurred with the proxy enabled.");
	        _requestIsDone = true;
	        if (!string.IsNullOrEmpty(param))
	        {
		        _param = param;
	        }

	        base.SetError(param);
        }

        /// <summary>
        /// A code parsed from the message body comes first, then DNS failures map to TIMEOUT, then
        /// the number inside the first parentheses is used. "The remote server returned an error:
        /// (404) Not Found." splits to "404" and returns 404. A message without '(' is parsed whole
        /// and usually gives 0.
        /// </summary>
        protected override int GetHttpCodeFromMessage(string param = null)
        {
	        int httpCode = REQUEST_SUCCEED_CODE;
	        
	        if (!string.IsNullOrEmpty(param))
	        {
		        _param = param;
	        }

	        int res = GetErrorCodeFromResult(_param);
	        if (res != 0) return res;

             if (!string.IsNullOrEmpty(_param))
             {
	             if (_param.Equals("Cannot resolve destination host")||_param.Contains("Unable to resolve host"))
	             {
		             return TIMEOUT;
	             }
             }

             if (string.IsNullOrEmpty(_param))
             	return httpCode;
             string[] split = _param.Split('(');
            
             if (split.Length > 1)
             {
	             split = split[1].Split(')');
             }
            
             int.TryParse(split[0], out httpCode);
             return httpCode; 
        }

        private int GetErrorCodeFromResult(string param = null)
        {
	        return GetErrorCodeFromParam(param);
        }

        /// <summary>
        /// Per-request data handed from callback to callback through AsyncState.
        /// </summary>
        private class RequestState
        {
            public StringBuilder requestData;
            public byte[] bufferRead;
            public byte[] bufferFull;
            public HttpWebRequest request;
            public HttpWebResponse response;
            public Stream streamResponse;
            public int totalByteRead;
            public Decoder decoder = Encoding.UTF8.GetDecoder();

            public RequestState()
            {
                bufferRead = new byte[BUFFER_SIZE];
                bufferFull = new byte[0];
                requestData = new StringBuilder(string.Empty);
                request = null;
                streamResponse = null;
            }
        }

        /// <summary>
        /// The last non-empty error message, shared by SetError and GetHttpCodeFromMessage.
        /// </summary>
        public string _param = string.Empty;
    }
}
