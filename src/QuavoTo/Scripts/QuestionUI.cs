using System.Collections.Generic;
using QuavoTo.V1;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    // The question of a `choice` block (GameUIManager.OpenQuestion, Data["ChoiceStartCommand"]).
    // One button per option (Option1, Option2…: copies of m_OptionTemplate under m_Content); picking one logs the
    // choice (API 011001), jumps the running thread to the option's branch (Id + 1) and closes.
    // CommandThreadV1 waits until CommandId changes. Choices on canvas objects (useObjects) never open this.
    public class QuestionUI : GNUIModal
    {
        [SerializeField]
        private Transform m_Content;
        [SerializeField]
        private Button m_OptionTemplate;

        private ChoiceStartCommand m_ChoiceStart;
        private bool m_Chosen;

        public override void Init()
        {
            base.Init();
            if (m_OptionTemplate)
            {
                m_OptionTemplate.gameObject.SetActive(false);
            }
            m_ChoiceStart = Data.ContainsKey("ChoiceStartCommand") ? Data["ChoiceStartCommand"] as ChoiceStartCommand : null;
            if (m_ChoiceStart == null || !m_OptionTemplate)
            {
                return;
            }
            Transform parent = m_Content ? m_Content : m_OptionTemplate.transform.parent;
            int index = 0;
            foreach (ChoiceCommand choice in Options())
            {
                ChoiceCommand c = choice;
                Button button = Instantiate(m_OptionTemplate);
                button.transform.SetParent(parent, false);
                button.name = "Option" + (++index);
                button.gameObject.SetActive(true);
                Text label = button.GetComponentInChildren<Text>(true);
                if (label)
                {
                    label.text = GameManager.ReplacePlayerName(c.Text);
                }
                button.onClick.AddListener(() => Choose(c));
            }
        }

        // The options of this question: its `choices`, or else the ChoiceCommands of the
        // running thread's list that close on the same ChoiceEnd.
        private List<ChoiceCommand> Options()
        {
            if (m_ChoiceStart.choices != null && m_ChoiceStart.choices.Count > 0)
            {
                return m_ChoiceStart.choices;
            }
            var list = new List<ChoiceCommand>();
            var thread = GameManager.Instance.ActiveThread;
            if (thread != null && thread.Commands != null)
            {
                foreach (Command command in thread.Commands)
                {
                    var c = command as ChoiceCommand;
                    if (c != null && c.Id > m_ChoiceStart.Id && c.choiceEnd != null && c.choiceEnd == m_ChoiceStart.choiceEnd)
                    {
                        list.Add(c);
                    }
                }
            }
            return list;
        }

        public void Choose(ChoiceCommand choice)
        {
            var thread = GameManager.Instance.ActiveThread;
            // the thread waits for CommandId to change only once its state is applied (PLAYING)
            if (m_Chosen || choice == null || thread == null || thread.STATUS != COMMAND_STATUS.PLAYING)
            {
                return;
            }
            m_Chosen = true;

            if (UserDataManager.Instance != null && UserDataManager.Instance.UserLocal != null)
            {
                UserDataManager.Instance.UserLocal.IsChoiced = true;
            }
            SendChoice(choice, thread);

            GameManager.Instance.JumpCommand(choice.Id + 1);
            Hide();
        }

        private void SendChoice(ChoiceCommand choice, CommandThread thread)
        {
            if (ApiManager.Instance == null)
            {
                return;
            }
            var manager = GameManager.Instance;
            var request = new UserChoiceRequest
            {
                drama_id = manager.CurrentDramaId,
                episode_id = manager.CurrentEpisodeId,
                chapter_id = manager.LoadedSaveData != null ? manager.LoadedSaveData.ChapterId : 0,
                key = "choice",
                choice_text = choice.Text ?? string.Empty,
                choice_command_id = choice.Id,
                ruby_num = 0,
                question_text = string.Empty,
                question_command_id = m_ChoiceStart.Id,
            };
            // the question is the last line shown before the choice
            if (thread.Commands != null)
            {
                foreach (Command command in thread.Commands)
                {
                    var content = command as ContentCommand;
                    if (content != null && content.Id < m_ChoiceStart.Id)
                    {
                        request.question_text = content.Text ?? string.Empty;
                    }
                }
            }
            ApiManager.Instance.RequestUserChoice(request);
        }
    }
}
