/*
 * Packs one 011001 map recording a story choice: the drama, episode and chapter, the key, the
 * chosen and question texts, and their command ids plus ruby_num. Ints go as decimal strings while
 * the three string fields pass through as they are.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class UserChoiceRequest : ApiRequest
	{

		public int drama_id;
		public int episode_id;
		public int chapter_id;
		public string key;
		public string choice_text;
		public int choice_command_id;
		public int ruby_num;
		public string question_text;
		public int question_command_id;

		public UserChoiceRequest(){}

		public override IList<MessagePackObject> packed {
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("011001"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(episode_id.ToString()));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(chapter_id.ToString()));
				// The map ends up with ten keys; with choice_command_id 120 and
				// question_command_id 118 it holds "120" and "118", and unset ints send "0".
				dic1.Add(new MessagePackObject("key"), new MessagePackObject(key));
				dic1.Add(new MessagePackObject("choice_text"), new MessagePackObject(choice_text));
				dic1.Add(new MessagePackObject("choice_command_id"), new MessagePackObject(choice_command_id.ToString()));
				dic1.Add(new MessagePackObject("ruby_num"), new MessagePackObject(ruby_num.ToString()));
				dic1.Add(new MessagePackObject("question_text"), new MessagePackObject(question_text));
				dic1.Add(new MessagePackObject("question_command_id"), new MessagePackObject(question_command_id.ToString()));

				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
