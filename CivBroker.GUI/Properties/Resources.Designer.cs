// Strongly typed access to Resources.resx: the window's icon and picture.
#nullable enable

namespace CivBroker.GUI.Properties;

internal class Resources
{
    private static global::System.Resources.ResourceManager? resourceMan;

    internal static global::System.Resources.ResourceManager ResourceManager =>
        resourceMan ??= new global::System.Resources.ResourceManager("CivBroker.GUI.Properties.Resources", typeof(Resources).Assembly);

    internal static global::System.Drawing.Bitmap GhostBroker =>
        (global::System.Drawing.Bitmap)ResourceManager.GetObject("GhostBroker")!;

    internal static global::System.Drawing.Icon GhostBrokerIcon =>
        (global::System.Drawing.Icon)ResourceManager.GetObject("GhostBrokerIcon")!;
}
