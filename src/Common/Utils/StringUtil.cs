/*
 * String helpers built around IncrementAlphanumString, which advances the last run of digits or
 * letters in a label and hands letter runs to IncrementStringOfCapitalLetters for column-style
 * carrying. The remaining methods are small standalone helpers for spacing, capitalisation,
 * substring search and building strings from chars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalveZo.Common.Utils
{
    public static class StringUtil
    {
        public static string IncrementAlphanumString(string stringToIncriment)
        {
            if (string.IsNullOrEmpty(stringToIncriment)) { return ""; }

            // After the splitting below, incrimentedString holds the untouched prefix,
            // nonNumString holds the last run of digits or letters to advance, and numberString
            // holds any trailing non-alphanumeric suffix; the result joins them in that order.
            string incrimentedString = "";
            string numberString = "";
            string nonNumString = stringToIncriment;
            bool stringEndsWithNumber = Char.IsDigit(stringToIncriment.Last());
            bool stringEndsWithLetter = Char.IsLetter(stringToIncriment.Last());

            //This moves a trailing sequence of non-alphanumeric characters at end of string into numberString
            if (!stringEndsWithNumber && !stringEndsWithLetter)
            {
                // For "Item-z!" the scan stops at 'z', moves "!" into numberString and leaves
                // "Item-z" to split; a string with no digit or letter at all throws.
                for (int i = stringToIncriment.Length - 1; i >= 0; i--)
                {
                    if (Char.IsDigit(stringToIncriment[i]) || Char.IsLetter(stringToIncriment[i]))
                    {
                        numberString = stringToIncriment.Substring(i + 1);
                        stringToIncriment = stringToIncriment.Substring(0, i + 1);
                        stringEndsWithNumber = Char.IsDigit(stringToIncriment.Last());
                        stringEndsWithLetter = Char.IsLetter(stringToIncriment.Last());
                        break;
                    }
                }
                if (numberString.Length == 0) { throw new ArgumentException("Given string contains no alphanumeric charecters, and therefore cannot be incrimented", "stringToIncriment"); }
            }

            //This splits the string between incrimentedString and nonNumString at the start of the last run of digits or letters
            for (int i = stringToIncriment.Length - 1; i >= 0; i--)
            {
                // Scanning backward, the run ends at the first character whose kind differs from
                // the last character's, so "A9" splits into "A" and "9" and "Item-z" into "Item-"
                // and "z".
                if ((stringEndsWithNumber && !Char.IsDigit(stringToIncriment[i])) ||
                    (stringEndsWithLetter && !Char.IsLetter(stringToIncriment[i])))
                {
                    nonNumString = stringToIncriment.Substring(i + 1);
                    incrimentedString = stringToIncriment.Substring(0, i + 1);
                    break;
                }
                else if (i == 0)
                {
                    // When the whole string is a single run, as in "99", all of it goes into
                    // nonNumString and the prefix stays empty.
                    nonNumString = stringToIncriment;
                }
            }

            //This incriments the numeric part of the string by one
            if (stringEndsWithNumber)
            {
                // A digit run too large for Int32 makes Int32.Parse throw an OverflowException.
                string incrimentedNum = ((Int32.Parse(nonNumString)) + 1).ToString();
                // Leading zeros are restored so the width is kept: "007" becomes 8 and is padded
                // back to "008", while "99" simply grows to "100".
                if (incrimentedNum.Length < nonNumString.Length)
                {
                    int dif = nonNumString.Length - incrimentedNum.Length;
                    for (int j = 0; j < dif; j++)
                    {
                        incrimentedNum = "0" + incrimentedNum;
                    }
                }
                nonNumString = incrimentedNum;
            }
            else
            {
                //This incriments the letter part of the string by one
                bool isLetterCaps = Char.IsLower(nonNumString.Last());
                // The run is uppercased for incrementing, and the case of its last letter decides
                // the case of the whole result: "z" becomes "AA" and is lowered to "aa", while
                // "aB" becomes "AC".
                nonNumString = IncrementStringOfCapitalLetters(nonNumString.ToUpper());
                if (isLetterCaps)
                {
                    nonNumString = nonNumString.ToLower();
                }

            }

            // "Item-z!" therefore comes back as "Item-aa!".
            return (incrimentedString + nonNumString + numberString);
        }

        public static bool DoesStringHaveAnyAlphanumChars(string stringToCheck)
        {
            foreach (char c in stringToCheck)
            {
                // Only ASCII letters and digits count here, unlike the Char.IsLetter and
                // Char.IsDigit checks above, which also accept other Unicode letters and digits.
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    return true;
                }
            }
            return false;
        }

        public static string IncrementStringOfCapitalLetters(string stringOfCapitalLettersToIncriment)
        {
            foreach (char c in stringOfCapitalLettersToIncriment)
            {
                // An empty string passes this loop but then throws from Last().
                if (Char.IsLetter(c) == false || Char.IsUpper(c) == false) { throw new ArgumentException("Input must be string consisting of only capital letters A-Z", "stringOfCapitalLettersToIncriment"); }
            }

            //Special case where last letter in string is Z
            if (stringOfCapitalLettersToIncriment.Last() == 'Z')
            {
                //Convert string to char list
                List<char> charList = new List<char>();
                foreach (char c in stringOfCapitalLettersToIncriment)
                { charList.Add(c); }

                //Loop through list backwards and find first char that is not "Z", then increment it by 1
                for (int i = charList.Count - 1; i >= 0; i--)
                {
                    // Trailing Zs roll over to A and carry into the nearest non-Z on their left,
                    // so "AZ" becomes "BA".
                    if (charList[i] != 'Z')
                    {
                        charList[i]++;
                        break;
                    }
                    else
                    {
                        charList[i] = 'A';
                        // When every letter is Z, the carry runs past the front and an extra A is
                        // prepended, so "ZZ" becomes "AAA".
                        if (i == 0) //iterate earlier to A and insert if gets to beginning of string
                        {
                            charList.Insert(0, 'A');
                        }
                    }
                }

                //Convert char list into string
                string incrimentedString = "";
                foreach (char c in charList)
                {
                    incrimentedString += c.ToString();
                }

                return incrimentedString;
            }

            //If the string doesn't end in Z then increment the last letter in string by 1
            else
            {
                // With no trailing Z there is no carry, so only the last character's code goes up
                // by one: "AB" becomes "AC".
                char incrimentedLetter = (char)(Convert.ToUInt16(stringOfCapitalLettersToIncriment.Last()) + 1);
                return stringOfCapitalLettersToIncriment.Remove(stringOfCapitalLettersToIncriment.Length - 1) + incrimentedLetter.ToString();
            }
        }

        public static string StringBuilderChars(this IEnumerable<char> charSequence)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in charSequence)
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string DoubleLineBreak()
        {
            return Environment.NewLine + Environment.NewLine;
        }

        public static string AddSpacesToSentence(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "";
            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                // A space goes before each uppercase letter that is not already preceded by a
                // space, so "HelloWorld" becomes "Hello World" and "ABC" becomes "A B C".
                if (char.IsUpper(text[i]) && text[i - 1] != ' ')
                    newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }

        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                // Only the first character changes, and it is uppercased with the current culture.
                default: return input[0].ToString().ToUpper() + input.Substring(1);
            }
        }

        /// <summary>
        ///  Determines whether this string instance contains any of the specified values.
        /// <param name="values">The strings to look for.</param>
        /// </summary>
        public static bool ContainsAny(this string @this, params string[] values)
        {
            foreach (string letter in values)
            {
                // An empty string among values always counts as found, because IndexOf returns 0
                // for it.
                if (@this.IndexOf(letter) != -1)
                    return true;
            }
            return false;
        }
    }
}
