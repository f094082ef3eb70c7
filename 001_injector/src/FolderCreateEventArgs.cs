using System;
using AsyncClient.DataTypes.Full;
using AsyncClient.DataTypes.Enums;

namespace injector
{
    /// <summary>
    /// Carries the node of a newly created folder to event handlers; the node is fixed at
    /// construction.
    /// </summary>
    public class FolderCreateEventArgs : EventArgs
    {
        public readonly NodeInfo Node;

        public FolderCreateEventArgs(NodeInfo node)
        {
            Node = node;
        }
    }

}
