/*
 * Turns a story script into a flat command list in one pass over its lines. Parse cleans each line
 * and hands it to a new Reader. ReadLine chooses a form by the first character or the first word
 * and appends commands through Add, which is where every id is given. Reader keeps a stack of open
 * if and choice blocks. elif, option and the end lines attach to the innermost block, and an end
 * line links the block's members to its end command and pops the block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuavoTo.V1
{
    // Reads a story script into the flat command list CommandThreadV1 runs.
    //
    // One line gives one command (`if` gives two); ids run 1..N in order; lines are
    // trimmed, blank lines and lines starting with `#` are skipped.
    //   Name: text               ContentCommand (NickName "Name")
    //   : text                   ContentCommand for the narrator (text may look like any other form)
    //   text                     narrator text: any line that is none of the forms here
    //   func(a, b, key:value)    FuncCommand
    //   @name func(args)         CharacterCommand (Name, FuncName, Args); `@name func` has no args
    //   wait 1.5 | wait input | wait 1.5 input    WaitCommand
    //   clear                    ClearCommand
    //   purchase key             PurchaseCommand
    //   set <assignment>         SetExpressionCommand (`x = 3`, `x += 1`, `x -= 1`)
    //   if <condition>           ConditionStartCommand, then its first ConditionCommand
    //   elif <condition>         ConditionCommand
    //   endif [clear]            ConditionEndCommand
    //   choice [objects]         ChoiceStartCommand (useObjects)
    //   option <text>            ChoiceCommand; must follow `choice` directly or end a branch
    //   retry                    ChoiceRestartCommand of the innermost open choice
    //   endchoice [clear]        ChoiceEndCommand
    // Arguments are split at commas outside double quotes and parentheses and trimmed;
    // double quotes group text (commas included) and are removed (\" and \\ escape).
    // A line whose first word is one of the lower-case keywords above must have that
    // keyword's form. Parse gives null when a line cannot be read, a block is left open
    // or closed by the wrong end, or an expression cannot be read.
    public static class CommandParser
    {
        public static List<Command> Parse(string text)
        {
            if (text == null)
            {
                return null;
            }

            var parser = new Reader();
            // Splits on CRLF, LF or a lone CR, so a script gives the same lines with any of those
            // endings.
            string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None);
            foreach (string raw in lines)
            {
                // Removes a U+FEFF byte order mark, which can sit at the start of the first line,
                // then trims again in case it hid spaces.
                string line = raw.Trim().TrimStart('\uFEFF').Trim();
                // This check comes after trimming, so an indented `#` line is skipped too.
                // Narrator text that starts with '#' needs the leading ':' form.
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                if (!parser.ReadLine(line))
                {
                    return null;
                }
            }
            if (parser.blocks.Count > 0)
            {
                return null;
            }
            return parser.commands;
        }

        class Reader
        {
            /// <summary>
            /// Position i holds the command with id i + 1. CommandThread.GetCommand depends on this
            /// to find a command by index before it falls back to a search.
            /// </summary>
            public List<Command> commands = new List<Command>();
            // open ConditionStartCommand / ChoiceStartCommand, innermost last
            public List<CommandV1> blocks = new List<CommandV1>();

            CommandV1 Top { get { return blocks.Count > 0 ? blocks[blocks.Count - 1] : null; } }

            /// <summary>
            /// Every command enters the list through here, so ids stay consecutive from 1. Example:
            /// `choice` followed by a narrator line fails, because the open choice has no options
            /// yet and the new command is not a ChoiceCommand.
            /// </summary>
            bool Add(CommandV1 command)
            {
                // a choice's answers come right after it: nothing could run in between
                var choice = Top as ChoiceStartCommand;
                if (choice != null && choice.choices.Count == 0 && !(command is ChoiceCommand))
                {
                    return false;
                }
                command.Id = commands.Count + 1;
                commands.Add(command);
                return true;
            }

            public bool ReadLine(string line)
            {
                // '@' and ':' are tested before the keywords, so `@wait smile` is a character call
                // and `: wait 1` is narrator text.
                if (line[0] == '@')
                {
                    return ReadCharacter(line.Substring(1));
                }
                if (line[0] == ':')
                {
                    return Add(new ContentCommand { NickName = string.Empty, Text = line.Substring(1).Trim() });
                }

                string word = line;
                string rest = string.Empty;
                // The first word ends at the first whitespace. With no whitespace the whole line
                // is the word and rest is empty, so `clear` alone matches below.
                for (int i = 0; i < line.Length; ++i)
                {
                    if (char.IsWhiteSpace(line[i]))
                    {
                        word = line.Substring(0, i);
                        rest = line.Substring(i + 1).Trim();
                        break;
                    }
                }

                // Matching is on the whole first word and is case-sensitive. `Wait 1` and
                // `waiting` fall through to the call, speaker and narrator forms.
                switch (word)
                {
                    case "wait":
                        return ReadWait(rest);

                    case "clear":
                        return rest.Length == 0 && Add(new ClearCommand());

                    case "purchase":
                        return rest.Length > 0 && Add(new PurchaseCommand { key = rest });

                    case "set":
                        // The assignment is checked now, so a bad `set` line rejects the whole
                        // script before it runs. The text is stored as written.
                        return Expressions.IsAssignment(rest) && Add(new SetExpressionCommand { Expression = rest });

                    case "if":
                        {
                            // Both commands are added before the block is pushed, so an `if` read
                            // as id 5 gives the start id 5 and its first condition id 6.
                            if (!Expressions.IsCondition(rest))
                            {
                                return false;
                            }
                            var start = new ConditionStartCommand();
                            var condition = new ConditionCommand { Expression = rest };
                            start.conditions.Add(condition);
                            if (!Add(start) || !Add(condition))
                            {
                                return false;
                            }
                            blocks.Add(start);
                            return true;
                        }

                    case "elif":
                        {
                            // Only the innermost block counts: an elif inside an unclosed choice
                            // fails even when an if is open around that choice.
                            var start = Top as ConditionStartCommand;
                            if (start == null || !Expressions.IsCondition(rest))
                            {
                                return false;
                            }
                            var condition = new ConditionCommand { Expression = rest };
                            start.conditions.Add(condition);
                            return Add(condition);
                        }

                    case "endif":
                        {
                            var start = Top as ConditionStartCommand;
                            if (start == null || (rest.Length > 0 && rest != "clear"))
                            {
                                return false;
                            }
                            var end = new ConditionEndCommand { Clear = rest == "clear" };
                            if (!Add(end))
                            {
                                return false;
                            }
                            // The start and every branch condition point to the same end command
                            // before the block is popped.
                            start.conditionEnd = end;
                            foreach (var c in start.conditions)
                            {
                                c.conditionEnd = end;
                            }
                            blocks.RemoveAt(blocks.Count - 1);
                            return true;
                        }

                    case "choice":
                        {
                            if (rest.Length > 0 && rest != "objects")
                            {
                                return false;
                            }
                            var start = new ChoiceStartCommand { useObjects = rest == "objects" };
                            if (!Add(start))
                            {
                                return false;
                            }
                            blocks.Add(start);
                            return true;
                        }

                    case "option":
                        {
                            var start = Top as ChoiceStartCommand;
                            // An option belongs only to the innermost block, so an option inside
                            // an if within a choice fails. Empty option text fails as well.
                            if (start == null || rest.Length == 0)
                            {
                                return false;
                            }
                            var choice = new ChoiceCommand { Text = rest };
                            // The first option passes Add's check because it is a ChoiceCommand.
                            // Once an option is in choices, any command may follow until the next
                            // option.
                            if (!Add(choice))
                            {
                                return false;
                            }
                            start.choices.Add(choice);
                            return true;
                        }

                    case "retry":
                        {
                            if (rest.Length > 0)
                            {
                                return false;
                            }
                            // Unlike elif and option, retry searches outward past any open ifs to
                            // the innermost choice, so a retry inside an if inside a choice is
                            // accepted. With no choice open, it fails.
                            for (int i = blocks.Count - 1; i >= 0; --i)
                            {
                                var start = blocks[i] as ChoiceStartCommand;
                                if (start != null)
                                {
                                    return Add(new ChoiceRestartCommand { choiceStart = start });
                                }
                            }
                            return false;
                        }

                    case "endchoice":
                        {
                            var start = Top as ChoiceStartCommand;
                            // A choice must have at least one option before it can close, and rest
                            // may be empty or exactly `clear`.
                            if (start == null || start.choices.Count == 0 || (rest.Length > 0 && rest != "clear"))
                            {
                                return false;
                            }
                            var end = new ChoiceEndCommand { Clear = rest == "clear" };
                            if (!Add(end))
                            {
                                return false;
                            }
                            start.choiceEnd = end;
                            foreach (var c in start.choices)
                            {
                                c.choiceEnd = end;
                            }
                            blocks.RemoveAt(blocks.Count - 1);
                            return true;
                        }
                }

                // A line with no keyword is tried as `name(args)` first, then as speaker text,
                // then as narrator text.
                string name;
                List<string> args;
                bool isCall;
                // allowBare is false, so a one-word line such as `Hello` is not a call and becomes
                // narrator text. A call-shaped line with unreadable arguments fails the parse.
                if (!ReadCall(line, false, out isCall, out name, out args))
                {
                    return false;
                }
                if (isCall)
                {
                    return Add(new FuncCommand { Name = name, Args = args });
                }

                // The nickname is everything before the first colon, so `Time is 3:00` gives the
                // speaker `Time is 3` and the text `00`. Calls with `key:value` arguments never
                // reach here, because ReadCall has already taken them.
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    string nick = line.Substring(0, colon).Trim();
                    return Add(new ContentCommand { NickName = nick, Text = line.Substring(colon + 1).Trim() });
                }

                return Add(new ContentCommand { NickName = string.Empty, Text = line });
            }

            bool ReadCharacter(string line)
            {
                int i = 0;
                // The character name is the text up to the first whitespace after '@'. `@alice
                // smile(1)` gives alice, while `@ alice smile` gives an empty name and fails.
                while (i < line.Length && !char.IsWhiteSpace(line[i]))
                {
                    ++i;
                }
                string character = line.Substring(0, i);
                string call = line.Substring(i).Trim();
                if (character.Length == 0 || call.Length == 0)
                {
                    return false;
                }
                string name;
                List<string> args;
                bool isCall;
                // Bare names are allowed, so `@alice hide` is a call with no arguments. Text that
                // is not call-shaped, such as `@alice says hi`, fails.
                if (!ReadCall(call, true, out isCall, out name, out args) || !isCall)
                {
                    return false;
                }
                return Add(new CharacterCommand { Name = character, FuncName = name, Args = args });
            }

            bool ReadWait(string rest)
            {
                string[] parts = rest.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                var wait = new WaitCommand();
                int i = 0;
                // An optional time comes first and must be a finite, non-negative number in
                // invariant format (`1.5`, not `1,5`). An optional `input` follows. `wait 2` sets
                // only Time, and `wait input` sets only WaitForInput.
                if (parts.Length > i && parts[i] != "input")
                {
                    float time;
                    if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out time) || time < 0 || float.IsInfinity(time))
                    {
                        return false;
                    }
                    wait.Time = time;
                    ++i;
                }
                if (parts.Length > i && parts[i] == "input")
                {
                    wait.WaitForInput = true;
                    ++i;
                }
                // i > 0 rejects a bare `wait`, and i == parts.Length rejects extra words, as in
                // `wait input 2`.
                return i > 0 && i == parts.Length && Add(wait);
            }

            // `name(args)` (or a bare `name` when allowBare). isCall is false when the line
            // does not have that shape; false is returned when it has it but its arguments
            // cannot be read.
            static bool ReadCall(string line, bool allowBare, out bool isCall, out string name, out List<string> args)
            {
                isCall = false;
                name = null;
                args = null;
                int i = 0;
                // A line that does not start with a letter or '_' is not a call. Returning true
                // with isCall false lets the caller try the other forms.
                if (line.Length == 0 || !(char.IsLetter(line[0]) || line[0] == '_'))
                {
                    return true;
                }
                while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] == '_'))
                {
                    ++i;
                }
                if (i == line.Length)
                {
                    if (allowBare)
                    {
                        isCall = true;
                        name = line;
                        args = new List<string>();
                    }
                    return true;
                }
                // '(' must follow the name directly and ')' must be the last character, so `Hello
                // (laughs)` and `f(x) again` are not calls.
                if (line[i] != '(' || line[line.Length - 1] != ')')
                {
                    return true;
                }
                isCall = true;
                name = line.Substring(0, i);
                // Only the text between the outer parentheses is split. A null from ReadArgs means
                // the arguments could not be read.
                args = ReadArgs(line.Substring(i + 1, line.Length - i - 2));
                return args != null;
            }

            static List<string> ReadArgs(string text)
            {
                var args = new List<string>();
                // Empty or blank parentheses give no arguments, while `f(,)` gives two empty ones.
                if (text.Trim().Length == 0)
                {
                    return args;
                }
                var arg = new StringBuilder();
                var space = new StringBuilder();   // whitespace kept only between an argument's parts
                bool started = false;
                int depth = 0;
                for (int i = 0; i < text.Length; ++i)
                {
                    char c = text[i];
                    // Only commas outside parentheses split arguments. Commas inside quotes never
                    // reach this check, because the quote loop below consumes them.
                    if (c == ',' && depth == 0)
                    {
                        args.Add(arg.ToString());
                        arg.Length = 0;
                        space.Length = 0;
                        started = false;
                        continue;
                    }
                    if (char.IsWhiteSpace(c))
                    {
                        // Leading spaces are dropped and inner ones are held in space. Trailing
                        // spaces are lost, because that buffer is only added before a following
                        // character. Example: ` a  b , c` gives `a  b` and `c`.
                        if (started)
                        {
                            space.Append(c);
                        }
                        continue;
                    }
                    arg.Append(space);
                    space.Length = 0;
                    started = true;
                    if (c == '"')
                    {
                        // Quoted text is copied as it is, spaces, commas and parentheses included,
                        // and the quotes themselves are dropped. \" and \\ keep only their second
                        // character, and any other backslash stays. `a"b, c"d` is one argument,
                        // `ab, cd`. A quote that is never closed fails.
                        for (++i; i < text.Length && text[i] != '"'; ++i)
                        {
                            if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '"' || text[i + 1] == '\\'))
                            {
                                ++i;
                            }
                            arg.Append(text[i]);
                        }
                        if (i >= text.Length)
                        {
                            return null;
                        }
                        continue;
                    }
                    // Parentheses are counted, not removed, so `g(a, b), c` splits into `g(a, b)`
                    // and `c`. A ')' with no matching '(' fails, and so does a '(' left unclosed.
                    if (c == '(')
                    {
                        ++depth;
                    }
                    else if (c == ')' && --depth < 0)
                    {
                        return null;
                    }
                    arg.Append(c);
                }
                if (depth != 0)
                {
                    return null;
                }
                // The last argument is added after the loop, so `a,` ends with an empty argument.
                args.Add(arg.ToString());
                return args;
            }
        }
    }
}
