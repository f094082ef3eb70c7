namespace WELVATOR.UGControls
{
    using AsyncClient.DataTypes.Full;

    /// <summary>
    /// A node of the folder tree with what is known of its children and items so far.
    /// </summary>
    public class UGTreeNode
    {
        public NodeInfo node_info;
        public string Name;
        public int TotalNodesCount;
        /// <summary>
        /// Each Got flag says whether its count has arrived; until then the count field is 0, not a
        /// real count.
        /// </summary>
        public bool SubnodesCountGot;
        public bool NodesAsked;
        public int TotalItemsCount;
        public bool ItemsCountGot;

        public UGTreeNode(string name, NodeInfo nodeInfo)
        {
            Name = name;
            node_info = nodeInfo;
        }
    }
}
