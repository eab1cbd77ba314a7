// Namespaces that files import but from which they use no type
// (DebugManager: Network, DeeplinksManager: Notification, IndividualScreen: Spine.Unity,
// CameraModule, CanvasModule and SceneStateManager: UnityEngine.Networking).
namespace Network { }
namespace Notification { }
namespace Spine.Unity { }
namespace UnityEngine.Networking { }
