/*
 * Caches resources by name. On a miss, Load first evicts from the front of m_lru while the
 * subclass reports the cache full. It then reuses a still-alive object from m_tracked, or else
 * calls ResourceLoad. A hit moves the name to the end of m_lru. Each instance registers a weak
 * reference in a static list, one per closed generic type, so ReloadResourceAll and ClearAll reach
 * every live cache of the same T.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{

	public abstract class SharedResources<T> {
		protected static List<System.WeakReference> m_allSharedResources = new List<System.WeakReference>();
		protected abstract bool IsCacheFull();
		protected abstract bool ResourceLoad(string name, ref T res);

		// currently loaded resources
		protected Dictionary<string, T> m_resources = new Dictionary<string, T>();
	
		// resources actually allocated are tracked by weak reference
		// (they might be still alive even after having been removed from m_resources)
		protected Dictionary<string, System.WeakReference> m_tracked = new Dictionary<string, System.WeakReference>();
	
		// list of names of resources recently used
		protected LinkedList<string> m_lru = new LinkedList<string>();

		public SharedResources (){
			// Registrations whose caches have been collected are pruned before this one is added.
			foreach(var w in m_allSharedResources.Where(w => !w.IsAlive).ToList())
				m_allSharedResources.Remove(w);
			if(!m_allSharedResources.Contains(new System.WeakReference(this)))
				m_allSharedResources.Add(new System.WeakReference(this));
		}
	
		#region Public API
		public T Load(string name) {
			if(string.IsNullOrEmpty(name)){
				return default(T);
			}

			T res;
			// cache hit
			if(m_resources.TryGetValue(name, out res)){
				m_lru.Remove(name);
				m_lru.AddLast(name);
				return res;
			}
		
			// unload resources if cache is full
			UnloadLeastUsed();
		
			// cleanup expired tracking weak refs
			foreach(var kv in m_tracked.Where( d => !d.Value.IsAlive || ((T)d.Value.Target).Equals(null)).ToList() ) {
				m_tracked.Remove(kv.Key);
			}

			System.WeakReference weak;
			// An object evicted from m_resources but still referenced elsewhere is shared again
			// without reloading.
			if (m_tracked.TryGetValue(name, out weak)){
				// use shared resource
				res = (T)weak.Target;
			}
			else {
				// load resource and add weak reference
				if(!ResourceLoad(name, ref res))
					return default(T);
			}
		
			// weak is null exactly when the name was not tracked, so only fresh loads get a new
			// weak reference.
			if(weak == null) {
				m_tracked.Add(name, new System.WeakReference(res));
			}
		
			m_resources.Add(name, res);
			m_lru.AddLast(name);
		
			return res;
		}
	
		/// <summary>
		/// removeWeak also forgets the tracked object, so the next Load calls ResourceLoad instead
		/// of reusing it.
		/// </summary>
		public void Remove(string name, bool removeWeak = false) {
			if(m_lru.Contains(name)) {
				m_lru.Remove(name);
				m_resources.Remove(name);
			}
			if(removeWeak && m_tracked.Keys.Contains(name)) {
				m_tracked.Remove(name);
			}
		}
	
		/// <summary>
		/// Only names that are still tracked and alive reload. ResourceLoad gets the existing
		/// object by ref, so it may refill it or replace it. The result goes into the cache and
		/// into the weak reference's Target, which is set through reflection.
		/// </summary>
		public void ReloadResource(string name){
			System.WeakReference weak;
			if (m_tracked.TryGetValue(name, out weak)){
				if(weak.IsAlive){
					T res = (T)weak.Target;
					if(!ResourceLoad(name, ref res))
						return;
					// update the cached object and weak.Target
					if(m_resources.ContainsKey(name))
						m_resources[name] = res;
					var prop = weak.GetType().GetProperty("Target");
					prop.SetValue(weak, res, null);
					// A reloaded resource may change size, so the limits are checked again.
					UnloadLeastUsed();
				}else{
					m_tracked.Remove(name);
				}
			}
		}

		public static void ReloadResourceAll(string name){
			foreach(var w in m_allSharedResources){
				if (w.IsAlive) {
					var res = (SharedResources<T>)w.Target;
					res.ReloadResource(name);
				}
			}
		}
		#endregion
	
		protected void UnloadLeastUsed() {
			// The front of m_lru is the least recently used entry, because both hits and loads
			// append at the end.
			while (IsCacheFull() && m_lru.Count > 0) {
				m_resources.Remove(m_lru.First.Value);
				m_lru.RemoveFirst();
			}
		}
	
		/// <summary>
		/// m_tracked is kept, so a later Load can reuse objects that are still alive.
		/// </summary>
		public void Clear(){
			m_resources.Clear();
			m_lru.Clear();
		}

		public static void ClearAll(){
			foreach(var w in m_allSharedResources){
				if (w.IsAlive) {
					((SharedResources<T>)w.Target).Clear();
				}
			}
		}

		#region resource reader helper
		public static bool CheckMagic(byte[] data, string magic){
			// Compares each character, converted to a byte, with the leading bytes; "OggS" matches
			// 4F 67 67 53.
			if(data.Length < magic.Length)
				return false;
			for(int i=0; i<magic.Length; ++i){
				if(data[i] != System.Convert.ToByte(magic[i]))
					return false;
			}
			return true;
		}
		#endregion
	}
}
