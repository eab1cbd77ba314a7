/*
 * Holds the story's integer and string variables, saves them to and loads them from one JSON
 * object, and runs the script's `set` and `if` text against them. Assign and Compare both pass the
 * text through Tokenize first. ParseAssign then accepts exactly a name, an operator and an
 * operand, while ConditionReader reads comparisons joined by && and || by recursive descent. An
 * operand is an integer literal or a variable name, and names are looked up through Get. The
 * static IsAssignment and IsCondition run the same parsing without reading any variable, so
 * CommandParser can reject a bad line before the script runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuavoTo
{
    // The save data's story variables: integers set and tested by the script
    // (`set x += 1`, `if x >= 2 && y == 0`) and strings kept per character part
    // ("<character>.<part>", CharacterModule permanent_var).
    // A variable that was never set reads as 0.
    public class Expressions
    {
        /// <summary>
        /// Keys are the full name tokens, dots included. Assign writes here and Get reads from
        /// here.
        /// </summary>
        public Dictionary<string, int> Variables = new Dictionary<string, int>();
        public Dictionary<string, string> StringVariables = new Dictionary<string, string>();

        static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings();

        // {"variables":{"x":1},"strings":{"alice.style":"casual"}}
        public string ToJson()
        {
            var obj = new JObject();
            obj["variables"] = JObject.FromObject(Variables);
            obj["strings"] = JObject.FromObject(StringVariables);
            // Writes compact JSON with no indentation, and the dictionary keys become property
            // names unchanged.
            return obj.ToString(Formatting.None);
        }

        // Replaces the variables with those of json (ToJson's form). Empty or unreadable
        // json leaves no variables.
        public void FromJson(string json)
        {
            // Clearing first means every early return below leaves both dictionaries empty, not
            // holding the previous state.
            Variables.Clear();
            StringVariables.Clear();
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            JObject obj;
            try
            {
                // Reads any JSON value. Malformed text throws a Json.NET reader exception, which
                // derives from JsonException. A top-level array or scalar fails the `as JObject`
                // cast, gives null and returns below.
                obj = JsonConvert.DeserializeObject<JToken>(json, s_jsonSettings) as JObject;
            }
            catch (JsonException)
            {
                return;
            }
            if (obj == null)
            {
                return;
            }

            var variables = obj["variables"] as JObject;
            if (variables != null)
            {
                foreach (var p in variables.Properties())
                {
                    // Only JSON integers are kept: 1.5, "3" or true under "variables" are dropped
                    // without notice. The same holds for non-strings under "strings".
                    if (p.Value.Type == JTokenType.Integer)
                    {
                        // Json.NET stores integers as long, so the value is unboxed as long and
                        // then narrowed to int.
                        Variables[p.Name] = (int)(long)p.Value;
                    }
                }
            }
            var strings = obj["strings"] as JObject;
            if (strings != null)
            {
                foreach (var p in strings.Properties())
                {
                    if (p.Value.Type == JTokenType.String)
                    {
                        StringVariables[p.Name] = (string)p.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Because a missing name reads as 0, `x += 1` on a new variable stores 1.
        /// </summary>
        int Get(string name)
        {
            int value;
            return Variables.TryGetValue(name, out value) ? value : 0;
        }

        // `x = 3`, `x += 1`, `x -= y`. Anything else changes nothing.
        public void Assign(string expression)
        {
            string name, op, operand;
            if (!ParseAssign(expression, out name, out op, out operand))
            {
                return;
            }
            // The operand is read before the switch, so `x += x` with x = 2 reads 2 and stores 4.
            int value = Value(operand);
            switch (op)
            {
                case "=": Variables[name] = value; break;
                // unchecked makes overflow wrap around instead of throwing, even in a checked
                // build: int.MaxValue + 1 stores int.MinValue.
                case "+=": Variables[name] = unchecked(Get(name) + value); break;
                case "-=": Variables[name] = unchecked(Get(name) - value); break;
            }
        }

        // Comparisons `==, !=, <, <=, >, >=` between variables and integers, joined by
        // `&&` and `||` (&& binds tighter) and grouped with parentheses.
        // An expression that cannot be read is false.
        public bool Compare(string expression)
        {
            bool result;
            // Read returns false when the tokens are not one complete condition, and the && then
            // gives false whatever result holds.
            return new ConditionReader(Tokenize(expression), Get).Read(out result) && result;
        }

        internal static bool IsAssignment(string expression)
        {
            string name, op, operand;
            return ParseAssign(expression, out name, out op, out operand);
        }

        internal static bool IsCondition(string expression)
        {
            bool result;
            // The lookup returns 0 for every name, so only the shape is checked: `x == y` and `x >
            // 5` both pass whether or not they would hold.
            return new ConditionReader(Tokenize(expression), s => 0).Read(out result);
        }

        int Value(string operand)
        {
            int value;
            // A literal such as -3 is used first. Anything else is taken as a variable name, so `x
            // = y` copies y's current value, or 0.
            if (int.TryParse(operand, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return Get(operand);
        }

        static bool ParseAssign(string expression, out string name, out string op, out string operand)
        {
            name = op = operand = null;
            // Example: `x += -2` tokenizes to x, +=, -2 and passes. `x = 1 + 2` fails because a
            // lone + is no token, and `x = y z` fails on its count of four.
            var tokens = Tokenize(expression);
            if (tokens == null || tokens.Count != 3)
            {
                return false;
            }
            // The left side must be a name, so `3 = x` is rejected even though 3 would be a valid
            // operand.
            if (!IsName(tokens[0]) || (tokens[1] != "=" && tokens[1] != "+=" && tokens[1] != "-=") || !IsOperand(tokens[2]))
            {
                return false;
            }
            name = tokens[0];
            op = tokens[1];
            operand = tokens[2];
            return true;
        }

        static bool IsName(string token)
        {
            return token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_');
        }

        static bool IsOperand(string token)
        {
            int value;
            // An integer too long for int is neither a name nor a number here, so a term using it
            // is unreadable.
            return IsName(token) || int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The two-character operators come before '&lt;', '&gt;' and '=' so that `&lt;=` matches
        /// whole instead of as '&lt;' followed by '='.
        /// </summary>
        static readonly string[] s_operators = { "==", "!=", "<=", ">=", "&&", "||", "+=", "-=", "<", ">", "=", "(", ")" };

        // Names ([A-Za-z_][A-Za-z0-9_.]*), integers (with a leading '-' where an operand
        // is expected) and operators. Null on any other character.
        static List<string> Tokenize(string expression)
        {
            if (expression == null)
            {
                return null;
            }
            var tokens = new List<string>();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                if (char.IsWhiteSpace(c))
                {
                    ++i;
                    continue;
                }
                // A '-' can start a negative number only where an operand is expected: at the
                // start, or after an operator other than ')'. After a name, a number or ')' it
                // must belong to `-=`. So `x = -1` gives the token -1, while `x-1` is unreadable.
                bool operandExpected = tokens.Count == 0 || !IsOperand(tokens[tokens.Count - 1]) && tokens[tokens.Count - 1] != ")";
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    // Names may contain '.', so `alice.style` is one token.
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_' || expression[i] == '.'))
                    {
                        ++i;
                    }
                    tokens.Add(expression.Substring(start, i - start));
                    continue;
                }
                if (char.IsDigit(c) || (c == '-' && operandExpected && i + 1 < expression.Length && char.IsDigit(expression[i + 1])))
                {
                    int start = i;
                    ++i;
                    while (i < expression.Length && char.IsDigit(expression[i]))
                    {
                        ++i;
                    }
                    // A number followed directly by a letter or '_', as in `2x`, makes the whole
                    // expression unreadable instead of being split into 2 and x.
                    if (i < expression.Length && (char.IsLetter(expression[i]) || expression[i] == '_'))
                    {
                        return null;
                    }
                    tokens.Add(expression.Substring(start, i - start));
                    continue;
                }
                string op = null;
                foreach (var o in s_operators)
                {
                    if (string.CompareOrdinal(expression, i, o, 0, o.Length) == 0)
                    {
                        op = o;
                        break;
                    }
                }
                if (op == null)
                {
                    // Any other character, such as '+', '*' or a lone '!', makes the result null.
                    // Both callers treat null as unreadable.
                    return null;
                }
                tokens.Add(op);
                i += op.Length;
            }
            return tokens;
        }

        // or := and ('||' and)* ; and := term ('&&' term)* ;
        // term := '(' or ')' | operand cmp operand
        class ConditionReader
        {
            readonly List<string> m_tokens;
            readonly Func<string, int> m_value;
            int m_pos;

            public ConditionReader(List<string> tokens, Func<string, int> value)
            {
                m_tokens = tokens;
                m_value = value;
            }

            public bool Read(out bool result)
            {
                result = false;
                // An empty or blank expression, or a null token list from Tokenize, cannot be
                // read.
                if (m_tokens == null || m_tokens.Count == 0)
                {
                    return false;
                }
                // Tokens left over make the whole condition unreadable, for example `x == 1 y` or
                // `x == 1)`.
                return ReadOr(out result) && m_pos == m_tokens.Count;
            }

            string Peek()
            {
                return m_pos < m_tokens.Count ? m_tokens[m_pos] : null;
            }

            bool ReadOr(out bool result)
            {
                if (!ReadAnd(out result))
                {
                    return false;
                }
                // The right side is always parsed, even when the left is already true, because the
                // cursor must move past it and a malformed right side must still fail. With x = 3,
                // y = 1 and z = 1, `x >= 2 && y == 0 || z == 1` reads the && group as false, and
                // then `|| z == 1` makes it true.
                while (Peek() == "||")
                {
                    ++m_pos;
                    bool right;
                    if (!ReadAnd(out right))
                    {
                        return false;
                    }
                    result = result || right;
                }
                return true;
            }

            bool ReadAnd(out bool result)
            {
                if (!ReadTerm(out result))
                {
                    return false;
                }
                // The && chain is read below ||, so it binds tighter: `a || b && c` is read as a
                // || (b && c).
                while (Peek() == "&&")
                {
                    ++m_pos;
                    bool right;
                    if (!ReadTerm(out right))
                    {
                        return false;
                    }
                    result = result && right;
                }
                return true;
            }

            bool ReadTerm(out bool result)
            {
                result = false;
                // A group in parentheses recurses into ReadOr and must be closed, so `(x == 1`
                // fails.
                if (Peek() == "(")
                {
                    ++m_pos;
                    if (!ReadOr(out result) || Peek() != ")")
                    {
                        return false;
                    }
                    ++m_pos;
                    return true;
                }
                // A comparison needs three tokens left. A lone `x` or `x ==` fails here.
                if (m_pos + 3 > m_tokens.Count)
                {
                    return false;
                }
                string left = m_tokens[m_pos], op = m_tokens[m_pos + 1], right = m_tokens[m_pos + 2];
                if (!IsOperand(left) || !IsOperand(right))
                {
                    return false;
                }
                int l = Value(left), r = Value(right);
                switch (op)
                {
                    case "==": result = l == r; break;
                    case "!=": result = l != r; break;
                    case "<": result = l < r; break;
                    case "<=": result = l <= r; break;
                    case ">": result = l > r; break;
                    case ">=": result = l >= r; break;
                    // Assignment operators also land here, so `if x = 1` is unreadable.
                    default: return false;
                }
                m_pos += 3;
                return true;
            }

            int Value(string operand)
            {
                int value;
                if (int.TryParse(operand, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                {
                    return value;
                }
                return m_value(operand);
            }
        }
    }
}
