using UnityEngine;

namespace QuavoTo
{
    /**
     * Size of the screen the game draws on
     **/
    public static class ScreenUtil
    {
        public static int width
        {
            get { return Screen.width; }
        }

        public static int height
        {
            get { return Screen.height; }
        }

        // width / height
        public static float aspect
        {
            get { return height > 0 ? (float)width / height : 1f; }
        }
    }
}
