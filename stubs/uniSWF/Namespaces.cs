// Stand-in for the uniSWF Flash player: namespaces the game imports without using anything from them
namespace pumpkin.tween { internal static class NamespaceMarker { } }
namespace pumpkin.tweener.plugins { internal static class NamespaceMarker { } }
namespace pumpkin.media { internal static class NamespaceMarker { } }
namespace pumpkin.utils { internal static class NamespaceMarker { } }
namespace pumpkin.ui { internal static class NamespaceMarker { } }
namespace pumpkin.system { internal static class NamespaceMarker { } }
namespace pumpkin.swf.extras { internal static class NamespaceMarker { } }
namespace pumpkin.display.utils { internal static class NamespaceMarker { } }
