using System;
using System.Collections.Generic;
using SYDENOR.CSV;
using SYDENOR.ExpressionParsing;
using UnityEngine;

namespace SYDENOR.ExpressionParsing
{
	#region === PARSER ELEMENT ===========================================

	public abstract class ParserElement
	{
		public string MainName { get; private set; }
		public string[] Names { get; private set; }

		protected ParserElement(string name, params string[] nameOverrides)
		{
			this.MainName = name;
			// Names[0] is always MainName, followed by the overrides in the given order.
			this.Names = new string[1 + nameOverrides.Length];
			this.Names[0] = name;
			for (int i = 0; i < nameOverrides.Length; i++)
				this.Names[i + 1] = nameOverrides[i];
		}
	}

	#endregion

	#region === PARSER ACTION ============================================

	public class ParserVoid { }

	public class ParserActionOverload
	{
		public Type ReturnType { get; private set; }
		public Type[] ParamsTypes { get; private set; }
		public ParserActionDelegate Function { get; private set; }
		public string UsageExample { get; private set; }
		public bool ContainsObjectParams { get; private set; }

		public ParserActionOverload(Type returnType, Type[] paramsTypes,
			ParserActionDelegate function, string example)
		{
			this.ReturnType = returnType;
			this.ParamsTypes = paramsTypes;
			this.Function = function;
			this.UsageExample = example;

			// Flags overloads that have an object parameter so Execute's fallback search can skip
			// the rest quickly.
			foreach (var type in paramsTypes)
			{
				if (type == typeof(object))
				{
					ContainsObjectParams = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Describe an action (function, operator...) that a ExpressionParser can execute.
	/// For each version of this action (overload), we keep the result type, the params
	/// types, and the delegate to use. This way, we can fast check if a version of the
	/// action is able to execute with wanted params, and can the execute it if found.
	/// All parameters and results MUST BE PACKABLE.
	/// </summary>
	public abstract class ParserAction : ParserElement
	{
		/// <summary>
		/// Signatures are keys such as "#Int32#String"; no parameters give an empty key.
		/// </summary>
		private const char PARAMS_SEPARATOR = '#';

		private Dictionary<string, ParserActionOverload> _overloads = new Dictionary<string, ParserActionOverload>();

		public string GlobalUsageExample
		{
			get;
			protected set;
		}

		// This action allows to be possibly executed for the same params with different results
		// Ex: random
		public bool AllowToRefreshExamplesForRandom
		{
			get;
			protected set;
		}

		public List<ParserActionOverload> SortedOverloads
		{
			get;
		} = new List<ParserActionOverload>();


		protected ParserAction(string name, params string[] nameOverrides) : base(name, nameOverrides)
		{
		}


		#region === METHOD HELPERS TO CREATE OVERLOADS =================================

		public void AddOverload(string usageExample, ParserActionDelegate function,
			Type returnType, params Type[] paramsTypes)
		{
			string signature = string.Empty;
			foreach (var type in paramsTypes)
			{
				// Uses Type.Name without namespace, so two types with the same short name share
				// one signature.
				signature += PARAMS_SEPARATOR + type.Name;
			}

			var overload = new ParserActionOverload(returnType, paramsTypes, function, usageExample);
			// A second overload with the same signature replaces the first in the lookup but both
			// stay in SortedOverloads.
			_overloads[signature] = overload;
			SortedOverloads.Add(overload);
		}

		public void MergeOverloadsWith(ParserAction action)
		{
			foreach (var pair in action._overloads)
			{
				// Entries from the other action override same-signature ones here, while
				// SortedOverloads keeps both.
				_overloads[pair.Key] = pair.Value;
				SortedOverloads.Add(pair.Value);
			}
		}

		#region === Add function overloads ===

		public void AddOverload<TResult>(Func<TResult> function, string usageExample = null) =>
			AddOverload(usageExample, (args) => function(), typeof(TResult));

		/// <summary>
		/// The casts assume Execute only dispatches here when the argument types match the
		/// signature.
		/// </summary>
		public void AddOverload<TResult, T>(Func<T, TResult> function, string usageExample = null) =>
			AddOverload(usageExample, (args) => function((T)args[0]), typeof(TResult), typeof(T));

		public void AddOverload<TResult, T1, T2>(Func<T1, T2, TResult> function, string usageExample = null) =>
			AddOverload(usageExample, (args) => function((T1)args[0], (T2)args[1]), typeof(TResult),
				typeof(T1), typeof(T2));

		public void AddOverload<TResult, T1, T2, T3>(Func<T1, T2, T3, TResult> function, string usageExample = null) =>
			AddOverload(usageExample, (args) => function((T1)args[0], (T2)args[1], (T3)args[2]), typeof(TResult),
				typeof(T1), typeof(T2), typeof(T3));

		public void AddOverload<TResult, T1, T2, T3, T4>(Func<T1, T2, T3, T4, TResult> function, string usageExample = null) =>
			AddOverload(usageExample, (args) => function((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3]), typeof(TResult),
				typeof(T1), typeof(T2), typeof(T3), typeof(T4));

		#endregion

		#region === Add void overloads ===

		public void AddVoidOverload(Action action, string usageExample = null) =>
			AddOverload(usageExample, (args) => { action(); return null; }, typeof(ParserVoid));

		public void AddVoidOverload<T>(Action<T> action, string usageExample = null) =>
			AddOverload(usageExample, (args) => { action((T)args[0]); return null; }, typeof(ParserVoid), typeof(T));

		public void AddVoidOverload<T1, T2>(Action<T1, T2> action, string usageExample = null) =>
			AddOverload(usageExample, (args) => { action((T1)args[0], (T2)args[1]); return null; },
				typeof(ParserVoid), typeof(T1), typeof(T2));

		public void AddVoidOverload<T1, T2, T3>(Action<T1, T2, T3> action, string usageExample = null) =>
			AddOverload(usageExample, (args) => { action((T1)args[0], (T2)args[1], (T3)args[2]); return null; },
				typeof(ParserVoid), typeof(T1), typeof(T2), typeof(T3));

		public void AddVoidOverload<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, string usageExample = null) =>
			AddOverload(usageExample, (args) => { action((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3]); return null; },
				typeof(ParserVoid), typeof(T1), typeof(T2), typeof(T3), typeof(T4));

		#endregion

		#endregion


		/// <summary>
		/// Lookup order: exact types, then ints widened to float, then the first overload taking
		/// object params.
		/// </summary>
		public object Execute(string usedName, params object[] args)
		{
			bool containsInt = false;
			string signature = string.Empty;
			object[] allArgs = args;
			int nbParams = args.Length;
			System.Type[] argsTypes = new Type[nbParams];

			for (int i = 0; i < nbParams; i++)
			{
				object arg = args[i];

				// Null has no runtime type to build a signature from, so null arguments are always
				// rejected.
				if (arg == null)
					throw new NullParamException(-1, this, usedName, i);

				Type argType = arg.GetType();
				argsTypes[i] = argType;
				signature += PARAMS_SEPARATOR + argType.Name;
				if (argType == typeof(int))
					containsInt = true;
			}

			_overloads.TryGetValue(signature, out var overload);

			// Retries with every int argument turned into float, e.g. "#Int32#Single" becomes
			// "#Single#Single".
			if (overload == null && containsInt)
			{
				// Duplicate the params in a local array and force cast int to float
				allArgs = new object[nbParams];
				signature = string.Empty;
				for (int i = 0; i < nbParams; i++)
				{
					Type type = argsTypes[i];
					if (type == typeof(int))
					{
						allArgs[i] = (float)(int)args[i];
						signature += PARAMS_SEPARATOR + floatTypeName;
					}
					else
					{
						allArgs[i] = args[i];
						signature += PARAMS_SEPARATOR + type.Name;
					}
				}

				_overloads.TryGetValue(signature, out overload);
			}

			if (overload == null)
			{
				// Check if the action not contains overload with params of type object
				allArgs = args;

				// We take the first found overload that matches the wanted types
				// Otherwise we need to order it by the number of objects params
				foreach (var ov in this.SortedOverloads)
				{
					if (ov.ContainsObjectParams && ov.ParamsTypes.Length == nbParams)
					{
						bool match = true;
						for (int i = 0; i < nbParams; i++)
						{
							var type = ov.ParamsTypes[i];
							// Non-object parameter types must match exactly; no int-to-float
							// widening happens in this step.
							if (type != typeof(object) && type != argsTypes[i])
							{
								match = false;
								break;
							}
						}

						if (match)
						{
							overload = ov;
							break;
						}
					}
				}
			}

			if (overload == null)
				throw new WrongParamsException(-1, this, usedName, argsTypes); 

			// Execute handles the possible "void result", so we don't catch the Action version.
			return overload.Function(allArgs);
		}

		/// <summary>
		/// True when at least one overload was added through AddVoidOverload.
		/// </summary>
		public bool HasVoidOverload() => this.SortedOverloads.ContainsOne(o => o.ReturnType == typeof(ParserVoid));

		private static readonly string floatTypeName = typeof(float).Name;
	}

	#endregion

	#region === FUNCTION AND OPERATORS ======================================================

	public abstract class Function : ParserAction
	{
		public Function(string name, params string[] nameOverrides) : base(name, nameOverrides)
		{
		}

		/// <summary>
		/// Allow prepare the params before arguments evaluation for function like "if"
		/// Return true if the value is pre-processed, false if the params must be evaluated first.
		/// </summary>
		public virtual bool TryPreProcess(List<Expression> functionParams, List<object> args, out object value)
		{
			value = null;
			return false;
		}
	}

	public abstract class UnaryOperator : ParserAction
	{
		public UnaryOperator(char name) : base(name.ToString())
		{
		}
	}

	public abstract class BinaryOperator : ParserAction
	{
		/// <summary>
		/// Lower values bind first: ConvertToBinaryTree joins a cell with the next when its
		/// priority is less or equal.
		/// </summary>
		public readonly int priority;


		public BinaryOperator(int priority, string name, params string[] nameOverrides)
			: base(name, nameOverrides) => this.priority = priority;


		/// <summary>
		/// Allow prepare the left value before right value evaluation for binary operators.
		/// Return true if the value is pre-processed (so then the right side will not be evaluate),
		/// false in the other case.
		/// </summary>
		public virtual bool TryPreProcess(object leftValue, out object value)
		{
			value = null;
			return false;
		}
	}

	#endregion

	#region === VARIABLE AND CONSTANTS ======================================================

	public abstract class Variable : ParserElement
	{
		public abstract object GetValue();

		public Variable(string name, params string[] nameOverrides) : base(name, nameOverrides)
		{
		}
	}

	public class Constant : ParserElement
	{
		public const string TRUE = "true";
		public const string FALSE = "false";

		public Type Type { get; private set; }
		public object Value { get; private set; }


		public Constant(Type type, object value, string name, params string[] nameOverrides) : base(name, nameOverrides)
		{
			this.Type = type;
			this.Value = value;
		}


		public static bool IsTrueOrFalseKeyword(string name) => name == TRUE || name == FALSE;
	}

	#endregion
}
