/*
 * Tests the script parser and the integer-and-string variable store behind it. Parsing turns
 * script text into a list of typed commands with ids. Block commands are linked so the engine can
 * jump between branches and choices. Malformed scripts and null input yield null rather than
 * throwing. The variable store assigns, compares, and round-trips through JSON.
 */
using System;
using System.IO;
using System.Linq;
using QuavoTo.V1;
using Xunit;

namespace QuavoTo.Tests
{
    // CommandParser's script syntax and Expressions' rules, with their error paths.
    public class ParserTests
    {
        [Fact]
        public void EachLineGivesOneCommandWithItsFieldsAndIdsInOrder()
        {
            // Comment and blank lines give no command, so 15 lines yield 13 commands numbered 1 to
            // 13 in order. The CR before LF and the byte-order mark before "done()" don't stop
            // their lines from parsing.
            var list = CommandParser.Parse("# a comment\n\nMina: Hello, [name]: welcome.\nIt rains.\n: Note: this is narration\r\n"
                + "show(\"a, b\", f(1, 2) , key: \"v\")\n@mina enter(smile, x:10)\n@mina exit\nwait 1.5\nwait input\nwait 0.5 input\nclear\npurchase ticket\nset x += 2\n\uFEFFdone()");
            Assert.Equal(Enumerable.Range(1, 13), list.Select(c => c.Id));
            var content = list.Take(3).Cast<ContentCommand>().Select(c => (c.NickName, c.Text));
            // Only the first colon splits speaker from text, so "[name]:" stays in the line. A
            // line starting with a colon has an empty speaker and keeps the rest as text.
            Assert.Equal(new[] { ("Mina", "Hello, [name]: welcome."), ("", "It rains."), ("", "Note: this is narration") }, content);
            var func = (FuncCommand)list[3];
            // Quoted arguments keep their commas and lose their quotes, nested calls stay whole,
            // and spaces around a top-level comma are trimmed.
            Assert.Equal(("show", "a, b|f(1, 2)|key: v"), (func.Name, string.Join("|", func.Args)));
            var enter = (CharacterCommand)list[4];
            var exit = (CharacterCommand)list[5];
            Assert.Equal(("mina", "enter", "smile|x:10", "exit", 0), (enter.Name, enter.FuncName, string.Join("|", enter.Args), exit.FuncName, exit.Args.Count));
            var waits = list.Skip(6).Take(3).Cast<WaitCommand>().Select(w => (w.Time, w.WaitForInput));
            Assert.Equal(new[] { (1.5f, false), (0f, true), (0.5f, true) }, waits);
            Assert.IsType<ClearCommand>(list[9]);
            Assert.Equal("ticket", ((PurchaseCommand)list[10]).key);
            Assert.Equal("x += 2", ((SetExpressionCommand)list[11]).Expression);
            Assert.Equal("done", ((FuncCommand)list[12]).Name);
            // Every sample chapter script shipped with the test data must also parse without
            // error.
            foreach (var script in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ApiServerData", "sample"), "ch*.txt", SearchOption.AllDirectories))
            {
                Assert.NotNull(CommandParser.Parse(File.ReadAllText(script)));
            }
        }

        [Fact]
        public void BlocksAreLinkedForTheEnginesJumps()
        {
            // The if line yields two commands: the condition start and its first condition. So the
            // first branch has id 2, the choice is at index 2, "elif" gets id 8, "endif" id 10,
            // and "endchoice clear" id 7.
            var list = CommandParser.Parse("if a == 1\nchoice objects\noption left\nretry\noption right\nendchoice clear\nelif a > 1 || b <= 2\nOne.\nendif\nchoice\noption x\nendchoice");
            var start = (ConditionStartCommand)list[0];
            var choice = (ChoiceStartCommand)list[2];
            Assert.Equal(new[] { 2, 8 }, start.conditions.Select(c => c.Id));
            // All branches share one end command, and a plain "endif" doesn't set the clear flag.
            Assert.True(start.conditionEnd.Id == 10 && start.conditions.All(c => c.conditionEnd == start.conditionEnd) && !start.conditionEnd.Clear);
            Assert.True(choice.useObjects && choice.choiceEnd.Clear && choice.choiceEnd.Id == 7);
            Assert.Equal(new[] { "left", "right" }, choice.choices.Select(c => c.Text));
            // "retry" is linked back to its enclosing choice start.
            Assert.Same(choice, ((ChoiceRestartCommand)list[4]).choiceStart);
            Assert.True(choice.choices.All(c => c.choiceEnd == choice.choiceEnd));
            Assert.False(((ChoiceStartCommand)list[10]).useObjects);
        }

        [Theory]
        [InlineData("if a == 1\nOne.")]
        [InlineData("endif")]
        [InlineData("One.\nelif a == 1")]
        [InlineData("choice\nOne.\noption a\nendchoice")]
        [InlineData("choice\nendchoice")]
        [InlineData("option a")]
        [InlineData("retry")]
        [InlineData("if a == 1\nchoice\noption a\nendif")]
        [InlineData("endchoice now")]
        [InlineData("wait soon")]
        [InlineData("set x == 1")]
        [InlineData("if x = 1")]
        [InlineData("show(\"a)")]
        [InlineData("show(a))")]
        [InlineData("@mina")]
        [InlineData(null)]
        public void AScriptItCannotReadGivesNull(string script)
        {
            Assert.Null(CommandParser.Parse(script));
        }

        [Fact]
        public void ExpressionsAssignAndCompareIntegerVariables()
        {
            var data = new Expressions();
            // A variable that was never assigned compares as 0.
            Assert.True(data.Compare("unset == 0"));
            data.Assign("x = 3");
            data.Assign("x += 2");
            data.Assign("y = -4");
            data.Assign("y -= x");
            // The malformed assignment and the one with a compound right-hand side both leave x at
            // 5. x becomes 3 then 5; y becomes -4, then -4 - 5 = -9.
            data.Assign("x = = 1");
            data.Assign("x += 1 + 1");
            Assert.Equal((5, -9), (data.Variables["x"], data.Variables["y"]));
            Assert.True(data.Compare("x == 5 && y != 5 && x > y && y < -8 && x >= 5 && y <= -9"));
            Assert.True(data.Compare("x == 1 || x == 5 && y == -9"));
            // With y at -9, "y == 0" is false, so this returns false whatever the parenthesized
            // part gives.
            Assert.False(data.Compare("(x == 1 || x == 5) && y == 0"));
            // A single "=", a trailing "&&" and a number fused with a name each make `Compare`
            // return false.
            Assert.False(data.Compare("x = 5"));
            Assert.False(data.Compare("x == 5 &&"));
            Assert.False(data.Compare("x == 5x"));

            data.StringVariables["mina.style"] = "casual";
            var copy = new Expressions();
            copy.FromJson(data.ToJson());
            Assert.Equal((5, -9, "casual"), (copy.Variables["x"], copy.Variables["y"], copy.StringVariables["mina.style"]));
            // Invalid JSON leaves the store empty and throws no exception.
            copy.FromJson("{not json");
            Assert.Empty(copy.Variables);
        }
    }
}
