/*
 * Keeps proxy settings as stored observable fields and keeps the shared VTSWebRequest.Proxy in
 * step with them. Create binds every field, applies the current mode once, then subscribes so a
 * change of mode, address, port, login or password applies the proxy again. In Pac mode,
 * LoadProxyPACValue downloads the PAC file and ParsePacFile writes the declared host and port into
 * the engine's ProxyInfo. A download error or an unusable file sets the mode to 0 and clears the
 * proxy.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using SYDENOR.VTS.Net;
using UnityEngine;

namespace SYDENOR.VTS
{
	public class ProxyInfo : FileDataObject
	{
		public IntData ProxyMode { get; set; }
		public StringData UriProxy { get; set; }
		public IntData PortProxy { get; set; }
		public StringData LoginProxy { get; set; }
		public StringData PwdProxy { get; set; }
		public IntData IdentificationMode { get; set; }

		public StringData LoginLabel { get; set; }
		public StringData PasswordLabel { get; set; }
		public BoolData ForceCredentialsAtStart { get; set; }
		public BoolData ForceOnlyIfUnknown { get; set; }

		public StringData PacUri { get; set; }
		public StringData PacVariable { get; set; }

		/// <summary>
		/// User settings are written crypted; a file that is not editable is never written back.
		/// Without loadInfo the labels and the credential prompt are not taken from the file, so
		/// only a workspace file can force them.
		/// </summary>
		public void Init(string path, bool isUserSettings, bool isEditable, bool loadInfo)
		{
			Init(path, crypted: isUserSettings, autosave: isEditable, readOnly: !isEditable);
			if (!loadInfo)
			{
				LoginLabel.Value = string.Empty;
				PasswordLabel.Value = string.Empty;
				ForceCredentialsAtStart.Value = false;
				ForceOnlyIfUnknown.Value = false;
			}
		}

		protected override void Create(bool isNew)
		{
			EProxyMode mode = EProxyMode.None;
			ProxyMode = Data.GetOrCreate("ProxyMode", (int)mode);
			UriProxy = Data.GetOrCreate("UriProxy", string.Empty);
			LoginProxy = Data.GetOrCreate("LoginProxy", string.Empty);
			PwdProxy = Data.GetOrCreate("PwdProxy", string.Empty);
			PortProxy = Data.GetOrCreate("PortProxy", 0);
			IdentificationMode = Data.GetOrCreate("IdentificationMode", 0);

			LoginLabel = Data.GetOrCreate("LoginLabel", string.Empty);
			// The stored key is "PwdLabel", not the property name, so files saved earlier depend
			// on this exact string.
			PasswordLabel = Data.GetOrCreate("PwdLabel", string.Empty);
			ForceCredentialsAtStart = Data.GetOrCreate("ForceCredentialsAtStart", false);
			ForceOnlyIfUnknown = Data.GetOrCreate("ForceOnlyIfUnknown", false);

			PacUri = Data.GetOrCreate("PacUri", string.Empty);
			PacVariable = Data.GetOrCreate("PacVariable", string.Empty);

			// Runs before the handlers are attached, so values loaded from the file take effect
			// even though no change event fires for them.
			SetProxy((EProxyMode)ProxyMode.Value);
			// Identification mode, labels and PAC fields are not watched; editing them does not
			// apply the proxy again.
			ProxyMode.OnValueChanged += ProxyMode_OnValueChanged;
			UriProxy.OnValueChanged += ProxyData_OnValueChanged;
			LoginProxy.OnValueChanged += ProxyData_OnValueChanged;
			PwdProxy.OnValueChanged += ProxyData_OnValueChanged;
			PortProxy.OnValueChanged += ProxyData_OnValueChanged;
		}

		private void ProxyData_OnValueChanged(IObservableValue<int> sender, int oldValue, int newValue)
		{
			SetProxy((EProxyMode)ProxyMode.Value);
		}

		private void ProxyData_OnValueChanged(IObservableValue<string> sender, string oldValue, string newValue)
		{
			SetProxy((EProxyMode)ProxyMode.Value);
		}

		private void SetProxy(EProxyMode choice)
		{
			// Custom mode with an empty address falls through to the final branch and sets the
			// proxy to null.
			if (choice == EProxyMode.Custom && !string.IsNullOrEmpty(UriProxy.Value))
			{
				try
				{
					// If the host is invalid the constructor throws before the assignment, so the
					// previous proxy stays in place and the error is only logged.
					VTSWebRequest.Proxy = new WebProxy(UriProxy.Value, PortProxy.Value);
					// Credentials are added only with a login; an empty password is still sent.
					if (!String.IsNullOrEmpty(LoginProxy.Value))
						VTSWebRequest.Proxy.Credentials = new NetworkCredential(LoginProxy.Value, PwdProxy.Value);
				}
				catch (Exception e)
				{
					Utils.LogError(e.Message);
					Utils.LogError(e.StackTrace);
				}
			}
			else if (choice == EProxyMode.Pac && NeedToLoadProxyData())
			{
				// Until ParsePacFile has filled address and port, nothing is assigned and the
				// previous proxy stays. Pac mode without a PAC URI or variable takes the final
				// branch and clears the proxy instead.
				if (!string.IsNullOrEmpty(UriProxy.Value) && PortProxy.Value != 0)
					VTSWebRequest.Proxy = new WebProxy(UriProxy.Value, PortProxy.Value);
			}
			else if (choice == EProxyMode.Default)
			{
				// Falls back to no proxy if the system proxy is not a WebProxy.
				VTSWebRequest.Proxy = WebRequest.GetSystemWebProxy() as WebProxy;
			}
			else
			{
				VTSWebRequest.Proxy = null;
			}
		}

		void ProxyMode_OnValueChanged(IObservableValue<int> sender, int oldValue, int newValue)
		{
			EProxyMode choice = (EProxyMode)newValue;

			SetProxy(choice);
		}

		public bool NeedToLoadProxyData()
		{
			return ProxyMode.Value == (int)EProxyMode.Pac
				&& !string.IsNullOrEmpty(PacUri.Value)
				&& !string.IsNullOrEmpty(PacVariable.Value);
		}

		public IEnumerator LoadProxyPACValue(Action<string> callback)
		{
			// Must run as a coroutine; the callback receives either the error text or
			// ParsePacFile's result.
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(PacUri.Value);
			yield return www.SendWebRequest();

			if (www.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError)
			{
				ProxyMode.Value = 0;
				SetProxy(EProxyMode.None);

				if (callback != null)
					callback(www.error);
			}
			else
			{
				if (callback != null)
					callback(ParsePacFile(www.downloadHandler.text));
			}
		}

		string ParsePacFile(string text)
		{
			ProxyInfo proxyInfo = VTSEngine.Instance.ProxyInfo;
			using (StringReader reader = new StringReader(text))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Prefix match after leading spaces. For `var p = "PROXY host:8080";`,
					// splitting on quotes gives "PROXY host:8080", which becomes "host:8080", then
					// host "host" and port 8080.
					if (line.TrimStart().StartsWith("var " + proxyInfo.PacVariable.Value, StringComparison.Ordinal))
					{
						string[] variableParts = line.Split('"');
						if (variableParts.Length >= 2)
						{
							string proxy = variableParts[1].Replace("PROXY ", "");

							string[] ipParts = proxy.Split(':');
							// A value such as "a:1; DIRECT" fails the port parse, and the search
							// moves on to the next line.
							if (ipParts.Length == 2 && int.TryParse(ipParts[1], out int port))
							{
								proxyInfo.UriProxy.Value = ipParts[0];
								proxyInfo.PortProxy.Value = port;
								ProxyMode.Value = (int)EProxyMode.Pac;
								SetProxy(EProxyMode.Pac);
								// The first usable line wins; later declarations are not read.
								return proxy;
							}
						}
					}
				}
			}

			ProxyMode.Value = 0;
			SetProxy(EProxyMode.None);
			return "NOT FOUND";
		}

		public string GetModeName()
		{
			// Casting an int to an enum does not check its range, so an undefined mode is returned
			// as its number written as text.
			try
			{
				EProxyMode mode = (EProxyMode)ProxyMode.Value;
				return mode.ToString();
			}
			catch
			{
				return "Error";
			}
		}
	}
}
