/*
 * Data types for parsed V1 script commands. Each carries the Id inherited from Command plus its
 * own fields, and ToString produces "ID : n ..." debug text. Block markers hold references to
 * their partner commands so CommandThreadV1 can jump by Id. Most of these types are interpreted by
 * the thread instead of through Execute.
 */
using System.Collections.Generic;

namespace QuavoTo.V1
{
    public class CommandV1 : Command
    {
    }

    public class ConditionStartCommand : CommandV1
    {
        public ConditionEndCommand conditionEnd;
        /// <summary>
        /// Holds the branch markers in source order, which is the order they are tested.
        /// </summary>
        public List<ConditionCommand> conditions = new List<ConditionCommand>();

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CONDITION START";
            return str;
        }
    }

    public class ConditionEndCommand : CommandV1
    {
        /// <summary>
        /// When set, the thread resets scene state once it reaches this end marker.
        /// </summary>
        public bool Clear;
        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CONDITION END";
            if (Clear)
            {
                str += "(CLEAR)";
            }
            return str;
        }
    }

    public class ConditionCommand : CommandV1
    {
        public string Expression;
        public ConditionEndCommand conditionEnd;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "CONDITION : " + Expression + " ";
            return str;
        }

        /// <summary>
        /// Jumps into the body just after this marker; a null engine does nothing. CommandThreadV1
        /// handles this type directly, so this method is not used there.
        /// </summary>
        public override void Execute(CommandEngine engine)
        {
            if (engine == null)
            {
                return;
            }

            (SingletonMonoBehaviour<GameManager>.Instance).JumpCommand(Id + 1);
        }
    }

    public class SetExpressionCommand : CommandV1
    {
        public string Expression;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "SET EXPRESSION : " + Expression + " ";
            return str;
        }
    }

    public class ContentCommand : CommandV1
    {
        public string NickName;
        public string Text;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            // An empty nickname is shown as the narrator.
            if (string.IsNullOrEmpty(NickName))
            {
                str += "NARRATOR:";
            }
            else
            {
                str += NickName + ":";
            }
            str += Text;
            return str;
        }

        public override void Execute(CommandEngine engine)
        {
        }
    }

    public class FuncCommand : CommandV1
    {
        public string Name;
        public List<string> Args;

        public override void Execute(CommandEngine engine)
        {
        }

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += Name + "(";
            int i = 0;
            // Args must be non-null. For example, Name "shake" with Args ["1","2"] at Id 5 gives
            // "ID : 5 shake(1,2)".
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

    public class PurchaseCommand : CommandV1
    {
        public float Time;
        public string key;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "PURCHASE " + key;
            return str;
        }
    }

    public class WaitCommand : CommandV1
    {
        /// <summary>
        /// Time is in seconds. When WaitForInput is also set, the thread waits for input after the
        /// timed delay.
        /// </summary>
        public float Time;
        public bool WaitForInput;

        public override string ToString()
        {
            string str = "ID : " + Id + " ";
            str += "WAIT " + Time;
            if (WaitForInput)
            {
                str += " (WAIT FOR INPUT)";
            }
            return str;
        }
    }

}
