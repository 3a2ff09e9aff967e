/*
 * Turns a register formula into postfix tokens and evaluates them with variable values and dice
 * rolls. ToPostFix tokenizes the text and rewrites unary minus and bare dice. It then runs a
 * shunting-yard pass through GotOperator and GotParenthesis, which share the static m_postFix and
 * m_stack that each ToPostFix call replaces. Evaluate runs the returned list on a value stack,
 * reading letter a from values[0], b from values[1], and so on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Machinations.FromFlash.machinations.model
{
	public class MachinationsRegisterExpression
	{
		/// <summary>
		/// Any run of these characters is one number token, e.g. "12.5".
		/// </summary>
		private const string Operands = "0123456789.";

		/// <summary>
		/// Only a to w are variables. ToPostFix drops characters that are in neither set, such as
		/// spaces.
		/// </summary>
		private const string Variables = "abcdefghijklmnopqrstuvw";
		private const string Operators = "()-+*/%D";
		private static List<string> m_postFix;
		private static Stack<string> m_stack;

		private static bool IsOperand(string s)
		{
			return s.Length == 1 && Operands.IndexOf(s.First()) >= 0;
		}

		public static bool IsVariable(string s)
		{
			return s.Length == 1 && Variables.IndexOf(s.First()) >= 0;
		}

		private static bool IsOperator(string s)
		{
			return s.Length == 1 && Operators.IndexOf(s.First()) >= 0;
		}

		public static List<string> ToPostFix(string word)
		{
			var list = new List<string>();
			m_postFix = new List<string>();
			m_stack = new Stack<string>();

			// Each pass takes the longest leading run of number characters, or else one character.
			// A variable after a number or another variable gets a "*" in front, e.g. "2ab" gives
			// 2, *, a, *, b; after ")" no "*" is added.
			while (word.Length > 0)
			{
				var k = 0;
				var c = '\r';
				var actual = "";
				for (; k < word.Length; k++)
				{
					c = word.ElementAt(k);
					if (!IsOperand(c.ToString()))
					{
						break;
					}
					actual += c.ToString();
				}
				if (actual.Length == 0)
				{
					if (IsOperator(c.ToString())) list.Add(c.ToString());
					if (IsVariable(c.ToString()))
					{
						if (list.Count > 0)
						{
							if (!IsOperator(list[list.Count - 1]))
							{
								list.Add("*");
							}
						}
						list.Add(c.ToString());
					}
					word = word.Substring(1);
				}
				else
				{
					list.Add(actual);
					word = word.Substring(actual.Length);
				}
			}

			var i = 0;
			while (i < list.Count)
			{
				if (list[i] == "-")
				{
					// A minus at the start or after an operator other than ")" is folded into the
					// following number, e.g. 3*-2 becomes 3, *, -2. Before a letter or a group it
					// becomes (-1 * ...), e.g. b/-a becomes b, /, (, -1, *, a, ).
					if (i == 0 || (IsOperator(list[i - 1]) && list[i - 1] != ")"))
					{
						double d;
						if (double.TryParse(list[i+1], NumberStyles.Number, CultureInfo.InvariantCulture, out d))
						{
							list[i+1] = (d*-1).ToString(CultureInfo.InvariantCulture);
						}
						else if (IsVariable(list[i+1]) || list[i+1] == "(")
						{
							NegateNext(list, i);
						}
						list.RemoveAt(i);
						continue;
					}
				}
				if (list[i] == "D")
				{
					// A bare D rolls one die: "D6" becomes 1 D 6, while "(1+1)D6" keeps its count.
					// Adding 2 to i skips both the inserted 1 and the D.
					if (i == 0 || (IsOperator(list[i - 1]) && list[i - 1] != ")"))
					{
						list.Insert(i, "1");
						i+=2;
						continue;
					}
				}
				i++;
			}

			// Numbers and variables go straight to the output, while operators wait on the stack
			// by precedence, with + and - lowest and D highest. Whatever remains is emitted at the
			// end, e.g. "1+2*3" gives 1 2 3 * +.
			while (list.Count > 0)
			{
                switch (list[0])
				{
                    case "-":
					case "+":
						GotOperator(list[0], 1);
						break;
					case "/":
					case "*":
					case "%":
						GotOperator(list[0], 2);
						break;
                    case "D":
                        GotOperator(list[0], 3);
						break;
                    case "(":
						m_stack.Push(list[0]);
						break;
                    case ")":
						GotParenthesis();
						break;
                    default:
						m_postFix.Add(list[0]);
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
		/// Wraps the token after the minus at index, or the group it opens, as (-1 * ...), so the
		/// sign binds before any operator in front of the minus.
		/// </summary>
		internal static void NegateNext(List<string> list, int index)
		{
			// A plain token ends the scan at once, and a group ends it at its matching ")". E.g.
			// -, (, a, +, b, ) becomes -, (, -1, *, (, a, +, b, ), ), and the caller then removes
			// the minus.
			int end = index + 1;
			for (int depth = 0; end < list.Count; end++)
			{
				if (list[end] == "(") depth++;
				else if (list[end] == ")") depth--;
				if (depth == 0) break;
			}
			list.Insert(end + 1, ")");
			list.InsertRange(index + 1, new[] { "(", "-1", "*" });
		}

		private static void GotOperator(string opThis, int precedence)
		{
			// Equal or higher precedence is popped to the output, so equal levels associate left,
			// e.g. "a-b-c" gives a b - c -. An open parenthesis stops the popping.
			while (m_stack.Count > 0)
			{
				var op = m_stack.Pop();
				if (op == "(")
				{
					m_stack.Push(op);
					break;
				}
				int opPrecedence;
                switch (op)
                {
                    case "-":
                    case "+":
				        opPrecedence = 1;
				        break;
                    case "D":
                        opPrecedence = 3;
                        break;
                    default:
				        opPrecedence = 2;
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

		private static void GotParenthesis()
		{
			// Emits operators up to the matching "(", which is dropped; with no "(" the whole
			// stack is emptied.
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

		public static double Evaluate(List<string> postFix, List<string> values)
		{
			Stack<double> stack = new Stack<double>();
			// Variable values are parsed with the invariant culture, and letters beyond the values
			// list give 0. Operators use 0 for any missing operand. The final Pop throws on an
			// empty list.
			for (int i = 0; i < postFix.Count; i++)
			{
				double d;
				if (double.TryParse(postFix[i], NumberStyles.Number, CultureInfo.InvariantCulture, out d))
				{
					stack.Push(d);
				}
				else
				{
                    if (IsVariable(postFix[i]))
					{
						int index = postFix[i][0] - 'a';
						if (index >= 0 && index < values.Count)
						{
                            stack.Push(double.Parse(values[index], NumberStyles.Number, CultureInfo.InvariantCulture));
						}
						else
						{
                            stack.Push(0);
						}
					}
					else
					{   
                        var right = stack.Count > 0 ? stack.Pop() : 0;
                        var left = stack.Count > 0 ? stack.Pop() : 0;
                        switch (postFix[i])
						{
							case "+":
								stack.Push(left + right);
								break;
							case "-":
                                stack.Push(left - right);
                            break;
							case "*":
                                stack.Push(left * right);
                            break;
							case "/":
                                stack.Push(left / right);
                            break;
                            case "%":
                                stack.Push(left % right);
                            break;  
                            // Rolls left dice of right sides, each adding 1 + floor(NextDouble() *
                            // right). A count of 1.5 rolls twice because j counts up from 0.
                            case "D":
                                var sum = 0.0;
                                for (int j = 0; j < left; j++)
                                {
                                    sum += 1 + Math.Floor(RandomUtils.NextDouble()*right);    
                                }
                            stack.Push(sum);
                            break; 
                            default:
                            stack.Push(0);
                            break;
                        }
                    }
                }
			}
			return stack.Pop();
        }
	}
}
