using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;

namespace injector
{
    public class FolderTypeIcon
    {
        /// <summary>
        /// Pairs a folder type string with the icon shown for it.
        /// </summary>
        public FolderTypeIcon(string type, IconID icon)
        {
            this.mFolderType = type;
            this.mIconID = icon;
        }

        public string mFolderType { get; set; }
        public IconID mIconID { get; set; }
    }
}
