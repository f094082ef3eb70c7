namespace WELVATOR
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Texts of the controls, from UGStrings.resx.
    /// </summary>
    internal class UGStrings
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Built on first use; every later lookup reuses the same manager.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("WELVATOR.UGStrings", typeof(UGStrings).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// While null, each lookup uses the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>The message shown when the database cannot be read; "\n" marks its line breaks.</summary>
        internal static string NdrFormText
        {
            // GetString gives null when the resource is missing.
            get { return ResourceManager.GetString("NdrFormText", Culture); }
        }

        /// <summary>The address of the support site.</summary>
        internal static string SiteUrl
        {
            get { return ResourceManager.GetString("SiteUrl", Culture); }
        }
    }
}
