/*
 * Splits script instruction text into its command, condition and parameters by tracking
 * parenthesis depth one character at a time, and formats numbers with a maximum count of decimals.
 * The parsers stop at the ')' that brings depth back to zero, so any text after it is ignored.
 */
using System;
using System.Collections.Generic;

namespace Machinations.FromFlash.utils
{
    public static class StringUtils {
        public static string GetCommand(string command) {

            String result;
            int n = command.IndexOf('(');

            if (n >= 0) {
                result = command.Substring(0, n);
            }
            else {
                result = command;
            }
            return result;
        }

        /// <summary>
        /// Returns the prefix up to and including the ')' that closes the first '(', keeping any
        /// text before that '('. A ')' before any '(' ends it at once; with no closing ')' the
        /// whole string comes back.
        /// </summary>
        public static string GetCondition(string word)
        {
            int c = 0;
            int depth = 0;
            string res = "";

            while (c < word.Length)
            {
                char ch = word[c];
                switch (ch)
                {
                    case '(':
                        depth++;                        
                        break;
                    case ')':
                        depth--;
                        if (depth <= 0)
                        {
                            res = res + ch.ToString();
                            return res;
                        }
                        break;
                }
                c++;
                res = res + ch.ToString();
            }

            return res;
        }

        /// <summary>
        /// Splits on commas at depth 1, dropping the outer parentheses but keeping nested ones:
        /// "(A, f(b,c))" gives "A" and " f(b,c)". Characters marked '\r' are skipped, so a carriage
        /// return already in the text is dropped as well. Without a closing ')' the last parameter
        /// is not added.
        /// </summary>
        public static List<string> GetParameters(string word) {

            int c = 0;
            int depth = 0;
            List<string> res = new List<string>();
            string parameter = "";
            
            while (c < word.Length) {
                char ch = word[c];
                switch (ch) {
                    case '(':
                        //opening depth
                        depth++;
                        if (depth == 1) {
                            ch = '\r';
                        }
                        break;

                    //Check for commas at depth 1
                    case ',':
                        if (depth == 1) {
                            res.Add(parameter);
                            parameter = "";
                            ch = '\r';
                        }
                        break;


                    //check for closing depth
                    case ')':
                        depth--;
                        if (depth <= 0) {
                            res.Add(parameter);
                            return res;
                        }
                        break;
                }
                c++;
                if (ch != '\r') parameter = parameter + ch;
            }
            return res;
        }

        /// <summary>
        /// Rounds down rather than to nearest: 3.14159 with 2 digits gives floor(314.159)/100 =
        /// 3.14, and -1.234 gives -1.24. The string is then cut to at most maxDigits after '.' when
        /// the division leaves a longer decimal text.
        /// </summary>
        public static String FloatToStringMaxPrecision(double v, int maxDigits) {
            double rounder = Math.Pow(10, maxDigits);
            double truncated = Math.Floor(v * rounder)/rounder;
            string s = truncated.ToString();

            int dotIndex = s.IndexOf('.');
            if (dotIndex >= 0 && dotIndex < s.Length - (maxDigits + 1)) {
                s = s.Substring(0, dotIndex + maxDigits + 1);
            }

            return s;
        }

        public static string SafeSubstring(this string s, int startIndex, int length)
        {
            // Returns null when the range runs past the string end.
            if (startIndex + length > s.Length)
            {
                return null;
            }
            else return s.Substring(startIndex, length);
            
        }
    }
}
