using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
	public class WebGLCallsWrapper : MonoBehaviour
	{
		private Action _pauseAction;

#if UNITY_WEBGL && !UNITY_EDITOR
		[DllImport("__Internal")]
		private static extern void _StartPlayerCall();

		[DllImport("__Internal")]
		private static extern void _EnableVRModeCall();

		[DllImport("__Internal")]
		private static extern void _DisableVRModeCall();

		[DllImport("__Internal")]
		private static extern void _SetCallbackWindowSizeCall(string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern void _SetCallbackOnCloseWindowCall(string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern bool _IsEdge();

		[DllImport("__Internal")]
		private static extern bool _IsIOS();

		[DllImport("__Internal")]
		private static extern bool _IsAndroid();

		[DllImport("__Internal")]
		private static extern void _ShowVideoPlayButton(string objectname);

		[DllImport("__Internal")]
		private static extern string _GetURLFromPage();

		[DllImport("__Internal")]
		private static extern void _VTSOpenURL(string message, string url, string ok, string cancel);

		[DllImport("__Internal")]
		private static extern string _GetGameDataCall();

		[DllImport("__Internal")]
		private static extern void _CommitScoreCall(string gameData);

		[DllImport("__Internal")]
		private static extern void _SendDataToWebPageCall(string key, string value);

		[DllImport("__Internal")]
		private static extern string _GetDataFromWebPageCall(string key);
#endif

		public static void StartPlayerCall()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_StartPlayerCall();
#endif
		}

		public static void EnableVRModeCall()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_EnableVRModeCall();
#endif
		}

		public static void DisableVRModeCall()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DisableVRModeCall();
#endif
		}

		public static void SetCallbackWindowSizeCall(string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_SetCallbackWindowSizeCall(objectname, callbackname);
#endif
		}

		public static void SetCallbackOnCloseWindowCall(string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_SetCallbackOnCloseWindowCall(objectname, callbackname);
#endif
		}

		public static bool IsEdge()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			return _IsEdge();
#endif
			return false;
		}

		public static bool IsIOS()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			return _IsIOS();
#endif
			return false;
		}

		public static bool IsAndroid()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			return _IsAndroid();
#endif
			return false;
		}

		public static void ShowVideoPlayButton(string objectname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_ShowVideoPlayButton(objectname);
#endif
		}

		public static string GetURLFromPage()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			return _GetURLFromPage();
#else
			return null;
#endif
		}

		public static void VTSOpenURL(string message, string url, string ok, string cancel)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_VTSOpenURL(message, url, ok, cancel);
#endif
		}

		public static string GetGameDataCall()
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			return _GetGameDataCall();
#else
			return null;
#endif
		}

		public static void CommitScoreCall(string gameData)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_CommitScoreCall(gameData);
#endif
		}

		public static void SendDataToWebPageCall(string key, string value)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_SendDataToWebPageCall(key, value);
#endif
		}

		public static string GetDataFromWebPageCall(string key)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			return _GetDataFromWebPageCall(key);
#else
			return string.Empty;
#endif
		}

		#region Deprecated
#if UNITY_WEBGL && !UNITY_EDITOR
		[DllImport("__Internal")]
		private static extern void _DoScormCommitCall(string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern void _DoScormTerminateCall(string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern void _DoScormInitializeCall(string scorm2004, string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern void _DoScormGetValueCall(string identifier, string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern void _DoScormGetStringCall(string identifier, string objectname, string callbackname);

		[DllImport("__Internal")]
		private static extern void _DoScormSetValueCall(string identifier, string value, string objectname, string callbackname);
#endif

		public static void DoScormCommitCall(string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DoScormCommitCall(objectname, callbackname);
#endif
		}

		public static void DoScormTerminateCall(string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DoScormTerminateCall(objectname, callbackname);
#endif
		}

		public static void DoScormInitializeCall(string scorm2004, string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DoScormInitializeCall(scorm2004, objectname, callbackname);
#endif
		}

		public static void DoScormGetValueCall(string identifier, string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DoScormGetValueCall(identifier, objectname, callbackname);
#endif
		}

		public static void DoScormGetStringCall(string identifier, string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DoScormGetStringCall(identifier, objectname, callbackname);
#endif
		}

		public static void DoScormSetValueCall(string identifier, string value, string objectname, string callbackname)
		{
#if UNITY_WEBGL && !UNITY_EDITOR
			_DoScormSetValueCall(identifier, value, objectname, callbackname);
#endif
		}

		public void Pause()
		{
			_pauseAction?.Invoke();
		}

		public Action PauseAction
		{
			set { this._pauseAction = value; }
		} 
		#endregion
	}
}
