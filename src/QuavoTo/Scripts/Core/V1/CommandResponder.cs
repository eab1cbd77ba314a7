using System.Collections.Generic;

namespace QuavoTo.V1
{
    // A module that turns script commands into scene state (ModuleBase implements it).
    // CommandThreadV1 offers each command to the responders in GetOrder() order; the
    // first one that returns true has handled it.
    public interface CommandResponder
    {
        int GetOrder();

        // Finish at once whatever the responder is animating (playing: the thread is live).
        void Force(bool playing);

        bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine);
    }
}
