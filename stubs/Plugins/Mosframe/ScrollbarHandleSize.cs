// Stands in for Mosframe's ScrollbarHandleSize (keeps a scroll bar's handle from getting too small; nothing to draw here).
using UnityEngine;

namespace Mosframe
{
	public class ScrollbarHandleSize : MonoBehaviour
	{
		public float minSize = 0.1f;
	}
}
