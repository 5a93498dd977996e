/*
 * Reads string values from JSON TextAssets loaded from Resources. Each asset is parsed once and
 * its dictionary is cached by resource name. GetString returns an empty string when the asset or
 * the key is missing, or when the value is not a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
	public static class ConfigUtils
	{
		private static Dictionary<string, Dictionary<string, object>> _configs = new Dictionary<string, Dictionary<string, object>>();


		// Note: configKey = json resources name, valueKey = entry property name in the json file
		public static string GetString(string configKey, string valueKey)
		{
			object value;
			Dictionary<string, object> config = GetConfig(configKey);
			if (config != null && config.TryGetValue(valueKey, out value))
			{
				string s = value as string;
				if (s != null)
				{
					return s;
				}
			}
			return string.Empty;
		}

		private static Dictionary<string, object> GetConfig(string configKey)
		{
			Dictionary<string, object> dictionary;
			if (_configs.TryGetValue(configKey, out dictionary))
			{
				return dictionary;
			}
			// Missing assets and parse failures are not cached, so later calls try loading again.
			TextAsset textAsset = Resources.Load<TextAsset>(configKey);
			if (textAsset == null)
			{
				return null;
			}
			string text = textAsset.text;
			try
			{
				dictionary = (Json.Deserialize(text) as Dictionary<string, object>);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return null;
			}
			_configs.Add(configKey, dictionary);
			return dictionary;
		}
	}
}
