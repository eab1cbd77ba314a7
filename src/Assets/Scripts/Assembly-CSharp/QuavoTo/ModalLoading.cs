/*
 * A modal with no behaviour beyond the base modal's initialization.
 */
using UnityEngine;
using UnityEngine.UI;
using QuavoTo;

namespace QuavoTo
{
	public class ModalLoading : GNUIModal {
		public override void Init() {
			base.Init();
		}
	}
}
