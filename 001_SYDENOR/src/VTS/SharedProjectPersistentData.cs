/*
 * Keeps a project's persisted variables as live objects in Variables, backed by VariablesData in a
 * per-account data file. Changes go only to the Variables dictionary until ApplyAndSave converts
 * them back and saves. The file is named by the project group ID, or the player project ID when no
 * group is set.
 */
using System.Collections.Generic;
using System.IO;
using SYDENOR.VTS.Account;

namespace SYDENOR.VTS
{
	public class SharedProjectPersistentData : VTSAbstractPersistentDataObject
	{
		Project _project;

		public Dictionary<string, object> Variables { get; private set; }

		public DictionaryData VariablesData { get; private set; }

		public SharedProjectPersistentData(Project project) : base("ProjectsPersistentData", GetFileName(project))
		{
			_project = project;
			// Create ran from the base constructor before the project was known; rebuild the
			// variables now that it is set.
			Create(false);

			ChangeFilename();

			// After the file is renamed, variables already loaded are written to the new file;
			// with none, the new file is read instead.
			if(Variables.Count != 0)
				Save();
			else
				Read();
		}

		static string GetFileName(Project project)
		{
			if(string.IsNullOrEmpty(project.ProjectGroupID.Value))
				return project.PlayerProjectID.Value;

			return project.ProjectGroupID.Value;
		}

		protected override void Create(bool isNew)
		{
			VariablesData = Data.GetOrCreateDictionary("Variables");
			Variables = new Dictionary<string, object>();

            foreach (var item in VariablesData)
            {
                // Null entries and entries that convert to null are left out of Variables but stay
                // in VariablesData.
                if (item.Value != null)
                {
                    object variable = VariableUtils.ConvertAbstractDataToVariable(item.Value, _project);
                    if (variable != null)
                        Variables[item.Key] = variable;
                }
            }
        }

		public void SetVariable(string name, object value)
		{
			// Assigning null removes the variable.
			if (value != null)
				Variables[name] = value;
			else
				Variables.Remove(name);
		}

		public bool RemoveVariable(string name)
		{
			return Variables.Remove(name);
		}

		public void RemoveAllVariables()
		{
			// Clears both stores without saving; the file changes only on the next save.
			VariablesData.Clear();
			Variables.Clear();
		}

		public void ApplyAndSave()
		{
			foreach (var item in Variables)
            {
                var data = VariableUtils.ConvertVariableToAbstractData(item.Value);
                // A variable that converts to null leaves its previous stored value in place.
                if (data != null)
					VariablesData[item.Key] = data;
			}

			// Stored keys with no live variable are removed, so the saved data matches Variables
			// apart from unconvertible values.
			var keysToRemove = new HashSet<string>(VariablesData.Keys);
			keysToRemove.ExceptWith(Variables.Keys);

			foreach (var key in keysToRemove)
				VariablesData.Remove(key);

			Save();
		}

		protected void ChangeFilename()
		{
			ClearIOWrapper();

			var filename = "";

			AccountManager accountManager = PersistentSingleton<AccountManager>.Instance;

			// With an account, the name starts with the first 8 characters of the login's MD5
			// hash, keeping each account's file separate.
			if (!accountManager.NoAccountMode)
				filename = Utils.MD5(accountManager.Login).Substring(0, 8) + "_";

			filename += GetFileName(_project);

			// Editor preview runs use their own "_preview" file.
			if (VTSInfos.Editor)
				filename += "_preview";

			string dst = Path.Combine(_fullDir, filename + ".data");

			AddIOWrapper(new FileSystemIOWrapper(dst, false, false));
		}
	}
}
