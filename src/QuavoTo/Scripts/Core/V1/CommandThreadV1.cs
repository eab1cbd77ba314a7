/*
 * Runs parsed V1 script commands as a coroutine, moving CommandId through the command list.
 * Choice, condition, wait, expression and clear commands are interpreted here. Content, function
 * and character commands go to registered responders, which write into SceneStateManager state,
 * and ApplyState pushes the built-up state to the screen wherever the player sees output. When the
 * run starts at a later command, as Load does, earlier commands are replayed without waiting to
 * rebuild the state, and branch blocks jump to the branch holding the start point. STATUS moves
 * from NONE to READY_TO_PLAY to PLAYING, and ends as TERMINATED or END.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo.V1
{
    public class CommandThreadV1 : CommandThread
    {
        /// <summary>
        /// Static, so every thread shares it. It is kept sorted by ascending GetOrder, so
        /// responders with a lower order are asked first, and the first one that returns true stops
        /// the search.
        /// </summary>
        static List<CommandResponder> m_responders;

        public static void RegisterResponder(CommandResponder responder)
        {
            if (m_responders == null)
            {
                m_responders = new List<CommandResponder>();
            }
            if (!m_responders.Contains(responder))
            {
                m_responders.Add(responder);
                // The list is re-sorted on each new registration; registering a responder that is
                // already present changes nothing.
                m_responders.Sort((a, b) => a.GetOrder() - b.GetOrder());
            }
        }

        public static void UnregisterResponder(CommandResponder responder)
        {
            if (m_responders != null)
            {
                m_responders.Remove(responder);
            }
        }

        /// <summary>
        /// Lets each responder finish or cancel work in progress; the flag tells them whether the
        /// thread is currently playing.
        /// </summary>
        public void Force()
        {
            if (m_responders != null)
            {
                foreach (var responder in m_responders)
                {
                    responder.Force(STATUS == COMMAND_STATUS.PLAYING);
                }
            }
        }

        public override void Init(CommandEngine _engine, string text, int commandId)
        {
            base.Init(_engine, text, commandId);
            m_commands = CommandParser.Parse(text);
        }

        /// <summary>
        /// Input is handled in a fixed order: first unpause, then complete the typewriter
        /// animation, then start playback if waiting, and otherwise finish the canvas animations.
        /// Each press does only one of these.
        /// </summary>
        public override void Next()
        {
            if (IsPaused)
            {
                Resume();
                return;
            }
            if ((SingletonMonoBehaviour<GameUIManager>.Instance).GameText.TypeWriting)
            {
                (SingletonMonoBehaviour<GameUIManager>.Instance).GameText.CompleteTypeAnimation();
            }
            else
            {
                if (STATUS == COMMAND_STATUS.WAITING)
                {
                    STATUS = COMMAND_STATUS.PLAYING;
                }
                else
                {
                    CanvasManager.FinishAnimations();
                }
            }
        }

        /// <summary>
        /// Restarts at command 1 with cleared state, so every command before commandId is replayed
        /// silently to rebuild the scene.
        /// </summary>
        public override void Load(int commandId)
        {
            CommandId = 1;
            SceneStateManager.ResetState();
            Force();
            StartCoroutine(RunCommandsV1(commandId));
        }

        /// <summary>
        /// Same replay as Load, but execution stops once the run passes commandId.
        /// </summary>
        public void LoadAndStop(int commandId)
        {
            CommandId = 1;
            SceneStateManager.ResetState();
            Force();
            StartCoroutine(RunCommandsV1(commandId, true));
        }

        /// <summary>
        /// Only moves CommandId; the run loop picks the new value up at its next GetCommand, and
        /// the question wait below ends when it sees the change.
        /// </summary>
        public override void Jump(int commandId)
        {
            CommandId = commandId;
        }

        public override void Run()
        {
            if (STATUS == COMMAND_STATUS.READY_TO_PLAY)
            {
                STATUS = COMMAND_STATUS.PLAYING;
            }
        }

        public override void Pause()
        {
            (SingletonMonoBehaviour<GameUIManager>.Instance).Paused = true;
            IsPaused = true;
        }

        public override void Resume()
        {
            if (IsPaused)
            {
                IsPaused = false;
                (SingletonMonoBehaviour<GameUIManager>.Instance).Paused = false;
            }
        }

        public override void Terminate()
        {
            if (STATUS != COMMAND_STATUS.END)
            {
                STATUS = COMMAND_STATUS.TERMINATING;
            }
        }

        /// <summary>
        /// Blocks until STATUS becomes PLAYING, through Run or Next. Terminating while waiting ends
        /// only this nested coroutine; the outer loop checks TERMINATING after the current command.
        /// </summary>
        IEnumerator ApplyState()
        {
            if (STATUS == COMMAND_STATUS.NONE)
            {
                STATUS = COMMAND_STATUS.READY_TO_PLAY;
            }

            while (STATUS != COMMAND_STATUS.PLAYING)
            {
                if (STATUS == COMMAND_STATUS.TERMINATING)
                {
                    yield break;
                }
                yield return null;
            }

            // Asks for a nickname before the first on-screen output if the player has none.
            if (string.IsNullOrEmpty((SingletonMonoBehaviour<GameManager>.Instance).PlayerName))
            {
                yield return new WaitForSeconds(0.5f);
                yield return GameUIManager.OpenInputNickName(false);
            }

            SceneStateManager.ApplyState(Engine);

            CanvasManager.ApplyLoad();
        }

        /// <summary>
        /// Commands with an Id below startCommand are replayed: state is rebuilt, but nothing waits
        /// for time or input.
        /// </summary>
        IEnumerator RunCommandsV1(int startCommand = 1, bool executeOnlyOne = false)
        {
            Command command = GetCommand(CommandId, m_commands);

            while (command != null)
            {
                if (CommandId >= startCommand)
                {
                    EditorInteractManager.OnCommandExecute(CommandId);
                }


                if (command.GetType() == typeof(ChoiceStartCommand))
                {
                    // start of choice
                    ChoiceStartCommand choice = (ChoiceStartCommand)command;
                    if (CommandId >= startCommand)
                    {
                        // In object mode, the player clicks a canvas object whose name equals a
                        // choice's Text, and execution continues just after that choice marker.
                        if (choice.useObjects)
                        {
                            yield return ApplyState();

                            bool choosen = false;
                            while (!choosen && STATUS != COMMAND_STATUS.TERMINATING)
                            {
                                if (Input.GetMouseButtonDown(0))
                                {
                                    string obj = CanvasManager.HitTest();
                                    if (!string.IsNullOrEmpty(obj))
                                    {
                                        foreach (ChoiceCommand c in choice.choices)
                                        {
                                            if (c.Text == obj)
                                            {
                                                choosen = true;
                                                CommandId = c.Id + 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                                yield return null;
                            }
                        }
                        else
                        {
                            (SingletonMonoBehaviour<GameManager>.Instance).AutoStop();

                            (SingletonMonoBehaviour<GameUIManager>.Instance).OpenQuestion(choice);

                            yield return ApplyState();

                            // The question UI is expected to change CommandId, for example through
                            // Jump; the loop just waits for that change.
                            int prevCommand = CommandId;
                            while (prevCommand == CommandId)
                            {
                                yield return null;
                            }
                        }
                    }
                    else
                    {
                        // 이전 커맨드 재생 상태
                        if (choice.choices.Count == 0)
                        {
                            CommandId = choice.choiceEnd.Id;
                        }
                        else if (startCommand >= choice.choiceEnd.Id)
                        {
                            CommandId = choice.choices[choice.choices.Count - 1].Id + 1;
                        }
                        else
                        {
                            for (int i = choice.choices.Count - 1; i >= 0; --i)
                            {
                                int cid = choice.choices[i].Id;
                                if (cid > startCommand)
                                {
                                    continue;
                                }

                                if (cid == startCommand)
                                {
                                    // When the start is the choice marker itself, startCommand is
                                    // moved back to the block start and CommandId steps back one.
                                    // The block is then reached again live, so the question is
                                    // shown to the player once more.
                                    startCommand = CommandId;
                                    CommandId--;
                                }
                                else
                                {
                                    CommandId = cid + 1;
                                }

                                break;
                            }

                            // Covers a start that falls between the block start and the first
                            // choice, for example a block at 10, first choice at 12 and start 11.
                            // No choice matched, so the run moves on to 11.
                            if (CommandId == choice.Id)
                            {
                                CommandId++;
                            }
                        }
                    }
                }
                else if (command.GetType() == typeof(ChoiceCommand))
                {
                    ChoiceCommand choice = (ChoiceCommand)command;
                    // Reaching a choice marker in sequence means the previous branch's body has
                    // ended, so execution skips to the block end.
                    CommandId = choice.choiceEnd.Id;
                }
                else if (command.GetType() == typeof(ChoiceRestartCommand))
                {
                    ChoiceRestartCommand restart = (ChoiceRestartCommand)command;
                    // Loops back to the question only during live play; during replay it falls
                    // through so the replay is not trapped.
                    if (restart.choiceStart != null && CommandId > startCommand)
                    {
                        CommandId = restart.choiceStart.Id;
                    }
                    else
                    {
                        CommandId++;
                    }
                }
                else if (command.GetType() == typeof(ChoiceEndCommand))
                {
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();
                    }

                    // Clear resets the scene state after the block, in both live play and replay.
                    if (((ChoiceEndCommand)command).Clear)
                    {
                        SceneStateManager.ResetState();
                    }

                    CommandId++;
                }
                else if (command.GetType() == typeof(SetExpressionCommand))
                {
                    // Expressions are assigned only in live play. Replayed commands do not modify
                    // the loaded save data.
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();

                        if ((SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData != null && (SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData.Data != null)
                        {
                            Expressions data = (SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData.Data;
                            data.Assign(((SetExpressionCommand)command).Expression);
                        }
                    }
                    CommandId++;
                }
                else if (command.GetType() == typeof(ConditionStartCommand))
                {
                    ConditionStartCommand condition = (ConditionStartCommand)command;

                    if (CommandId >= startCommand)
                    {
                        if ((SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData != null && (SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData.Data != null)
                        {
                            Expressions data = (SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData.Data;
                            bool conditionOn = false;
                            // Conditions are tested in source order, and the first true one enters
                            // its body. If none is true, the whole block is skipped.
                            foreach (ConditionCommand c in condition.conditions)
                            {
                                if (data.Compare(c.Expression))
                                {
                                    CommandId = c.Id + 1;
                                    conditionOn = true;
                                    break;
                                }
                            }

                            if (!conditionOn)
                            {
                                CommandId = condition.conditionEnd.Id;
                            }
                        }
                        else
                        {
                            // Without save data, the run steps onto the first condition marker,
                            // which then jumps to the block end, so the block is skipped.
                            CommandId++;
                        }
                    }
                    else
                    {
                        // 이전 커맨드 재생 상태
                        if (startCommand >= condition.conditionEnd.Id)
                        {
                            CommandId = condition.conditionEnd.Id;
                        }
                        else
                        {
                            for (int i = condition.conditions.Count - 1; i >= 0; --i)
                            {
                                int cid = condition.conditions[i].Id;
                                if (cid > startCommand)
                                {
                                    continue;
                                }

                                CommandId = cid + 1;
                                break;
                            }

                            if (CommandId == condition.Id)
                            {
                                CommandId++;
                            }
                        }
                    }
                }
                else if (command.GetType() == typeof(ConditionCommand))
                {
                    ConditionCommand condition = (ConditionCommand)command;
                    CommandId = condition.conditionEnd.Id;
                }
                else if (command.GetType() == typeof(ConditionEndCommand))
                {
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();
                    }

                    if (((ConditionEndCommand)command).Clear)
                    {
                        SceneStateManager.ResetState();
                    }
                    CommandId++;
                }
                else if (command.GetType() == typeof(ContentCommand))
                {
                    ContentCommand content = (ContentCommand)command;

                    // check responder
                    if (m_responders != null)
                    {
                        // Responders receive the content as [NickName, Text] under the command
                        // name "content".
                        List<string> args = new List<string>();
                        args.Add(content.NickName);
                        args.Add(content.Text);
                        foreach (var responder in m_responders)
                        {
                            if (responder.ApplyCommandToState("content", args, SceneStateManager.GetState(), Engine))
                            {
                                break;
                            }
                        }
                    }

                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();
                        yield return WaitInput();
                    }
                    else
                    {
                        // During replay, one-shot immediate state is dropped after each line so
                        // such effects do not pile up.
                        SceneStateManager.GetState().ClearImmediate();
                    }

                    // History records each content Id, including lines that were only replayed.
                    if ((SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData != null && (SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData.HistoryTextIDs != null)
                    {
                        (SingletonMonoBehaviour<GameManager>.Instance).LoadedSaveData.HistoryTextIDs.Add(CommandId);
                    }

                    CommandId++;
                }
                else if (command.GetType() == typeof(FuncCommand))
                {
                    FuncCommand func = (FuncCommand)command;

                    // check responder
                    if (m_responders != null)
                    {
                        foreach (var responder in m_responders)
                        {
                            if (responder.ApplyCommandToState(func.Name, func.Args, SceneStateManager.GetState(), Engine))
                            {
                                break;
                            }
                        }
                    }

                    CommandId++;
                }
                else if (command.GetType() == typeof(CharacterCommand))
                {
                    CharacterCommand character = (CharacterCommand)command;
                    // check responder

                    List<string> args = new List<string>();
                    args.Add(character.Name);
                    args.Add(character.FuncName);
                    // Responders receive the arguments as [Name, FuncName, args...].
                    args.AddRange(character.Args);

                    if (m_responders != null)
                    {
                        foreach (var responder in m_responders)
                        {
                            if (responder.ApplyCommandToState("character", args, SceneStateManager.GetState(), Engine))
                            {
                                break;
                            }
                        }
                    }

                    CommandId++;
                }
                else if (command.GetType() == typeof(WaitCommand))
                {
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();

                        WaitCommand wait = (WaitCommand)command;
                        if (wait.Time > 0)
                        {
                            // Time is in seconds and is applied only when positive.
                            yield return new WaitForSeconds(wait.Time);
                        }

                        if (wait.WaitForInput)
                        {
                            yield return WaitInput();
                        }
                    }
                    CommandId++;
                }
                else if (command.GetType() == typeof(ClearCommand))
                {
                    SceneStateManager.ResetState();
                    CommandId++;
                }
                else if (command.GetType() == typeof(PurchaseCommand))
                {
                    PurchaseCommand purchase = (PurchaseCommand)command;
                    CommandId++;
                }
                else
                {
                    // Any other command type runs its own Execute, in both replay and live play.
                    command.Execute(Engine);
                    CommandId++;
                }

                // After each command, pending state is applied, but only once the run has reached
                // the start point.
                if (CommandId >= startCommand && SceneStateManager.IsApplyRequested())
                {
                    yield return ApplyState();
                }

                while (SceneStateManager.Busy())
                {
                    yield return null;
                }

                // Once past the target, the state is applied and the run stops without setting END
                // or calling EndChapter.
                if (executeOnlyOne && CommandId > startCommand)
                {
                    executeOnlyOne = false;
                    yield return ApplyState();
                    yield break;
                }

                // Termination is checked only between commands.
                if (STATUS == COMMAND_STATUS.TERMINATING)
                {
                    STATUS = COMMAND_STATUS.TERMINATED;
                    yield break;
                }

                command = GetCommand(CommandId, m_commands);
            }
            // The loop ends when GetCommand returns null at the current CommandId.
            STATUS = COMMAND_STATUS.END;
            (SingletonMonoBehaviour<GameManager>.Instance).EndChapter();
        }
    }
}
