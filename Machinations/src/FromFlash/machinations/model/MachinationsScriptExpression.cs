/*
 * Compiles a script condition into a postfix token list and evaluates that list to a double, with
 * 1 and 0 standing for true and false. ToPostFix strips spaces, splits the text into operator runs
 * and operand runs, and folds unary minus. It then runs a shunting-yard pass in which GotOperator
 * and GotParenthesis share the static m_postFix and m_stack with it. The returned list is the
 * static field's object, but each call assigns a fresh list, so a later call leaves an earlier
 * result unchanged. Evaluate walks the postfix with a stack of doubles and asks the instruction
 * for any token that is neither a number nor a known operator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Machinations.FromFlash.machinations.model
{
    /// <summary>
    /// Parses script conditions with logical, bitwise, comparison and arithmetic operators.
    /// Variable names are resolved through APInstruction.GetVariable. The static parse state means
    /// calls must not overlap.
    /// </summary>
    public class MachinationsScriptExpression
    {
        /// <summary>
        /// Any character outside this set, such as letters, digits, '.', '_' or a tab, belongs to
        /// an operand run. '=' and '!' are listed so that "==" and "!=" form operator runs.
        /// </summary>
        private const string Operators = "()-+*/%&|^=!><";
        private const string Operands = "0123456789.";
        private static List<string> m_postFix;
        private static Stack<string> m_stack;

        private static bool IsOperand(string s)
        {
            return s.Length == 1 && Operands.IndexOf(s.First()) >= 0;
        }

        private static bool IsOperator(string s)
        {
            // Only the first character is checked, so "&&" or "<=" count as operators; an empty
            // string makes First throw.
            return (Operators.IndexOf(s.First()) >= 0);
        }

        /// <summary>
        /// Example: "hp &gt;= 10 &amp;&amp; x != 0" gives the tokens hp, &gt;=, 10, &amp;&amp;, x,
        /// !=, 0 and the postfix hp 10 &gt;= x 0 != &amp;&amp;. The &amp;&amp; (2) pops &gt;= (7),
        /// but != (6) stacks above &amp;&amp;.
        /// </summary>
        public static List<string> ToPostFix(string word)
        {
            var list = new List<string>();
            m_postFix = new List<string>();
            m_stack = new Stack<string>();

            while (word.IndexOf(' ') >= 0) word = word.Replace(" ", "");

            // The first character decides the token kind. Runs of operator characters form one
            // token, so "<=" and "&&" stay whole. An operand runs until the next operator
            // character, so names like "hp2" are one token.
            while (word.Length > 0)
            {
                var k = 0;
                char c;
                string actual = "";
                // tokenKind is 0 until the first character is seen, then 1 for an operator run or
                // -1 for an operand run.
                int tokenKind = 0;
                for (; k < word.Length; k++)
                {
                    c = word[k];
                    if (tokenKind == 0)
                    {
                        if (IsOperator(c.ToString()))
                        {
                            tokenKind = 1;
                        }
                        else
                        {
                            tokenKind = -1;
                        }
                    }
                    if (tokenKind == 1)
                    {
                        //operator
                        if ((c == '-' || c == '(' || c == ')') && k > 0) break;
                        // Example: "<=-3" yields "<=", then "-" (a minus after the first character
                        // ends a run), then "3", where the run ends because '3' is not an
                        // operator.
                        if (!IsOperator(c.ToString())) break;
                    }
                    else if (tokenKind == -1)
                    {
                        //operand - being a operand will break when the new character is an operator.
                        if (IsOperator(c.ToString())) break;
                    }
                    actual += c.ToString();
                    
                    // Parentheses are always single-character tokens, so "((" becomes two.
                    if (c == ')' || c == '(') break;
                }
                if (tokenKind == 1)
                {
                    //operator
                    list.Add(actual);
                }
                else if (tokenKind == -1)
                {
                    //operand
                    list.Add(actual);
                }
                // Every token takes at least its first character, so word always shrinks and the
                // loop ends.
                word = word.Substring(actual.Length);
            }

            // Unary minus is detected with IsOperator on the previous token, which checks only its
            // first character, so a minus after "(", "<=" or "&&" is unary too. A minus as the
            // last token makes list[i + 1] throw ArgumentOutOfRangeException.
            var i = 0;
            while (i < list.Count)
            {
                if (list[i] == "-")
                {
                    // A minus at the start or after an operator other than ")" is unary. It is
                    // folded into a following number. Before anything else it becomes (-1 * ...)
                    // around the next name or group, e.g. "a/-x" turns into a, /, (, -1, *, x, ).
                    if (i == 0 || (IsOperator(list[i - 1]) && list[i - 1] != ")"))
                    {
                        double d;
                        if (double.TryParse(list[i + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                        {
                            list[i + 1] = (d * -1).ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Example: "-(a+b)*c" becomes -, (, -1, *, (, a, +, b, ), ), *, c
                            // before the minus is removed, so the whole group is negated before *c
                            // applies.
                            MachinationsRegisterExpression.NegateNext(list, i);
                        }
                        list.RemoveAt(i);
                        // continue re-examines the same index, which now holds the folded number
                        // or the inserted "(" instead of the removed minus.
                        continue;
                    }
                }
                i++;
            }

            // Operands go straight to m_postFix, while operators wait on m_stack until one of
            // lower or equal precedence arrives or the input ends.
            while (list.Count > 0)
            {
                // Trim drops leading and trailing whitespace such as tabs, so a token still
                // matches its operator case.
                var item = list[0]?.Trim();
                switch (item)
                {
                    case "||":
                        GotOperator(item, 1);
                        break;
                    case "&&":
                        GotOperator(item, 2);
                        break;
                    case "|":
                        GotOperator(item, 3);
                        break;
                    case "^":
                        // ^ has precedence 10, above * / %, and equal precedence pops, so 2^3^2
                        // evaluates as (2^3)^2 = 64.
                        GotOperator(item, 10);
                        break;
                    case "&":
                        // & (5) sits below the comparisons (6 and 7), so "a & b == c" groups as a
                        // & (b == c).
                        GotOperator(item, 5);
                        break;
                    case "==":
                    case "!=":
                        GotOperator(item, 6);
                        break;
                    case "<":
                    case ">":
                    case "<=":
                    case ">=":
                        GotOperator(item, 7);
                        break;
                    case "-":
                    case "+":
                        GotOperator(item, 8);
                        break;
                    case "%":
                    case "/":
                    case "*":
                        GotOperator(item, 9);
                        break;
                    case "(":
                        m_stack.Push(item);
                        break;
                    case ")":
                        GotParenthesis();
                        break;
                    // Any token not in the table, including variable names, goes straight to the
                    // output.
                    default:
                        if (!string.IsNullOrEmpty(item))
                        {
                            m_postFix.Add(item);
                        }
                        else
                        {
                            // A token that is empty after trimming is emitted in its untrimmed
                            // form.
                            m_postFix.Add(list[0]);
                        }
                        break;
                }
                list.RemoveAt(0);
            }
            while (m_stack.Count > 0)
            {
                m_postFix.Add(m_stack.Pop());
            }

            return m_postFix;
        }

        /// <summary>
        /// Pops and emits stacked operators whose precedence is at least the incoming one, stopping
        /// at "(", which stays for GotParenthesis. It then stacks the incoming operator.
        /// </summary>
        private static void GotOperator(string opThis, int precedence)
        {
            while (m_stack.Count > 0)
            {
                var op = m_stack.Pop();
                if (op == "(")
                {
                    m_stack.Push(op);
                    break;
                }
                // Only table operators and "(" are ever pushed onto m_stack, so every popped
                // operator matches one of these cases.
                int opPrecedence = 0;
                switch (op)
                {
                    case "||":
                        opPrecedence = 1;
                        break;
                    case "&&":
                        opPrecedence = 2;
                        break;
                    case "|":
                        opPrecedence = 3;
                        break;
                    case "^":
                        opPrecedence = 10;
                        break;
                    case "&":
                        opPrecedence = 5;
                        break;
                    case "==":
                    case "!=":
                        opPrecedence = 6;
                        break;
                    case "<":
                    case ">":
                    case "<=":
                    case ">=":
                        opPrecedence = 7;
                        break;
                    case "-":
                    case "+":
                        opPrecedence = 8;
                        break;
                    case "%":
                    case "/":
                    case "*":
                        opPrecedence = 9;
                        break;
                }
                if (opPrecedence < precedence)
                {
                    m_stack.Push(op);
                    break;
                }
                m_postFix.Add(op);
            }
            m_stack.Push(opThis);
        }

        /// <summary>
        /// Emits operators down to the nearest "(", which is discarded and never reaches the
        /// output. Without a "(" the whole stack is emptied into the output.
        /// </summary>
        private static void GotParenthesis()
        {
            while (m_stack.Count > 0)
            {
                var s = m_stack.Pop();
                if (s == "(")
                {
                    break;
                }
                m_postFix.Add(s);
            }
        }

        /// <summary>
        /// Example: if GetVariable returns 12 for hp and 0 for x, the postfix hp 10 &gt;= x 0 !=
        /// &amp;&amp; gives 1 for 12 &gt;= 10, 0 for 0 != 0, and 0 for 1 &amp;&amp; 0.
        /// </summary>
        public static double Evaluate(List<string> postFix, APInstruction instruction)
        {
            Stack<double> stack = new Stack<double>();
            int i = 0;
            for (; i < postFix.Count; i++)
            {
                double d;
                // Numbers use the invariant culture, and NumberStyles.Any also accepts thousands
                // separators and currency symbols.
                if (double.TryParse(postFix[i], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    stack.Push(d);
                }
                else
                {
                    // Up to two values are popped before the token is known. A variable pushes
                    // them back in their original order, with its value on top.
                    int numParams = stack.Count;
                    var right = numParams > 0 ? stack.Pop() : 0;
                    // With one value on the stack, left is 0, so the postfix 5 + (from "+5") gives
                    // 5.
                    var left = numParams > 1 ? stack.Pop() : 0;
                    double result;
                    switch (postFix[i])
                    {
                        case "||":
                            // Logical operators treat values above 0 as true and return 1 or 0.
                            result = (left > 0 || right > 0) ? 1 : 0;
                            break;
                        case "&&":
                            result = (left > 0 && right > 0) ? 1 : 0;
                            break;
                        case "|":
                            // Bitwise operators truncate to long, so 5.9 | 2 gives 7.
                            result = ((long)left | (long)right);
                            break;
                        case "^":
                            // ^ raises left to the power right, for example 2^10 gives 1024; it is
                            // not exclusive or.
                            result = Math.Pow(left, right);
                            break;
                        case "&":
                            result = ((long)left & (long)right);
                            break;
                        case "==":
                            // Equality uses a 0.00001 tolerance, so 0.1+0.2 == 0.3 gives 1.
                            result = Math.Abs(left - right) < 0.00001 ? 1 : 0;
                            break;
                        case "!=":
                            result = Math.Abs(left - right) > 0.00001 ? 1 : 0;
                            break;
                        case "<":
                            result = (left < right) ? 1 : 0; 
                            break;
                        case ">":
                            result = (left > right) ? 1 : 0; 
                            break;
                        case "<=":
                            result = (left <= right) ? 1 : 0; 
                            break;
                        case ">=":
                            result = (left >= right) ? 1 : 0; 
                            break;
                        case "+":
                            result = (left + right); 
                            break;
                        case "-":
                            result = (left - right);
                            break;
                        case "*":
                            result = (left * right);
                            break;
                        case "/":
                            // Division or remainder by zero follows double rules and gives
                            // infinity or NaN instead of throwing.
                            result = (left / right);
                            break;
                        case "%":
                            result = (left % right);
                            break;
                        default:
                            // Tokens that are neither numbers nor table operators, including lone
                            // "=" or "!" runs, are passed to GetVariable.
                            result = instruction.GetVariable(postFix[i]);
                            if (numParams > 1)
                                stack.Push(left);
                            if (numParams > 0)
                                stack.Push(right);
                            break;
                    }
                    stack.Push(result);
                }
            }
            // An empty postfix list makes Pop throw InvalidOperationException.
            return stack.Pop();
        }
    }
}
