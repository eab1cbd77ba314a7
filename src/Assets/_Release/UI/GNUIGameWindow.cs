using QuavoTo;

/**
 * MonoBehaviour class for in-game full-screen UI (FadeScreenUI)
 * Unlike GNUIWindow it leaves the out-game headers and footers alone.
 * In the global namespace, as FadeScreenUI (global, no using QuavoTo) derives from it.
 **/
public class GNUIGameWindow : GNUIBase
{
}
