/*
 * Treats unlock_achievement as handled without touching any state, and returns false for every
 * other command.
 */
using System.Collections.Generic;

using UnityEngine;

namespace QuavoTo 
{
    public class SteamModule : ModuleBase<SteamModule>
    {
        public SteamModule()
        {
        }

        public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine)
        {
            switch (name)
            {
            case "unlock_achievement":
                break;

            default:
                return false;
            }

            return true;
        }
    }
}
