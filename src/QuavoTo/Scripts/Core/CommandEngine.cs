using UnityEngine;

namespace QuavoTo
{
    // The "engine" object under GameManager's Wrap: holds the loaded drama manifest;
    // the running CommandThread is its child. Passed to the modules with each command.
    public class CommandEngine : MonoBehaviour
    {
        public QuavoToManifest Manifest { get; set; }
    }
}
