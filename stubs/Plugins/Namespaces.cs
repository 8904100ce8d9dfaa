// Stand-in for plug-in namespaces the game imports but takes nothing from (TinyJSON, LibU3DXT, U3DXT.*, og.assets.manager, CielaSpike).
using System;

namespace TinyJSON { internal static class Placeholder { } }
namespace LibU3DXT { internal static class Placeholder { } }
namespace U3DXT.Components { internal static class Placeholder { } }
namespace og.assets.manager { internal static class Placeholder { } }
namespace CielaSpike { internal static class Placeholder { } }

namespace U3DXT.iOS.Social
{
	// Argument of the iOS share-completed event (AppManager has a handler, never subscribed).
	public class ShareCompletedEventArgs : EventArgs
	{
	}
}
