/*
 * Scales and positions the sprite of this object's SpriteRenderer against the main orthographic
 * camera's view, using the chosen fit mode. When the fitted sprite is smaller or larger than the
 * view on an axis, it is shifted toward the chosen edge. Fit runs in Awake and in OnValidate, and
 * ExecuteInEditMode makes it run in the editor as well. Renderer looks the component up lazily
 * through GetComponentCache.
 */
using UnityEngine;

namespace QuavoTo
{
    [ExecuteInEditMode]
    public class ScreenFit : MonoBehaviour {

        /// <summary>
        /// NOBORDER covers the whole view and may crop; EXACTFIT stretches each axis on its own;
        /// SHOWALL fits inside the view and may leave borders; WIDTHFIT and HEIGHTFIT scale
        /// uniformly to match a single axis.
        /// </summary>
        public enum FitType
        {
            NOBORDER,
            EXACTFIT,
            SHOWALL,
            WIDTHFIT,
            HEIGHTFIT,
        }

        public enum Y_Pivot
        {
            CENTER, BOTTOM, TOP,
        };

        public enum X_Pivot
        {
            CENTER, RIGHT, LEFT
        };

        public FitType Type;
        public Y_Pivot yPivot;
        public X_Pivot xPivot = X_Pivot.CENTER;

        SpriteRenderer _renderer;
        void Awake()
        {
            Fit();
        }
        public SpriteRenderer Renderer { get { return gameObject.GetComponentCache(ref _renderer); } }

        void OnValidate()
        {
            Fit();
        }

        public void Clear()
        {
            Renderer.sprite = null;
        }

        void Fit()
        {
            // Resetting the scale first means an object with no sprite, or with a zero-size
            // sprite, is left at unit scale rather than at a stale scale from an earlier fit.
            transform.localScale = new Vector3(1, 1, 1);
            var sprite = Renderer.sprite;
            if (sprite == null)
            {
                return;
            }

            var spriteSize = sprite.bounds.size;
            var spriteX = spriteSize.x;
            var spriteY = spriteSize.y;

            if (spriteX == 0 || spriteY == 0)
            {
                return;
            }

            // orthographicSize is half the view height, so doubling it gives the full height; the
            // width comes from ScreenUtil.aspect. Camera.main must exist.
            var cameraSize = Camera.main.orthographicSize * 2;
            var screenX = cameraSize * ScreenUtil.aspect;
            var screenY = cameraSize;

            var scaleX = screenX / spriteX;
            var scaleY = screenY / spriteY;

            // Example: a 20x10 view (aspect 2) and a 10x10 sprite give scaleX 2 and scaleY 1.
            // NOBORDER takes 2, giving 20x20 and cropping vertically. SHOWALL takes 1, giving
            // 10x10 with borders to the left and right.
            if (Type == FitType.NOBORDER)
            {
                var value = Mathf.Max(scaleX, scaleY);
                scaleX = value;
                scaleY = value;
            }
            else if (Type == FitType.EXACTFIT)
            {
            }
            else if (Type == FitType.SHOWALL)
            {
                var value = Mathf.Min(scaleX, scaleY);
                scaleX = value;
                scaleY = value;
            }
            else if (Type == FitType.WIDTHFIT)
            {
                var value = scaleX;
                scaleX = value;
                scaleY = value;
            }
            else if (Type == FitType.HEIGHTFIT)
            {
                var value = scaleY;
                scaleX = value;
                scaleY = value;
            }

            var fittedSizeX = spriteX * scaleX;
            var fittedSizeY = spriteY * scaleY;

            // Half of the leftover space on each axis: positive when the sprite is smaller than
            // the view, negative when it overflows. In the SHOWALL example, overflowSizeX =
            // (20-10)/2 = 5, and pivot RIGHT puts the sprite's right edge at 5+5 = 10, the view's
            // edge. In the NOBORDER example, overflowSizeY = -5, and pivot TOP places the 20-tall
            // sprite's top at -5+10 = 5, which is the top of the view.
            var overflowSizeX = (screenX - fittedSizeX) * 0.5f;
            var overflowSizeY = (screenY - fittedSizeY) * 0.5f;

            float x = 0;
            float y = 0;

            // EXACTFIT fills both axes, so its overflow is zero and the pivot does not apply.
            if (Type != FitType.EXACTFIT)
            {
                if (xPivot == X_Pivot.RIGHT)
                {
                    x = overflowSizeX;
                }
                else if (xPivot == X_Pivot.LEFT)
                {
                    x = overflowSizeX * -1;
                }

                if (yPivot == Y_Pivot.TOP)
                {
                    y = overflowSizeY;
                }
                else if (yPivot == Y_Pivot.BOTTOM)
                {
                    y = overflowSizeY * -1;
                }
            }

            // Only x and y are set; the existing z is kept so that draw depth is unchanged.
            transform.localPosition = new Vector3(x, y, transform.localPosition.z);
            transform.localScale = new Vector3(scaleX, scaleY, 1);
        }

        void Update()
        {

        }
    }
}
