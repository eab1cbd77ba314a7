/*
 * Caches animations parsed from text with Animation.LoadXML. When the count reaches LimitCount,
 * the least recently used entries are evicted; a limit of zero or below means no limit.
 */
using UnityEngine;

namespace QuavoTo
{

	public class SharedAnimations: SharedResources<Animation> {
		protected int m_limitCount;

		protected override bool ResourceLoad(string name, ref Animation anim) {
			var text = ResourcesProvider.LoadText(name);
			if(string.IsNullOrEmpty(text))
				return false;
			anim = new Animation();
			return anim.LoadXML(text);
		}

		public int LimitCount {
			get { return m_limitCount; }
			set {
				m_limitCount = value;
				// Lowering the limit evicts at once.
				UnloadLeastUsed();
			}
		}

		protected override bool IsCacheFull() {
			return m_limitCount > 0 && m_lru.Count >= m_limitCount;
		}
	}

}
