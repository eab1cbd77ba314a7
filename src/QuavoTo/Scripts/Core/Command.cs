namespace QuavoTo
{
    // One command of a story script, as CommandParser makes it.
    // Ids run 1..N in script order; the interpreter (CommandThreadV1) jumps by id.
    public class Command
    {
        public int Id;

        // Called by the interpreter for any command type it does not handle itself.
        public virtual void Execute(CommandEngine engine)
        {
        }

        public override string ToString()
        {
            return "ID : " + Id + " " + GetType().Name;
        }
    }
}
