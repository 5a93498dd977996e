/*
 * Writes text-derived values into simulation variables according to the block mode. Each setter's
 * text, after text-variable substitution, is assigned to its own variable, appended to a list
 * variable, or stored in a dictionary variable under a key read from the setter. List and
 * dictionary modes share TryGetOrCreateCollection, which reuses the named collection when it
 * already holds the right type. An unrecognised mode writes nothing, and the block always
 * continues through output 0.
 */
using SYDENOR.VTS.Graphs;
using System.Collections.Generic;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerTextVariablesBlock : GenericPlayerBlock<TextVariablesBlock>
    {
        #region Actions

        public override void OnExecute()
        {
            switch (Model.Mode)
            {
                case TextVariablesBlock.EMode.SimpleVariables:
                    ExecuteSimpleVariablesMode();
                    break;

                case TextVariablesBlock.EMode.FillList:
                    ExecuteFillListMode();
                    break;

                case TextVariablesBlock.EMode.FillDictionary:
                    ExecuteFillDictionaryMode();
                    break;
            }

            TriggerOutput(0);
        }

        private void ExecuteSimpleVariablesMode()
        {
            foreach (TextVarSetter textVarSetter in Model.TextVarSetters)
            {
                string value = ScenarioMain.ReplaceTextVariables(textVarSetter.Text);

                _sim.AssignVariable(this, textVarSetter.VariableName, value, true);
            }
        }

        private void ExecuteFillListMode()
        {
            List<object> list;

            // An existing list is appended to, not cleared, so running the block twice adds the
            // texts twice.
            if (TryGetOrCreateCollection<List<object>>(out list))
            {
                foreach (TextVarSetter textVarSetter in Model.TextVarSetters)
                {
                    string value = ScenarioMain.ReplaceTextVariables(textVarSetter.Text);

                    list.Add(value);
                }
            }
        }

        private void ExecuteFillDictionaryMode()
        {
            Dictionary<string, object> dictionary;

            if (TryGetOrCreateCollection<Dictionary<string, object>>(out dictionary))
            {
                foreach (TextVarSetter textVarSetter in Model.TextVarSetters)
                {
                    string key;

                    // Setters whose key cannot be read as text are skipped; a repeated key
                    // overwrites the earlier value.
                    if (PlayerVariableUtils.GetVariableText(out key, this, textVarSetter.DictionaryKey))
                    {
                        string value = ScenarioMain.ReplaceTextVariables(textVarSetter.Text);

                        dictionary[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// When there is no variable, or it holds another type, a new empty collection replaces it.
        /// If that assignment is refused, the method returns false and the caller adds nothing.
        /// </summary>
        private bool TryGetOrCreateCollection<T>(out T collection) where T : class, new()
        {
            object target;
            if (_sim.VariablesManager.TryGetValue(Model.Collection.Value, out target))
            {
                T t = target as T;

                if (t != null)
                {
                    collection = t;
                    return true;
                }
            }

            T created = new T();

            if (_sim.AssignVariable(this, Model.Collection, created, true))
            {
                collection = created;
                return true;
            }

            collection = default(T);
            return false;
        }
        #endregion
    }
}
