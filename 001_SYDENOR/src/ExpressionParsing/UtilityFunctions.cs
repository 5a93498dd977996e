/*
 * Holds two utility functions: countFlags counts how many of 2 to 8 bool arguments are true, and
 * condition picks one of two values by a bool. ConditionalTernaryFunction evaluates the condition
 * first, then only the chosen branch.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR.ExpressionParsing {

    public class CountFlagsFunction : Function {

        public CountFlagsFunction() : base("countFlags") {

            this.GlobalUsageExample = "{0}(false, false);{0}(false, true, false);{0}(true, true, false, true);{0}(3 < 10, 42 >= 50, true)";

            // Adds one overload per argument count from 2 to 8, each with that many bool
            // parameters and an int result. The examples are set once in GlobalUsageExample.
            for (int i = 2; i <= 8; i++) {

                Type[] types = new Type[i];
                for (int j = 0; j < i; j++)
                    types[j] = typeof(bool);

                AddOverload(null, bools => CountTrueBooleans(bools), typeof(int), types);

            }

        }

        private int CountTrueBooleans(params object[] bools) {

            int n = 0;
            // countFlags(true, true, false, true) counts 3. Each element is unboxed with a bool
            // cast, which throws for a non-bool.
            for (int i = 0; i < bools.Length; i++)
                if ((bool) bools[i])
                    n++;

            return n;
        }

    }

    public class ConditionalTernaryFunction : Function {

        public ConditionalTernaryFunction() : base("condition") {

            AddOverload<object, bool, object, object>((condition, a, b) => condition ? a : b, "{0}(3 < 5, 14, 27);{0}(3 > 5, 14, 27)");

        }

        public override bool TryPreProcess(List<Expression> functionParams, List<object> args, out object value) {
            
            value = null;

            // With a wrong argument count args stays empty. Once the condition is evaluated, args
            // keeps it even when false is returned for a non-bool.
            if (functionParams.Count != 3)
                return false;

            // evaluate condition
            args.Add(functionParams[0].GetValue());
            
            if (!(args[0] is bool))
                return false;

            // Only the chosen branch is evaluated: condition(3 < 5, 14, 27) gives 14 without
            // evaluating 27. The registered lambda instead receives both values already computed.
            value = (bool) args[0] ? functionParams[1].GetValue() : functionParams[2].GetValue();

            return true;
        }

    }

}
