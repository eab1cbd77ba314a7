// Replaces Mosframe's DynamicScrollView: a plain vertical list that clones itemPrototype once per item and has each clone updated by index.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mosframe
{
	public interface IDynamicScrollViewItem
	{
		void onUpdateItem(int index);
	}

	public abstract class DynamicScrollView : MonoBehaviour
	{
		public int totalItemCount;
		public RectTransform itemPrototype;
		protected readonly List<RectTransform> items = new List<RectTransform>();
		[NonSerialized] bool built;

		protected virtual void Start()
		{
			if (!built) refresh();
		}

		// Rebuilds the list: one clone of itemPrototype per item, under the prototype's parent, stacked downwards.
		public virtual void refresh()
		{
			built = true;
			foreach (var old in items) if (old != null) Destroy(old.gameObject);
			items.Clear();
			if (itemPrototype == null) return;
			itemPrototype.gameObject.SetActive(false);
			var content = itemPrototype.parent;
			float y = 0;
			for (int i = 0; i < totalItemCount; i++)
			{
				var item = Instantiate(itemPrototype.gameObject).GetComponent<RectTransform>();
				item.SetParent(content, false);
				item.gameObject.SetActive(true);
				items.Add(item);
				updateItem(i, item);
				var p = item.localPosition;
				item.localPosition = new Vector3(p.x, -y, p.z);
				y += itemSize(i, item);
			}
			if (content is RectTransform rect) rect.sizeDelta = new Vector2(rect.sizeDelta.x, y);
		}

		protected virtual void updateItem(int index, RectTransform item)
		{
			foreach (var c in item.GetComponentsInChildren<MonoBehaviour>(true))
				if ((object)c.gameObject == item.gameObject && c is IDynamicScrollViewItem listItem) listItem.onUpdateItem(index);
		}

		protected virtual float itemSize(int index, RectTransform item) => item.sizeDelta.y;
	}

	public class DynamicVScrollView : DynamicScrollView { }
}
