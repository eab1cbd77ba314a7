using System.Collections;
using System.Collections.Generic;
using QuavoTo.V1;
using UnityEngine;

namespace QuavoTo
{
    public enum COMMAND_STATUS
    {
        NONE,           // not yet showing anything
        READY_TO_PLAY,  // the first state is ready; waits for Run()
        PLAYING,
        WAITING,        // waiting for the player's tap (WaitInput)
        TERMINATING,    // asked to stop after the current command
        TERMINATED,
        END,            // reached the end of the script
    }

    // Runs one chapter's script (CommandThreadV1 is the interpreter). Lives on a child
    // of the CommandEngine object; its coroutine walks the commands by CommandId.
    public abstract class CommandThread : MonoBehaviour
    {
        enum AUTO_MODE
        {
            OFF,
            NORMAL,     // auto mode: each line stays max(min, chars * perChar) seconds
            DEBUG,      // fast forward: each line stays AutoDebugWait seconds
        }

        const float AutoDebugWait = 0.1f;

        protected List<Command> m_commands;

        AUTO_MODE m_autoMode = AUTO_MODE.OFF;
        float m_autoWaitPerChar;
        float m_autoWaitMin;

        public List<Command> Commands { get { return m_commands; } }
        public int CommandId { get; set; }
        public COMMAND_STATUS STATUS { get; set; }
        public bool IsPaused { get; set; }
        public CommandEngine Engine { get; private set; }

        // True once the thread has its first state ready (or has already stopped).
        public bool IsReadyToPlay { get { return STATUS != COMMAND_STATUS.NONE; } }
        public bool IsTerminated { get { return STATUS == COMMAND_STATUS.TERMINATED || STATUS == COMMAND_STATUS.END; } }

        public virtual void Init(CommandEngine engine, string text, int commandId)
        {
            Engine = engine;
            CommandId = commandId;
            STATUS = COMMAND_STATUS.NONE;
            IsPaused = false;
            m_commands = null;
        }

        // The player's tap.
        public abstract void Next();
        // Starts the script at command 1 and replays silently up to commandId.
        public abstract void Load(int commandId);
        public abstract void Jump(int commandId);
        public abstract void Run();
        public abstract void Pause();
        public abstract void Resume();
        public abstract void Terminate();

        // The command with that id, or null past either end.
        public Command GetCommand(int commandId, List<Command> commands)
        {
            if (commands == null || commandId < 1)
            {
                return null;
            }
            if (commandId <= commands.Count && commands[commandId - 1].Id == commandId)
            {
                return commands[commandId - 1];
            }
            foreach (var command in commands)
            {
                if (command.Id == commandId)
                {
                    return command;
                }
            }
            return null;
        }

        // Waits for the player's tap: STATUS stays WAITING until Next() makes it PLAYING
        // (or Terminate() stops the thread). In auto mode the line moves on by itself.
        public IEnumerator WaitInput()
        {
            if (STATUS == COMMAND_STATUS.TERMINATING || STATUS == COMMAND_STATUS.TERMINATED)
            {
                yield break;
            }

            STATUS = COMMAND_STATUS.WAITING;
            float waited = 0f;
            while (true)
            {
                yield return null;
                if (STATUS != COMMAND_STATUS.WAITING)
                {
                    yield break;
                }
                if (m_autoMode == AUTO_MODE.OFF || IsPaused)
                {
                    waited = 0f;
                    continue;
                }
                waited += Time.deltaTime;
                if (waited >= AutoWaitTime())
                {
                    STATUS = COMMAND_STATUS.PLAYING;
                    yield break;
                }
            }
        }

        public void StopAuto()
        {
            m_autoMode = AUTO_MODE.OFF;
        }

        public void StartAuto(float waitPerChar, float waitMin)
        {
            m_autoWaitPerChar = waitPerChar;
            m_autoWaitMin = waitMin;
            m_autoMode = AUTO_MODE.NORMAL;
        }

        public void StartAutoDebug()
        {
            m_autoMode = AUTO_MODE.DEBUG;
        }

        float AutoWaitTime()
        {
            if (m_autoMode == AUTO_MODE.DEBUG)
            {
                return AutoDebugWait;
            }
            int chars = 0;
            var content = GetCommand(CommandId, m_commands) as ContentCommand;
            if (content != null && content.Text != null)
            {
                chars = content.Text.Length;
            }
            return Mathf.Max(m_autoWaitMin, chars * m_autoWaitPerChar);
        }
    }
}
