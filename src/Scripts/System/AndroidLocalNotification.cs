/*
 * Static bridge to a native Android notifications class through AndroidJavaClass: shows toasts,
 * schedules local notifications and cancels them by id. SendNotification converts colours into the
 * forms the native side receives, with the light colour as a packed RGB int and the background as
 * a "#RRGGBB" string. It also fills in defaults for vibration and light, then returns the id it
 * used, so the caller can pass that id to CancelNotification.
 */
using System;

using UnityEngine;

public class AndroidLocalNotification
{
    /// <summary>
    /// The duration defaults to 1500 milliseconds and goes straight to the native toast method.
    /// </summary>
    public static void ToastNotification(string _body, int milliseconds = 1500)
    {
        AndroidJavaClass dokiLoveNCClass = new AndroidJavaClass(fullClassName);
        if (dokiLoveNCClass != null)
        {
            dokiLoveNCClass.CallStatic("ToastNotification", _body, milliseconds);
        }
        else
        {
        }
    }

    public static int SendNotification(long delayMs, string title, string message, Color32? bgColor = null, string sound = "", long[] vibratePatern = null, Color? _lightColor = null, int blinkOnDur = 1000, int blinkOffDur = 1000, string largeIconBase64 = "", string smallIconBase64 = "")
    {
        // Picks a random non-negative id from the shared generator and delegates to the overload
        // that takes an explicit id.
        int id = random.Next();
        return SendNotification(id, delayMs, title, message, bgColor, sound, vibratePatern, _lightColor, blinkOnDur, blinkOffDur, largeIconBase64, smallIconBase64);
    }

    public static int SendNotification(int id, long delayMs, string title, string message, Color? bgColor = null, string sound = "", long[] vibratePatern = null, Color? _lightColor = null, int blinkOnDur = 1000, int blinkOffDur = 1000, string largeIconBase64 = "", string smallIconBase64 = "")
    {
        // When no light colour is given, the default is RGB (255, 20, 147).
        Color32 lightColor = _lightColor != null ? (Color32)_lightColor.Value : new Color32(255, 20, 147, 255);

        // Packs RGB into one int with red highest and drops alpha; for example (255, 20, 147)
        // gives 255*65536 + 20*256 + 147 = 16716947.
        int lightColorInt = lightColor.r * 65536 + lightColor.g * 256 + lightColor.b;
        // The background defaults to Color.yellow and is converted implicitly to Color32 for
        // ColorToHex.
        string bgColorHex = ColorToHex(bgColor != null ? (Color)bgColor : Color.yellow);

        AndroidJavaClass dokiLoveNCClass = new AndroidJavaClass(fullClassName);
        if (dokiLoveNCClass != null)
        {
            // Light settings go as one int array {packed colour, blink-on, blink-off}, with the
            // blink values defaulting to 1000 each; a null vibration pattern is replaced by a
            // fixed six-value default.
            dokiLoveNCClass.CallStatic("SetLocalNotification", id, delayMs, title, message, bgColorHex, sound, vibratePatern ?? new long[] { 0L, 1000L, 250L, 500L, 250L, 500L }, new int[] { lightColorInt, blinkOnDur, blinkOffDur }, largeIconBase64, smallIconBase64);
        }
        else
        {
            return 0;
        }
        return id;
    }

    public static void CancelNotification(int id)
    {
        AndroidJavaClass nativeHelperClass = new AndroidJavaClass(fullClassName);
        if (nativeHelperClass != null)
        {
            nativeHelperClass.CallStatic("ClearNotification", id);
        }
        else
        {
        }
    }

    private static string ColorToHex(Color32 color)
    {
        // Writes two uppercase hex digits per channel and omits alpha; for example (255, 20, 147)
        // gives "#FF1493".
        return "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
    }

    /// <summary>
    /// Fully qualified Java class name that every method in this class loads.
    /// </summary>
    static string fullClassName = "com.genius.nativehelper.NotificationsController";

    /// <summary>
    /// Shared generator for the ids chosen by the SendNotification overload that takes no id.
    /// </summary>
    static System.Random random = new System.Random();
}
