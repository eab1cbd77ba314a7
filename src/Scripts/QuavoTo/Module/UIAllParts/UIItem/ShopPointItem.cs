using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Start and Update are empty, so this component does nothing at runtime.
	/// </summary>
	public class ShopPointItem : MonoBehaviour
	{
		// Use this for initialization
		void Start ()
		{
		    
		}
		
		// Update is called once per frame
		void Update ()
		{
		    
		}
	}
}
