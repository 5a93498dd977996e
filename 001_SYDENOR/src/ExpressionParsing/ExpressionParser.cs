/*
 * Turns an expression string into a tree of Expression and Cell objects and evaluates it. Built-in
 * constants, operators and functions live in static dictionaries that the static constructor fills
 * once; every parser instance shares them. More entries can be registered at any time, and
 * registering a binary operator also extends the character set the scanner uses to recognise
 * symbolic operators. GetValue calls ParseExpression, which runs Preprocess to normalise
 * whitespace and check parentheses, then starts ParseRecursively at index 0. ParseRecursively
 * advances one index passed by reference and recurses for each parenthesised block and each
 * function argument; every recursion returns with the index just past its terminator.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System;


namespace SYDENOR.ExpressionParsing
{
    /// <summary>
    /// Parses a textual expression with parentehesis and progressively introduced operators. 
    /// Converts the expression to a tree of <see cref="Expression"/> and <see cref="Operand"/> elements, and computes 
    /// the result by recursion. 
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// Receives an identifier that matched no registered constant or variable; the parser hands
        /// it to the ExternalVariableOperand and VariableExistsOperand it builds for such names.
        /// </summary>
        public delegate object VariableEvaluatorDelegate(string name);


        #region DATA
        public const char START_CHAR = '(';
        public const char END_CHAR = ')';
        /// <summary>
        /// Used as an end-of-input marker, so running off the end of the data is handled like
        /// reaching a terminator.
        /// </summary>
        private const char NULL_CHAR = '\0';
        private const char SPACE_CHAR = ' ';
        private const char STRING_QUOTE = '"';
        private const char BACKSLASH='\\';



        /// <summary>
        /// All of these registries are static and keyed by each entry in an element's Names. For
        /// functions and operators, a second registration under a taken name merges overloads into
        /// the existing entry, while variables and constants simply replace it.
        /// </summary>
        public static Dictionary<string, Function> Functions { get; } = new Dictionary<string, Function>();
        public static Dictionary<string, UnaryOperator> UnaryOperators { get; } = new Dictionary<string, UnaryOperator>();
        public static Dictionary<string, BinaryOperator> BinaryOperators { get; } = new Dictionary<string, BinaryOperator>();
        public static Dictionary<string, Variable> Variables { get; } = new Dictionary<string, Variable>();
        public static Dictionary<string, Constant> Constants { get; } = new Dictionary<string, Constant>();

        /// <summary>
        /// Holds every character that is not an ASCII letter and appears in any registered binary
        /// operator name. For example, registering a name such as "&lt;=" adds both '&lt;' and '=',
        /// and from then on the scanner treats both as parts of symbolic operators.
        /// </summary>
        private static HashSet<char> _specialBinaryOperatorChars = new HashSet<char>();


        /// <summary>
        /// These extra letters are accepted in identifiers alongside ASCII letters, digits and
        /// underscore.
        /// </summary>
        public const string VALID_IDENTIFIER_SPECIAL_CHARS = "àâäèéêëôöùûîïç";

        /// <summary>
        /// When this is null, an unknown identifier that is not followed by '?' makes parsing throw
        /// UnknownVariableException instead of producing a deferred operand.
        /// </summary>
        public VariableEvaluatorDelegate ExternalVariableEvaluator { get; set; }


        #endregion



        #region INIT

        /// <summary>
        /// The static constructor runs once before the class is first used, so the identifier
        /// character set and all built-ins are in place for every instance.
        /// </summary>
        static ExpressionParser()
        {
            // Digits are valid identifier characters here, and IsValidIdentifier separately
            // rejects them in first position.
            _validIdentifierChars = new HashSet<char>(VALID_IDENTIFIER_SPECIAL_CHARS);
            for (char c = 'a'; c <= 'z'; c++)
                _validIdentifierChars.Add(c);
            for (char c = 'A'; c <= 'Z'; c++)
                _validIdentifierChars.Add(c);
            for (char c = '0'; c <= '9'; c++)
                _validIdentifierChars.Add(c);
            _validIdentifierChars.Add('_');

            AddCommonConstants();
            CommonOperators.AddOperators();
            CommonFunctions.AddFunctions();
            ListAndDictionaryFunctions.AddFunctions();
        }

        private static void AddCommonConstants()
        {
            AddConstant(true, "true");
            AddConstant(false, "false");
            // This constant is stored as a float, so expressions using it see a float value.
            AddConstant(3.1415927f, "_pi");
        }

        public ExpressionParser()
        {
        }

        public ExpressionParser(VariableEvaluatorDelegate externalVariableEvaluator)
        {
            ExternalVariableEvaluator = externalVariableEvaluator;
        }


        public static void AddFunction<T>() where T : Function, new()
        {
            AddFunction(new T());
        }

        public static void AddFunction(Function function)
        {
            AddAction(Functions, function);
        }

        public static void AddUnaryOperator<T>() where T : UnaryOperator, new()
        {
            AddUnaryOperator(new T());
        }

        public static void AddUnaryOperator(UnaryOperator unaryOperator)
        {
            AddAction(UnaryOperators, unaryOperator);
        }

        public static void AddBinaryOperator<T>() where T : BinaryOperator, new()
        {
            AddBinaryOperator(new T());
        }

        /// <summary>
        /// Besides storing the operator, this records every non-ASCII-letter character of each name
        /// in _specialBinaryOperatorChars, which is what lets the scanner recognise the operator in
        /// text.
        /// </summary>
        public static void AddBinaryOperator(BinaryOperator binaryOperator)
        {
            AddAction(BinaryOperators, binaryOperator);
            foreach (var name in binaryOperator.Names)
            {
                for (int i = 0; i < name.Length; i++)
                {
                    char c = name[i];
                    if (!IsAlphaBinaryOperatorChar(c))
                        _specialBinaryOperatorChars.Add(c);
                }
            }
        }

        public static void AddVariable<T>() where T : Variable, new()
        {
            AddVariable(new T());
        }

        /// <summary>
        /// A later variable registered under the same name replaces the earlier one; no merging
        /// happens.
        /// </summary>
        public static void AddVariable(Variable variable)
        {
            foreach (var name in variable.Names)
                Variables[name] = variable;
        }

        /// <summary>
        /// The static type T, not the runtime type of value, is passed to Constant as its type.
        /// </summary>
        public static void AddConstant<T>(T value, string name, params string[] nameOverrides)
        {
            AddConstant(new Constant(typeof(T), value, name, nameOverrides));
        }

        public static void AddConstant(Constant constant)
        {
            foreach (var name in constant.Names)
                Constants[name] = constant;
        }

        /// <summary>
        /// The first element registered under a name stays in the dictionary. A later element with
        /// the same name has its overloads merged into that existing one via MergeOverloadsWith, so
        /// the later object itself is not stored under that name.
        /// </summary>
        private static void AddAction<T>(Dictionary<string, T> elements, T element) where T : ParserAction
        {
            foreach (var name in element.Names)
            {
                if (elements.TryGetValue(name, out var existing))
                    existing.MergeOverloadsWith(element);
                else
                    elements[name] = element;
            }
        }


        #endregion

        #region WORKFLOW

        /// <summary>
        /// Each call parses the text again before evaluating it; nothing is cached between calls.
        /// </summary>
        public object GetValue(string expression)
        {
            var operand = ParseExpression(expression);

            return operand.GetValue();
        }

        public Expression ParseExpression(string expression)
        {
            var data = Preprocess(expression);

            int index = 0;
            return ParseRecursively(data, ref index);
        }

        /// <summary>
        /// Rejects null or empty input and replaces tab, newline and carriage return with spaces,
        /// even inside string literals. It also counts parentheses outside quotes: ")(" fails at
        /// position 0 because the count drops to -1, while "(a)(" ends with a count of 1 and fails
        /// without a position.
        /// </summary>
        private string Preprocess(string expression)
        {
            if (string.IsNullOrEmpty(expression))
                throw new ParserException(EParserError.EmptyExpression);

            int parenthesisCount = 0;
            var builder = new StringBuilder(expression.Length);
            bool isEscaping = false;
            bool isInString = false;
            for (int i = 0; i < expression.Length; i++)
            {
                char c = expression[i];
                switch (c)
                {
                    // Each backslash flips the escape state, so "\\" cancels itself out and a
                    // following quote still closes the string. Any other character clears the
                    // state after it is processed.
                    case BACKSLASH:
                        isEscaping = !isEscaping;
                        break;
                    // An opening quote is never treated as escaped. Only a closing quote looks at
                    // the escape state, so \" keeps a string open.
                    case STRING_QUOTE:
                        if (!isInString)
                            isInString = true;
                        else if (!isEscaping)
                            isInString = false;
                        break;
                    case '\t':
                    case '\n':
                    case '\r':
                        builder.Append(SPACE_CHAR);
                        // The continue skips the normal append and the escape reset; the
                        // replacement space has already been appended.
                        continue;
                    case START_CHAR:
                        if (!isInString)
                            parenthesisCount++;
                        break;
                    case END_CHAR:
                        if (!isInString)
                        {
                            parenthesisCount--;
                            if (parenthesisCount < 0)
                                throw new ParserException(EParserError.BadParenthesis, i, 1);
                        }
                        break;
                }

                if (c != BACKSLASH)
                    isEscaping = false;

                builder.Append(c);
            }

            if (parenthesisCount != 0)
                throw new ParserException(EParserError.BadParenthesis);

            var result = builder.ToString();
            if (string.IsNullOrEmpty(result))
                throw new ParserException(EParserError.EmptyExpression);

            return result;
        }


        /// <summary>
        /// Parses a sequence of cells until the next ')' or stopChar. Each cell holds one operand
        /// with an optional single-character unary operator and an optional following binary
        /// operator. The operand can be a string, number, identifier, block or function call.
        /// Function arguments are parsed with stopChar ',' so each one ends at a comma or the
        /// closing parenthesis.
        /// </summary>
        private Expression ParseRecursively(string data, ref int index, char stopChar = END_CHAR)
        {
            // Rejects an empty block or argument. For example, in "f(1,)" the second argument
            // starts at ')' and throws MissingExpression.
            if (index >= data.Length || data[index] == stopChar || data[index] == END_CHAR)
                throw new ParserException(EParserError.MissingExpression, index, 1, "Missing expression error at [" + index + "]");

            var expressionCells = new LinkedList<Cell>();

            char c;
            do
            {
                c = NULL_CHAR;
                UnaryOperator unaryOperator = null;
                BinaryOperator binaryOperator = null;
                string unaryOperatorName = null, binaryOperatorName = null;
                Cell c1;
                bool isString = false;
                bool isNumber = false;
                int unaryOperatorStartIndex = -1, operatorStartIndex = -1;
                StringBuilder operandBuilder = new StringBuilder();
                bool reachedEndOfString = false;
                bool isEscaping = false;
                bool foundFirstChar = false;
                // Scans the operand text. The index is left on the first character that does not
                // belong to the operand.
                while ( index < data.Length)
                {
                    c = data[index];

                    if(reachedEndOfString)
                        break;

                    //skip space characters
                    
                    if ( foundFirstChar == false)
                    {
                        if ( c == SPACE_CHAR)
                        {
                            index++;
                            continue;
                        }
                        
                        //if it is the first unary operator found then
                        if ( unaryOperatorName == null && UnaryOperators.ContainsKey(c.ToString()))
                        {
                            unaryOperatorStartIndex = index;
                            unaryOperatorName = c.ToString();
                            index++;
                            continue;
                        }

                        if ( c == STRING_QUOTE)
                        {
                            isString = true;
                            foundFirstChar = true;
                            index++;
                            continue;
                        }
                        
                        // A leading digit or '.' marks a number, and numbers may then contain '.'
                        // although it is not an identifier character. For example, "3.5+x"
                        // collects "3.5" and stops at '+'.
                        if (char.IsDigit(c) || c == '.')
                            isNumber = true;

                    }
                    foundFirstChar = true;

                    if(isString == false)
                    {
                        // Identifier and number text stops at the first character outside the
                        // identifier set, usually a space, operator, parenthesis or comma.
                        if (!IsValidIdentifierChar(c) && (isNumber == false || c != '.')){
                            // if we're a number and we encounter a ',' then we break

                            break;
                        }
                        operandBuilder.Append(c);
                    }
                    else
                    {
                        if ( c ==  BACKSLASH && !isEscaping)
                        {
                            isEscaping = true;
                            index++;
                            continue;
                        }
                        
                        // Escapes \n, \t, \r, \\ and \" are decoded. Any other escaped character
                        // keeps its backslash, so \q becomes the two characters \q.
                        if ( isEscaping)
                        {
                            isEscaping = false;
                            switch (c)    
                            {
                                case 'n':        
                                    operandBuilder.Append('\n');     
                                    index++;
                                    continue;
                                case 't':        
                                    operandBuilder.Append('\t');     
                                    index++;
                                    continue;
                                case 'r':        
                                    operandBuilder.Append('\r');     
                                    index++;
                                    continue;
                                case BACKSLASH:        
                                    operandBuilder.Append(BACKSLASH);     
                                    index++;
                                    continue;
                                case STRING_QUOTE:        
                                    operandBuilder.Append(STRING_QUOTE);     
                                    index++;
                                    continue;
                            }
                            operandBuilder.Append(BACKSLASH);
                        }
                        
                        if (c != STRING_QUOTE)
                            operandBuilder.Append(c);
                        else
                        {
                            // The closing quote is consumed by the index++ below, and the check at
                            // the top of the next pass then ends the scan.
                            reachedEndOfString = true;
                        }
                        
                        
                    }
                    index++;                
                }
                if ( isString && reachedEndOfString == false)
                {
                    // The error position is clamped to the last character when the data ran out.
                    throw new ParserException(EParserError.MissingQuote, index < data.Length ? index : data.Length-1, 1, "Missing end-string quote at [" + index + "]");
                }

                if ( index >= data.Length)
                    c = NULL_CHAR;

                var operand = operandBuilder.ToString();
                // This gives the start of the operand text for error positions. It is exact for
                // identifiers and numbers, whose text is copied unchanged.
                operatorStartIndex = index - operand.Length;
                
                //skip empty chars 
                while(c == SPACE_CHAR)
                {
                    index++;
                    c = index < data.Length ? data[index] : NULL_CHAR;
                }

                
                
                //if we found a parenthesis
                if ( c == START_CHAR)
                {
                    Function function;
                    if ( isString || isNumber)
                        throw new ParserException(EParserError.MissingOperator, index, 1, "Missing operator at [" + index + "]");
                        
                    if (operand.Length == 0) // if there is no function name, then we're looking at a block to evaluate first
                    {
                        index++;
                        // The recursion consumes everything through the matching ')' and returns
                        // with the index just past it.
                        c1 = new Cell(ParseRecursively(data, ref index));
                    }
                    else
                    {
                        // The function name must be a valid identifier and must not be a binary
                        // operator name.
                        CheckValidIdentifierAndNotBinaryOperator(operand, operatorStartIndex);
                        if ( !Functions.TryGetValue(operand, out function)){
                            throw new UnknownElementException(EParserError.UnknownFunction, operatorStartIndex, operand);
                        }
                        
                        index++;                            

                        //instead of the basic
                        // ex: (foo() bar()) -> find function name, go get args, eval args 
                        // we:
                        // find function name ,
                        // we go get args but we go get them one by one as they may be functions themselves, recurse the ParseRecursive, eval arg
                        // Repeat

                        //skip empty chars 
                        while( index < data.Length && data[index] == SPACE_CHAR)
                            index++;

                        c = index < data.Length ? data[index] : NULL_CHAR;
                        var args = new List<Expression>();
                        if ( c == END_CHAR)
                        {
                            index++;
                        }
                        else
                        {
                            // Each argument parse stops at ',' or ')' and steps past it, so
                            // data[index-1] is the terminator just consumed, and the loop ends
                            // once that was ')'. For example, "f(1, g(2), 3)" yields three
                            // arguments; the nested call to g consumes its own parentheses inside
                            // the second argument.
                            while ( index < data.Length  && data[index-1] != END_CHAR)
                            {
                                var arg = ParseRecursively(data, ref index, ',');
                                args.Add(arg);
                            }
                        }

                        c1 = new Cell(new FunctionOperand(function, args, operand));
                    }

                    // After a call or block, spaces are skipped and the next character is read so
                    // it can be tested as a binary operator.
                    while ( index < data.Length && data[index] == SPACE_CHAR)
                        index++;
                    c = index < data.Length ? data[index] : NULL_CHAR;
                }
                //if we find a valid identifier then we store it as constant operand
                else
                {
                    // An empty non-string operand appears when an operator or terminator sits
                    // where a value is expected, as in "3 + * 4".
                    if (operand.Length == 0 && isString == false)
                        throw new ParserException(EParserError.MissingOperand, operatorStartIndex, 1, "Empty operand at ["+operatorStartIndex+"]");

                    object value;
                    
                    string str = operand;
                    bool notFound = false, isConditional = false;
                    if ( isString)
                    {
                        value = operand;
                        // The value holds the decoded text, while the text form passed to
                        // ConstantOperand is that decoded text wrapped in quotes.
                        str = "\""+str+"\"";
                    }
                    else if ( isNumber)
                    {
                        // The int parse is tried first, then float, both with invariant culture.
                        // "42" gives int 42 and "4.5" gives float 4.5. "1e5" gives float 100000
                        // because the letter was collected as an identifier character and the
                        // float style allows exponents. "1.2.3" fails both and throws.
                        if ( int.TryParse(operand, NumberStyles.Integer, CultureInfo.InvariantCulture, out var valueInt))
                            value = valueInt;
                        else if ( float.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, out var valueFloat ))
                            value = valueFloat;
                        else
                            throw new ParserException(EParserError.NumberParsingError, operatorStartIndex, operand.Length, "Could not parse number ["+operand+"]");

                    }
                    else 
                    {
                        CheckValidIdentifierAndNotBinaryOperator(operand, operatorStartIndex);
                        
                        // Lookup order is constants, then registered variables, then the
                        // unknown-name handling below.
                        if ( Constants.TryGetValue(operand, out var constant)){
                            value = constant.Value;
                        }
                        else if ( Variables.TryGetValue(operand, out var variable)){
                            // we don;t store the actual variable since we want to use this for other expression compilation
                            value = variable.GetValue();
                        }
                        else
                        {
                            notFound = true;
                            // then it might be a variable probably
                            
                            if ( c == '?' && !isNumber)
                            {
                                isConditional = true;
                                index++;
                                //skip empty chars 
                                while( index < data.Length && data[index] == SPACE_CHAR)
                                    index++;

                                c = index < data.Length ? data[index] : NULL_CHAR;
                            }
                            value = null;
                        }
                    }  
                    
                    if ( notFound)
                    {
                        if ( isConditional)
                        {
                            c1 = new Cell(new VariableExistsOperand(operand, ExternalVariableEvaluator));
                        }
                        else
                        {
                            // Without an evaluator, a plain unknown name fails at parse time
                            // rather than at evaluation.
                            if ( ExternalVariableEvaluator == null)
                                throw new UnknownVariableException(operand) { ErrorIndex = operatorStartIndex };
                            
                            c1 = new Cell(new ExternalVariableOperand(operand, ExternalVariableEvaluator, operatorStartIndex));
                        }
                        
                    }
                    else
                        c1 = new Cell(new ConstantOperand(value, str));
                    
                }         
                
                if ( unaryOperatorName != null)
                {
                    if ( !UnaryOperators.TryGetValue(unaryOperatorName, out unaryOperator))
                    {
                        throw new UnknownElementException(EParserError.UnknownUnaryOperator, unaryOperatorStartIndex, unaryOperatorName);
                    }

                    // The unary operator attaches to this cell's operand whatever its kind, so
                    // "-(1+2)" applies it to the whole block.
                    c1.Operand.UnaryOperator = unaryOperator;
                    c1.Operand.UnaryOperatorName = unaryOperatorName;
                }

                {
                    //follow up wwith the operator if any
                    binaryOperatorName = null;
                    operatorStartIndex = -1;
                    // we just parsed an expression; there might be an operator at this point
                    // if we find the closure we skip it as we're done with the block evaluation
                    if ( (c != END_CHAR && c != stopChar) && c != NULL_CHAR)
                    {
                        bool isAlphaChar = IsAlphaBinaryOperatorChar(c);
                        if ( !isAlphaChar && _specialBinaryOperatorChars.Contains(c) == false)
                        {
                            throw new ParserException(EParserError.MissingOperator, index, 1, "Missing operator at [" + index + "]");
                        }
                        
                        operatorStartIndex = index;

                        string opName = c.ToString();
                        index++;
                        while(index < data.Length)
                        {
                            c = data[index];
                            
                            if ( isAlphaChar && (IsValidIdentifierChar(c) ) == false)
                            {
                                break;
                            }
                            else if ( isAlphaChar == false && _specialBinaryOperatorChars.Contains(c) == false){
                                break;
                            }


                            opName += c.ToString();
                            index++;
                        }

                        binaryOperatorName = opName;
                        
                        //skip empty chars
                        while ( index < data.Length && data[index] == SPACE_CHAR)
                            index++;

                        c = index < data.Length ? data[index] : NULL_CHAR;
                    }

                    if ( binaryOperatorName != null)
                    {
                        if ( !BinaryOperators.TryGetValue(binaryOperatorName, out binaryOperator))
                        {
                            throw new UnknownElementException(EParserError.UnknownBinaryOperator, operatorStartIndex, binaryOperatorName);
                        }
                        // An operator followed only by a terminator or the end of input, as in "3
                        // +", raises MissingOperand at the terminator or the last character.
                        if ( c == END_CHAR || c == stopChar || c == NULL_CHAR)
                        {
                            int missingIndex = index < data.Length ? index : data.Length - 1;
                            throw new ParserException(EParserError.MissingOperand, missingIndex, 1, "Missing operand at [" + missingIndex + "]");
                        }
                    }

                    // assign parsed operator
                    c1.BinaryOperator = binaryOperator;
                    c1.BinaryOperatorName = binaryOperatorName;
                }

            
            
                expressionCells.AddLast(c1);
            
                // if we reached termination char then stop 
            } while (index < data.Length && (c != END_CHAR && c != stopChar));


            // The terminator is stepped over so the caller resumes after it. At the end of the
            // data there is nothing to step over.
            if ( index < data.Length)
                index++;

            return new Expression(expressionCells);
        }

        #endregion


        /// <summary>
        /// The two failures are distinguished by the BadNameException flags: bad characters, with
        /// their position and a digit-start flag, or a clash with a binary operator name.
        /// </summary>
        public static void CheckValidIdentifierAndNotBinaryOperator(string name, int operandStartIndex)
        {
            if (!IsValidIdentifier(name, out var errorIndex, out bool startsWithDigit))
            {
                throw new BadNameException(operandStartIndex, name, errorIndex, startsWithDigit, false);
            }
            if ( IsBinaryOperatorIdentifier(name))
                throw new BadNameException(operandStartIndex, name, -1, false, true);
        }


        public static bool IsValidIdentifier(string name)
        {
            return IsValidIdentifier(name, out var index, out bool startingsWithDigit);
        }



        #region VALID_ID_STUFF (separated from Syntax module as it won't change)

        /// <summary>
        /// Returns the index of the first bad character, or -1. For example, "" gives false with
        /// -1, "2ab" gives false with index 0 and startsWithDigit true, "a-b" gives false with
        /// index 1, and "café" gives true.
        /// </summary>
        public static bool IsValidIdentifier(string name, out int index, out bool startsWithDigit)
        {
            if (name.Length == 0)
            {
                index = -1;
                startsWithDigit = false;
                return false;
            }

            // can't start with a digit
            if ( char.IsDigit(name[0]))
            {
                index = 0;
                startsWithDigit = true;
                return false;

            }


            startsWithDigit = false;

            var length = name.Length;
            for( int i = 0; i < length; i++)
            {
                if(IsValidIdentifierChar(name[i]) == false)
                {
                    index = i;
                    return false;
                }
            }

            index = -1;
            return true;
        }

        /// <summary>
        /// Filled once by the static constructor; operand scanning and alphabetic operator scanning
        /// also test characters against it.
        /// </summary>
        private static HashSet<char> _validIdentifierChars;

        public static bool IsValidIdentifierChar(char c)
        {

            return _validIdentifierChars.Contains(c);
        }

        #endregion

        #region SyntaxTrees (do not change)
        /// <summary>
        /// Only ASCII letters count here. Accented letters, digits and symbols in binary operator
        /// names therefore go into the special character set.
        /// </summary>
        public static bool IsAlphaBinaryOperatorChar(char c)
        {
            return ('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z');
        }

        public static bool IsSpecialOperatorChar(char c)
        {
            // This is true for characters of symbolic binary operator names and for
            // single-character unary operator names.
            return _specialBinaryOperatorChars.Contains(c) || UnaryOperators.ContainsKey(c.ToString());
        }



        /// <summary>
        /// These checks are exact, case-sensitive key lookups in the registries.
        /// </summary>
        public static bool IsBinaryOperatorIdentifier(string name)
        {
            return BinaryOperators.ContainsKey(name);
        }

        public static bool IsConstantIdentifier(string name)
        {
            return Constants.ContainsKey( name);
        }

        public static bool IsFunctionIdentifier(string name)
        {
            return Functions.ContainsKey(name);
        }



        #endregion

    }
}
