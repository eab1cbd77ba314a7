using UnityEngine;

namespace QuavoTo
{
    /**
     * Settings of a standalone (one-drama) build, loaded from Resources at ENGINE_V1_COMPONENT.INDIVIDUAL_CNF_FILE
     **/
    public class StandaloneConfigAsset : ScriptableObject
    {
        // project code name: Custom/<codeName>/ holds the project's overriding views (PrefabManager.ConfigurePrefabs)
        public string codeName;

        // CanvasScaler.referenceResolution of every UI
        public Vector2 defaultResolution = new Vector2(1080, 1920);

        public bool isPortrait = true;

        // Resources path of the VideoClip played once before the main menu (empty: none)
        public string introMovie;

        // Resources path of the AudioClip played on the main menu (empty: none)
        public string bgmMenu;
    }
}
