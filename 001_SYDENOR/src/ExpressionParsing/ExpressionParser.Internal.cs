/*
 * Defines the runtime tree of a parsed expression and the exceptions the parser reports. An
 * Expression holds a flat linked list of cells, each an operand followed by the binary operator
 * that joins it to the next cell. On first evaluation, ConvertToBinaryTree folds that list by
 * operator priority into nested BinaryOperation nodes. Every operand evaluates through
 * Operand.GetValue, which computes the node's base value and then applies its unary operator.
 * Serialize writes the tree back to text, and GetOperands flattens it into a list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SYDENOR.ExpressionParsing;

namespace SYDENOR.ExpressionParsing
{
	/// <summary>
	/// One element of an Expression's flat list: an operand plus the binary operator after it,
	/// which is null on the last cell. ConvertToBinaryTree rewrites these fields in place while it
	/// folds.
	/// </summary>
	public class Cell
	{
		public Operand Operand { get; set; }
		public BinaryOperator BinaryOperator { get; set; }
		public string BinaryOperatorName { get; set; }

		public Cell(Operand operand)
		{
			this.Operand = operand;
		}
	}

	public class ParserException : Exception
	{
		public EParserError Error { get; private set; }
		public int ErrorIndex { get; set; }
		public int ErrorLength { get; set; }


		/// <summary>
		/// With no position given, ErrorIndex is -1, ErrorLength is 0, and the message is the enum
		/// name.
		/// </summary>
		public ParserException(EParserError error) : this(error, error.ToString())
		{ }

		public ParserException(EParserError error, string message) : this(error, -1, 0, message)
		{ }

		public ParserException(EParserError error, int index, int length) : this(error, index, length, error.ToString())
		{ }

		public ParserException(EParserError error, int index, int length, string message) : base(message)
		{
			this.Error = error;
			this.ErrorIndex = index;
			this.ErrorLength = length;
		}
	}

	public class UnknownElementException : ParserException
	{
		public string Name { get; private set; }

		/// <summary>
		/// The name must be non-null because its length becomes ErrorLength. The message appends
		/// the name in brackets.
		/// </summary>
		public UnknownElementException(EParserError error, int index, string name) :
			base(error, index, name.Length, error.ToString() + " [" + name + "]") =>
			this.Name = name;
	}

	public class UnknownVariableException : UnknownElementException
	{
		/// <summary>
		/// Created without a position. ExternalVariableOperand fills in ErrorIndex when this
		/// exception passes through its evaluation.
		/// </summary>
		public UnknownVariableException(string name) : base(EParserError.UnknownVariable, -1, name)
		{ }
	}

	public class NullParamException : ParserException
	{
		public ParserAction Action { get; private set; }
		public string ActionName { get; private set; }
		public int ParamIndex { get; private set; }

		/// <summary>
		/// The message names the action's runtime class and the zero-based index of the null
		/// argument. ParserAction.Execute throws this with index -1 on the first null it finds.
		/// </summary>
		public NullParamException(int index, ParserAction action, string name, int paramIndex) :
			base(EParserError.NullParameter, index, name.Length,
				"Null parameter " + paramIndex + " for " + action.GetType().Name + " \"" + name + "\" ")
		{
			this.Action = action;
			this.ActionName = name;
			this.ParamIndex = paramIndex;
		}
	}

	public class BadNameException : ParserException
	{
		public string Name { get; private set; }
		public int CharIndex { get; private set; }
		public bool StartsWithDight { get; private set; }
		public bool IsBinaryOpName { get; private set; }

		public BadNameException(int index, string name, int charIndex, bool startsWithDigit, bool isBinaryOpName) :
			base(EParserError.BadName, index, name.Length, "Bad name for \"" + name + "\"")
		{
			this.Name = name;
			this.CharIndex = charIndex;
			this.StartsWithDight = startsWithDigit;
			this.IsBinaryOpName = isBinaryOpName;
		}
	}

	public class WrongParamsException : ParserException
	{
		public ParserAction Action { get; private set; }
		public string ActionName { get; private set; }
		public Type[] Parameters { get; private set; }
		public string ParametersMessage { get; private set; }
		/// <summary>
		/// Built on demand from the stored fields, so the empty message given to the base
		/// constructor is never shown.
		/// </summary>
		public override string Message => "Invalid parameters for " + Action.GetType().Name + " \"" + ActionName + "\" " + ParametersMessage;

		public WrongParamsException(int index, ParserAction action, string name, System.Type[] parameters) : base(EParserError.WrongParameters, index, name.Length, string.Empty)
		{
			this.Action = action;
			this.ActionName = name;
			this.Parameters = parameters;

			// Joins the runtime type names. For example, an Int32 argument followed by a String
			// argument gives "(Int32, String)".
			ParametersMessage = "(";
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i > 0)
					ParametersMessage += ", ";
				ParametersMessage += parameters[i].Name;
			}
			ParametersMessage += ")";
		}
	}

	public abstract class Operand
	{
		protected const char START_CHAR = '(';
		protected const char END_CHAR = ')';

		public UnaryOperator UnaryOperator { get; set; }
		public string UnaryOperatorName { get; set; }

		/// <summary>
		/// The unary operator acts on this node's whole value, so for an Expression it applies to
		/// the result of the entire folded subtree.
		/// </summary>
		public object GetValue()
		{
			object value = GetBaseValue();
			if (this.UnaryOperator != null)
				value = this.UnaryOperator.Execute(this.UnaryOperatorName, value);
			return value;
		}

		protected abstract object GetBaseValue();

		public abstract void Serialize(System.Text.StringBuilder builder);

		// Provide all inner element list
		public virtual void GetOperands(List<Operand> list) =>
			list.Add(this);
	}

	public class ConstantOperand : Operand
	{
		public object Value { get; private set; }
		/// <summary>
		/// The constant's source text, which Serialize writes back verbatim instead of formatting
		/// Value.
		/// </summary>
		public string OperandString { get; private set; }


		public ConstantOperand(object value, string operandString)
		{
			this.Value = value;
			this.OperandString = operandString;
		}


		protected override object GetBaseValue() => this.Value;

		public override void Serialize(System.Text.StringBuilder builder)
		{
			builder.Append(this.OperandString);
		}
	}

	public abstract class AbstractVariableOperand : Operand
	{
		public string VariableName { get; private set; }


		public AbstractVariableOperand(string variableName)
		{
			this.VariableName = variableName;
		}

		public override void Serialize(System.Text.StringBuilder builder)
		{
			builder.Append(this.VariableName);
		}
	}

	public class SimpleVariableOperand : AbstractVariableOperand
	{
		public Variable Variable { get; private set; }


		public SimpleVariableOperand(Variable variable, string variableName) : base(variableName) =>
			this.Variable = variable;

		protected override object GetBaseValue() => this.Variable.GetValue();
	}

	public class ExternalVariableOperand : AbstractVariableOperand
	{
		private readonly ExpressionParser.VariableEvaluatorDelegate _variableEvaluator;
		public int VariableStartIndex { get; private set; }


		public ExternalVariableOperand(string variableName, ExpressionParser.VariableEvaluatorDelegate variableEvaluator,
			int variableStartIndex) : base(variableName)
		{
			this.VariableStartIndex = variableStartIndex;
			_variableEvaluator = variableEvaluator;
		}


		protected override object GetBaseValue()
		{
			try
			{
				// The delegate is called on every evaluation rather than once at parse time, so
				// the same operand can return different values between calls.
				return _variableEvaluator(this.VariableName);
			}
			catch (UnknownVariableException e)
			{
				// The exception arrives with index -1. Stamping in this operand's start position
				// makes the error point into the source text, and the bare throw keeps the
				// original stack trace.
				e.ErrorIndex = this.VariableStartIndex;
				throw;
			}
		}
	}

	public class VariableExistsOperand : AbstractVariableOperand
	{
		public const char EXISTS_TOKEN = '?';

		private readonly ExpressionParser.VariableEvaluatorDelegate _variableEvaluator;


		public VariableExistsOperand(string variableName, ExpressionParser.VariableEvaluatorDelegate variableEvaluator) :
			base(variableName) => _variableEvaluator = variableEvaluator;


		protected override object GetBaseValue()
		{
			try
			{
				// Gives true only when an evaluator exists and returns non-null. Any exception,
				// including an unknown variable, is reported as false instead of propagating.
				return _variableEvaluator != null && _variableEvaluator(this.VariableName) != null;
			}
			catch
			{
				return false;
			}
		}

		public override void Serialize(System.Text.StringBuilder builder)
		{
			// Writes the name followed by the '?' suffix.
			builder.Append(this.VariableName).Append(EXISTS_TOKEN);
		}
	}

	public class FunctionOperand : Operand
	{
		public Function Function { get; private set; }
		public List<Expression> FunctionParams { get; set; }
		public string FunctionName { get; private set; }


		public FunctionOperand(Function function, List<Expression> functionParams, string functionName)
		{
			this.Function = function;
			this.FunctionParams = functionParams;
			this.FunctionName = functionName;
		}


		protected override object GetBaseValue()
		{
			// Some functions need to prepare the params before evaluation.
			// Ex: "if" only evaluates the params requested for the resulting branch
			List<object> preprocessedParams = new List<object>();
			// TryPreProcess either returns a final value, or returns false after possibly filling
			// the first few arguments itself. The loop below then evaluates only the remaining
			// parameters, starting at the count already present.
			if (this.Function.TryPreProcess(this.FunctionParams, preprocessedParams, out object value))
				return value;

			for (int i = preprocessedParams.Count; i < this.FunctionParams.Count; i++)
				preprocessedParams.Add(this.FunctionParams[i].GetValue());

			// Overload dispatch uses the runtime types of the evaluated arguments. FunctionName is
			// passed so that errors name the alias actually written.
			return this.Function.Execute(this.FunctionName, preprocessedParams.ToArray());
		}

		public override void Serialize(System.Text.StringBuilder builder)
		{
			builder.Append(FunctionName).Append(START_CHAR);
			for (int i = 0; i < FunctionParams.Count; i++)
			{
				if (i > 0) builder.Append(", ");
				FunctionParams[i].Serialize(builder);
			}
			builder.Append(END_CHAR);
		}

		public override void GetOperands(List<Operand> list)
		{
			base.GetOperands(list);
			foreach (var param in this.FunctionParams)
				param.GetOperands(list);
		}
	}

	public class Expression : Operand
	{
		public LinkedList<Cell> Cells { get; private set; }
		public Operand BinaryTreeRoot { get; private set; }


		/// <summary>
		/// ConvertToBinaryTree consumes this list, so after the first evaluation it holds a single
		/// cell.
		/// </summary>
		public Expression(LinkedList<Cell> cells) => this.Cells = cells;

		protected override object GetBaseValue()
		{
			// The tree is built once, and later evaluations reuse BinaryTreeRoot.
			if (this.BinaryTreeRoot == null)
				ConvertToBinaryTree();
			return this.BinaryTreeRoot.GetValue();
		}

		public void ConvertToBinaryTree()
		{
			var currentNode = this.Cells.First;

			// When the current operator's priority value is less than or equal to the next one's,
			// or the next cell is the last, the current cell absorbs the next; otherwise the scan
			// moves right. Lower values therefore bind tighter, and equal values group left to
			// right. Example: for A op1 B op2 C with op1=2 and op2=1, A is skipped, B op2 C folds
			// into B's cell, the scan steps back, and then A op1 (B op2 C) folds.
			while (currentNode.Next != null)
			{
				var currentCell = currentNode.Value;
				var nextCell = currentNode.Next.Value;

				// Check operator priority
				if
				(
					currentCell.BinaryOperator == null ||
					nextCell.BinaryOperator == null ||
					currentCell.BinaryOperator.priority <= nextCell.BinaryOperator.priority
				)
				{
					// A cell with no operator that is not the last one means two operands sit side
					// by side.
					if (currentCell.BinaryOperator == null)
						throw new ParserException(EParserError.MissingOperator, "Missing operator");

					currentCell.Operand = new BinaryOperation(
						currentCell.Operand, currentCell.BinaryOperator, nextCell.Operand,
						currentCell.BinaryOperatorName);
					// The merged cell takes the next cell's operator so that it can keep chaining.
					currentCell.BinaryOperator = nextCell.BinaryOperator;
					currentCell.BinaryOperatorName = nextCell.BinaryOperatorName;

					this.Cells.Remove(currentNode.Next);

					// Stepping back lets the cell on the left be reconsidered, since its operator
					// may now be able to fold.
					if (currentNode.Previous != null)
						currentNode = currentNode.Previous;
				}
				else
				{
					currentNode = currentNode.Next;
				}
			}

			// The loop stops on the last remaining cell, which must not carry a trailing operator.
			if (currentNode.Value.BinaryOperator != null)
				throw new ParserException(EParserError.MissingOperand, "Missing operand after " + currentNode.Value.BinaryOperatorName);

			this.BinaryTreeRoot = currentNode.Value.Operand;
		}

		public override void Serialize(System.Text.StringBuilder builder)
		{
			// Before conversion this writes the flat form. After conversion, the single remaining
			// cell holds a BinaryOperation, which adds its own parentheses.
			foreach (var cell in this.Cells)
			{
				builder.Append(cell.Operand.UnaryOperatorName);
				bool isSubExpression = cell.Operand is Expression;
				// Nested expressions are wrapped in parentheses so the text keeps their grouping.
				if (isSubExpression)
					builder.Append(START_CHAR);
				cell.Operand.Serialize(builder);
				if (isSubExpression)
					builder.Append(END_CHAR);

				if (cell.BinaryOperator != null)
					builder.Append(' ').Append(cell.BinaryOperatorName).Append(' ');
			}
		}

		public override void GetOperands(List<Operand> list)
		{
			base.GetOperands(list);

			// Once the tree exists, the cell list no longer holds the original operands, so the
			// tree is walked instead.
			if (this.BinaryTreeRoot != null)
			{
				this.BinaryTreeRoot.GetOperands(list);
				return;
			}

			foreach (var cell in this.Cells)
				cell.Operand.GetOperands(list);
		}
	}

	public class BinaryOperation : Operand
	{
		public Operand LeftOperand { get; private set; }
		public BinaryOperator BinaryOperator { get; private set; }
		public Operand RightOperand { get; private set; }
		public string OperatorName { get; private set; }

		public BinaryOperation(Operand leftOperand, BinaryOperator binaryOperator, Operand rightOperand,
			string operatorName) =>
			(this.LeftOperand, this.BinaryOperator, this.RightOperand, this.OperatorName) =
				(leftOperand, binaryOperator, rightOperand, operatorName);


		protected override object GetBaseValue()
		{
			object leftValue = this.LeftOperand.GetValue();

			// Some operators like combinator operators need to prepare the left value before evaluation
			if (this.BinaryOperator.TryPreProcess(leftValue, out object value))
				return value;

			// The right operand is evaluated only here, after the left side, and only when
			// TryPreProcess did not already supply a value.
			return this.BinaryOperator.Execute(this.OperatorName, leftValue, this.RightOperand.GetValue());
		}

		public override void Serialize(System.Text.StringBuilder builder)
		{
			// Every binary node is fully parenthesized, and each side is prefixed with its unary
			// operator name.
			builder.Append(START_CHAR);
			builder.Append(this.LeftOperand.UnaryOperatorName);
			this.LeftOperand.Serialize(builder);
			if (this.BinaryOperator != null)
				builder.Append(' ').Append(this.OperatorName).Append(' ');
			builder.Append(this.RightOperand.UnaryOperatorName);
			this.RightOperand.Serialize(builder);
			builder.Append(END_CHAR);
		}

		public override void GetOperands(List<Operand> list)
		{
			base.GetOperands(list);
			this.LeftOperand.GetOperands(list);
			this.RightOperand.GetOperands(list);
		}
	}
}
