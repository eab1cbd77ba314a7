using System.Collections.Generic;

namespace QuavoTo.V1
{
    // `choice [objects]`: asks the question. With useObjects the player answers by
    // clicking a canvas object whose name equals a choice's Text.
    public class ChoiceStartCommand : CommandV1
    {
        public bool useObjects;
        public List<ChoiceCommand> choices = new List<ChoiceCommand>();
        public ChoiceEndCommand choiceEnd;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CHOICE START";
            if (useObjects)
            {
                str += "(OBJECTS)";
            }
            return str;
        }
    }

    // `option <text>`: one answer; its branch runs from Id + 1. Reached by falling
    // through (end of the previous branch), it jumps to choiceEnd.
    public class ChoiceCommand : CommandV1
    {
        public string Text;
        public ChoiceEndCommand choiceEnd;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CHOICE : " + Text;
            return str;
        }
    }

    // `retry`: jumps back to its choice so the question is asked again.
    public class ChoiceRestartCommand : CommandV1
    {
        public ChoiceStartCommand choiceStart;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CHOICE RESTART";
            if (choiceStart != null)
            {
                str += " " + choiceStart.Id;
            }
            return str;
        }
    }

    // `endchoice [clear]`
    public class ChoiceEndCommand : CommandV1
    {
        public bool Clear;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CHOICE END";
            if (Clear)
            {
                str += "(CLEAR)";
            }
            return str;
        }
    }

    // `@name func(args)`: sent to the responders as "character" with [Name, FuncName, ...Args].
    public class CharacterCommand : CommandV1
    {
        public string Name;
        public string FuncName;
        public List<string> Args = new List<string>();

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "@" + Name + " " + FuncName + "(";
            int i = 0;
            foreach (string arg in Args)
            {
                if (i > 0)
                {
                    str += ",";
                }
                str += arg;
                ++i;
            }
            str += ")";
            return str;
        }
    }

    // `clear`: resets the pending scene state.
    public class ClearCommand : CommandV1
    {
        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CLEAR";
            return str;
        }
    }
}
