// Stand-in placeholders for namespaces the game imports but never uses (DOTween, Firebase Messaging, UnityEngine.Sprites).
namespace DG.Tweening { internal static class Placeholder { } }
namespace Firebase.Messaging { internal static class Placeholder { } }
namespace UnityEngine.Sprites { internal static class Placeholder { } }
