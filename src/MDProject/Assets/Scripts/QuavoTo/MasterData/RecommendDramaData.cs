/*
 * Reads one recommended drama from a MessagePack map, copying "drama_id" as an int and "title" as
 * a string. Other keys are ignored, and a missing key leaves 0 or null.
 */
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// おすすめドラマ（010001 の drama_list の要素）。{"drama_id":i, "title":s}
	/// </summary>
	public class RecommendDramaData
	{
		public int DramaId;
		public string Title;

		public RecommendDramaData()
		{
		}

		public static RecommendDramaData Unpack(MessagePackObject obj)
		{
			var md = new RecommendDramaData();

			foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
			{
				var key = pair.Key.AsString();
				var val = pair.Value;

				switch (key)
				{
					case "drama_id": md.DramaId = val.AsInt32(); break;
					case "title": md.Title = val.AsString(); break;
				}
			}

			return md;
		}
	}
}
