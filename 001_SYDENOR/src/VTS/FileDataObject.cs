/*
 * Loads a data object from a possibly encrypted JSON file and, if autosave is on, writes it back
 * after any change in its data tree.
 */
using System;
using System.IO;
using UnityEngine;

namespace SYDENOR.VTS
{
	public abstract class FileDataObject : DataObject
	{
		public string Path { get; private set; }
		public bool Crypted { get; private set; }

		public bool New { get; private set; }
		public DataRoot Root { get; private set; }

		public bool IsReadOnly { get; private set; }

		public void Init(string path, bool crypted = true, bool autosave = true, bool readOnly = false)
		{
			Path = path;
			Crypted = crypted;

			// A read or parse failure is handled like a missing file: the object is created empty
			// and marked New.
			if (File.Exists(path))
			{
				try
				{
					string content = VTSUtils.ReadDecryptedDataFile(path);
					Create(DataFactory.CreateFromJson(content));
				}
				catch
				{
					New = true;
					Create(null);
				}
			}
			else
			{
				New = true;
				Create(null);
			}

			if (autosave)
			{
				// Every change anywhere under Data triggers a full Save.
				Root = new DataRoot(Data);
				Root.OnAnyChange += Root_OnAnyChange;
			}

			IsReadOnly = readOnly;
		}

		private void Root_OnAnyChange(AbstractData rootData)
		{
			Save();
		}

		public void Save()
		{
			// Read-only objects still track changes but never write.
			if (IsReadOnly)
				return;

			string content = Serialize();

			if (Crypted)
				content = Cryptography.Encrypt(content);

			// Write failures are logged as warnings and not rethrown, so the in-memory data stays
			// ahead of the file.
			try
			{
				File.WriteAllText(Path, content);
			}
			catch (Exception e)
			{
				Debug.LogWarning(e);
			}
		}
	}
}
