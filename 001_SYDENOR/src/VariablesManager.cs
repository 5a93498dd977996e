/*
 * Stores scenario variables by name in value containers, serving reads for the expression parser
 * and writes from scenario logic.
 */
using SYDENOR.ExpressionParsing;
using System.Collections.Generic;
using UnityEngine;

public class VariablesManager : ExpressionParser.IVariableValues
{
	public bool TryGetValue(string variableName, out object value)
	{
		VarValueContainer container;
		if (ValueContainers.TryGetValue(variableName, out container))
		{
			value = container.Value;
			return true;
		}

		value = null;
		return false;
	}

	/// <summary>
	/// An existing container keeps its name and is marked Changed; a new name gets a fresh
	/// container, which is not flagged here.
	/// </summary>
	public void SetVariableValue(string variableName, object value)
	{
		VarValueContainer container;
		if (ValueContainers.TryGetValue(variableName, out container))
		{
			container.Value = value;
			container.Changed = true;
		}
		else
		{
			ValueContainers[variableName] = new VarValueContainer(variableName, value);
		}
	}

	public Dictionary<string, VarValueContainer> ValueContainers { get; private set; }

	public VariablesManager()
	{
		ValueContainers = new Dictionary<string, VarValueContainer>();
	}
}
