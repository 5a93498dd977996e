using System;
using System.Collections.Generic;

namespace SYDENOR.VTS
{
    // A variable doesn't need a specific type. It can be:
    // - derived from a notebook score / annotation category which is a number,
    // - a number tallying a block reached for the first time,
    // - etc.

    /// <summary>
    /// Built-in variables always carry the "_" prefix, which marks them as reserved names.
    /// </summary>
    public abstract class VTSVarDefinition
    {
        public const string PREFIX = "_";

        public Type Type { get; private set; }
        public string Name { get; private set; }
        public EVarUpdateFrequency UpdateFrequency { get; private set; }
        public bool UseScore { get; protected set; }

        public VTSVarDefinition(Type type, string name, EVarUpdateFrequency updateFrequency)
        {
            Type = type;
            // The prefix is added only when missing, so "_x" and "x" both become "_x".
            Name = name.StartsWith(PREFIX) ? name : PREFIX + name;
            UpdateFrequency = updateFrequency;
        }

        public virtual IEnumerable<string> GetNames()
        {
            yield return Name;
        }

        public abstract void SetValue(VariablesManager manager);
    }

    public class BlockVarDefinition<T> : VTSVarDefinition
    {
        public BlockVarDefinition(string name)
            : base(typeof(T), name, EVarUpdateFrequency.Never)
        { }

        public override void SetValue(VariablesManager manager)
        { /* A block var is set at the same time another one is on block reached (so it's never) */ }
    }

    public class GetVarDefinition<T> : VTSVarDefinition
    {
        public Func<T> ValueGetter { get; private set; }

        public GetVarDefinition(string name, EVarUpdateFrequency updateFrequency, Func<T> valueGetter)
            : base(typeof(T), name, updateFrequency)
        {
            ValueGetter = valueGetter;
        }

        /// <summary>
        /// The getter is called on every update, so it must be cheap and must not throw.
        /// </summary>
        public override void SetValue(VariablesManager manager)
        {
            manager.SetVariableValue(Name, ValueGetter());
        }
    }
}
