/*
 * Packs survey answers into one MessagePack map: the fixed id 011003, the drama, episode and
 * chapter ids as decimal strings, every pair from data with its int value as a string, then desc.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	public class SurveyRequest : ApiRequest
	{
		
		public int drama_id;
		public int episode_id;
		public int chapter_id;
		/// <summary>
		/// Each key becomes its own top-level key in the map beside the fixed ones, e.g. a pair q1
		/// = 3 adds q1 with the value "3".
		/// </summary>
		public Dictionary<string, int> data;
		public string desc;

		public SurveyRequest(){}

		public override IList<MessagePackObject> packed {
			get
			{
				var param = new List<MessagePackObject>();

				var dic1 = new MessagePackObjectDictionary();
				dic1.Add(new MessagePackObject("id"), new MessagePackObject("011003"));
				dic1.Add(new MessagePackObject("drama_id"), new MessagePackObject(drama_id.ToString()));
				dic1.Add(new MessagePackObject("episode_id"), new MessagePackObject(episode_id.ToString()));
				dic1.Add(new MessagePackObject("chapter_id"), new MessagePackObject(chapter_id.ToString()));
				// A null data throws here. Add throws on a duplicate key, so a data key of id,
				// drama_id, episode_id or chapter_id fails in this loop, and one named desc fails
				// at the desc line below.
				foreach(var d in data)
				{
					dic1.Add(new MessagePackObject(d.Key), new MessagePackObject(d.Value.ToString()));
				}
				dic1.Add(new MessagePackObject("desc"), new MessagePackObject(desc));
				param.Add(new MessagePackObject(dic1));

				return param;
			}
		}
	}
}
