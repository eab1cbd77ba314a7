/*
 * Shop header holding ruby and ticket items, moved between containers by static methods. Show
 * loads a new header, or when Instance is set it moves that header into the container and pushes
 * its old parent onto ParentTree. Close pops the last parent and moves the header back, or hides
 * it when the stack is empty. Hide acts on instance, which Awake sets, while Show and Close use
 * Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
    public class ShopHeader : GNUIHeader
	{
		private const string SHOP_HEADER_CONTENT = "ShopHeaderContent";
		public static ShopHeader Instance = null;

		// v1
		[SerializeField]
		private Transform ShopHeaderContent;

		public static ShopHeader instance;
        public ShopHeader ()
        {
        }

        void Awake() {
            instance = this;
        }

        public override void Init() {
            base.Init();

			//v1
			ShopHeaderContent = transform.Child (SHOP_HEADER_CONTENT);
			// Loads the ruby and ticket items into the content child on every Init.
			GNUIManager.LoadUIBase<HeaderRubyItem> (ENGINE_V1_COMPONENT.SHOP_HEADER_RUBY_ITEM, ShopHeaderContent);
			GNUIManager.LoadUIBase<HeaderTicketItem> (ENGINE_V1_COMPONENT.SHOP_HEADER_TICKET_ITEM, ShopHeaderContent);
		}

		static void Hide() {
            if (instance)
            {
                instance.HideImmediately();
            }
		}

        public static List<Transform> ParentTree = new List<Transform>();

        public static void Show(Transform container)
        {
            if (!Instance)
            {
			    GNUIManager.LoadUIBase<ShopHeader>(ENGINE_V1_COMPONENT.SHOP_HEADER, container);
            }
            else
            {
                ParentTree.Add(Instance.transform.parent);

                Instance.transform.parent = container;
            }
        }

        /// <summary>
        /// Each Close undoes one Show. From parent P, Show(A) then Show(B) stacks P and A. The
        /// first Close returns the header to A, the second to P, and a third hides it.
        /// </summary>
        public static void Close()
        {
            if (ParentTree.Count == 0)
            {
                Hide();
            }
            else
            {
                var parent = ParentTree[ParentTree.Count - 1];

                Instance.transform.parent = parent;

                ParentTree.Remove(parent);
            }
        }
    }
}
