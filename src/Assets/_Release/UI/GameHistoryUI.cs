/*
 * Hides itself on Init. Open only reads an optional message entry. ResizeItems waits one frame,
 * toggles the scroll view off and on, then scrolls to the right and bottom.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class GameHistoryUI : GNUIGameComponent
{
	[SerializeField]
	GameObject m_Content;
	[SerializeField]
	ScrollRect m_ScrollRect;
		
	public override void Init()
	{
		base.Init();
		Hide();
	}

	public void Open(Dictionary<string, object> data = null)
	{
		if(data != null)
		{
			if(data.ContainsKey("message"))
			{
				string message = (string)data["message"];
			}
		}
	}
	
	IEnumerator ResizeItems()
	{
		yield return null;
		
		m_ScrollRect.gameObject.SetActive(false);
		m_ScrollRect.gameObject.SetActive(true);
		m_ScrollRect.normalizedPosition = new Vector2(1f, 0f);
	}
	
	void Update()
	{
	}
}
