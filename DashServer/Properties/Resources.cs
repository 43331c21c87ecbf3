/*
 * Exposes the application icon from an embedded manifest resource; each read of the property
 * builds a new Icon from a fresh stream.
 */
namespace DashServer.Properties
{
    internal class Resources
    {
        internal static global::System.Drawing.Icon draneno_icon
        {
            get
            {
                return new global::System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("DashServer.Properties.draneno_icon.ico"));
            }
        }
    }
}
