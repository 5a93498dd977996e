/*
 * Registers the built-in operators with ExpressionParser: the three unary operators +, - and !,
 * and fourteen binary ones, each passed as a type argument to the matching static Add method. No
 * functions are registered here.
 */
namespace SYDENOR.ExpressionParsing {

    static public class CommonOperators {

        static public void AddOperators() {

            // unary
            ExpressionParser.AddUnaryOperator<IdentityOperator>();
            ExpressionParser.AddUnaryOperator<NegativeOperator>();
            ExpressionParser.AddUnaryOperator<LogicalNegationOperator>();

            // binary
            ExpressionParser.AddBinaryOperator<AddOperator>();
            ExpressionParser.AddBinaryOperator<SubOperator>();
            ExpressionParser.AddBinaryOperator<MultOperator>();
            ExpressionParser.AddBinaryOperator<DivOperator>();
            ExpressionParser.AddBinaryOperator<ModuloOperator>();
            ExpressionParser.AddBinaryOperator<EqualOperator>();
            ExpressionParser.AddBinaryOperator<DifferentOperator>();
            ExpressionParser.AddBinaryOperator<InfOperator>();
            ExpressionParser.AddBinaryOperator<InfOrEqualOperator>();
            ExpressionParser.AddBinaryOperator<SupOperator>();
            ExpressionParser.AddBinaryOperator<SupOrEqualOperator>();
            ExpressionParser.AddBinaryOperator<AndOperator>();
            ExpressionParser.AddBinaryOperator<OrOperator>();
            ExpressionParser.AddBinaryOperator<XorOperator>();

        }

    }

}
