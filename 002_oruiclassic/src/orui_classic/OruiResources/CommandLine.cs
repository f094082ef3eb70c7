namespace orui_classic.OruiResources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Texts of the console mode, from CommandLine.resx.
    /// </summary>
    internal class CommandLine
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Built on first use; every later lookup reuses the same manager.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("orui_classic.OruiResources.CommandLine", typeof(CommandLine).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// While null, each lookup uses the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>"Indexing time: "</summary>
        internal static string IndexingTimeMsg
        {
            // GetString gives null when the resource is missing.
            get { return ResourceManager.GetString("IndexingTimeMsg", Culture); }
        }

        /// <summary>"Starting indexing: "</summary>
        internal static string StartingIndexingMsg
        {
            get { return ResourceManager.GetString("StartingIndexingMsg", Culture); }
        }
    }
}
