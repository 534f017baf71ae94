namespace MobilePrint.Properties
{
    using System.Drawing;

    /// <summary>
    /// The program's resources. The tray icon is a blank placeholder (Properties/icon.ico).
    /// </summary>
    internal static class Resources
    {
        internal static Icon icon
        {
            get
            {
                using (System.IO.Stream s = typeof(Resources).Assembly.GetManifestResourceStream("MobilePrint.Properties.icon.ico"))
                    return new Icon(s);
            }
        }
    }
}
