using UnityEngine;
using UnityEngine.UI;

namespace Mosframe
{
    /**
     * One line of a DynamicVScrollText (its itemPrototype); the view sets line's text
     **/
    public class DynamicScrollTextItem : MonoBehaviour
    {
        public Text line;
    }
}
