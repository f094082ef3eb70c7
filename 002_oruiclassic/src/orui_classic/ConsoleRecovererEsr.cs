/*
 * Runs a command-line session against an EDB through a UGController and returns an exit value.
 * CheckEsrParametrs reads one mode switch, the requested IDs and the other options. StartRecover
 * connects the controller, and RecoverESR then polls _operationCompleted every 100 ms before
 * returning _esrResult. Controller callbacks build a tree of nodes in _nodeList, link each
 * requested ID in _esrItems to its node, and ask for more data as the mode needs it. The modes
 * work as follows: _Lh prints child folders, _Lm prints messages and _Fd prints folder details; _E
 * and _Pm recover items into EsrOutDir; _Ea saves attachments; _S runs a search. The callbacks
 * share the counters and flags below and lock the shared lists with Monitor around every walk.
 */
namespace orui_classic
{
    using AsyncClient;
    using AsyncClient.DataTypes.Enums;
    using AsyncClient.DataTypes.Full;
    using AsyncClient.SearchSystem;
    using orui_classic.OruiResources;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using WELVATOR;
    using WELVATOR.UGControls;
    using WELVATOR.UserControls;
    using ZetaLongPaths;
    using FileInfo = AsyncClient.DataTypes.Full.FileInfo;

    internal class ConsoleRecovererEsr : ConsoleRecoverer
    {
        /// <summary>
        /// Description.Id of the tree root. It is also the only bare number the items switch
        /// accepts, and that number selects the root as a requested folder.
        /// </summary>
        private const int RootId = 1;
        /// <summary>
        /// Created in CheckEsrParametrs, so switches such as the encoding can set its properties
        /// before InitEsrController connects it.
        /// </summary>
        private UGController _controller;
        private bool _cannotUseEmailMsgShown;
        private string EsrOutDir;
        private string EsrOutFile;
        /// <summary>
        /// Set by OnRealtimeIndexEnded. CheckPmEndCollection does not start saving before it is
        /// true.
        /// </summary>
        private bool _indexCompleted;
        private bool _incorrectItemMsgShown;
        private bool _invalidSearchQueryParamMsgShown;
        private bool _isDateFromSet;
        private bool _isDateToSet;
        /// <summary>
        /// Cleared by the first StartPmSaving call that has something to save, so the start message
        /// is printed and saving is started only once.
        /// </summary>
        private bool _isFirstSaving = true;
        /// <summary>
        /// Stays true until DisplayResults or WriteMessage prints a line. The listing modes print
        /// "No results." only while it is still true.
        /// </summary>
        private bool _isNoResults = true;
        private bool _itemsNotFountMsgShown;
        private EsrParametrs _esrParameter;
        private bool _operationCompleted;
        private bool _parametrIsSet;
        private bool _isRecursive;
        /// <summary>
        /// Batch size for page export, taken from the items-count switch. A value of zero or less
        /// makes StartPmSaving report that there is nothing to export.
        /// </summary>
        private int _itemsCount;
        /// <summary>
        /// How many more IDs page export may still send. It starts equal to _itemsCount and each
        /// batch lowers it until it reaches 0.
        /// </summary>
        private int _remainingItemsCount;
        /// <summary>
        /// Holds every line written before an output file is known. The output-file switch replays
        /// it into the file.
        /// </summary>
        private List<string> _messagesList = new List<string>();
        /// <summary>
        /// Set when the items switch holds the bare root ID; the first node received is then added
        /// to _esrItems as a folder.
        /// </summary>
        private bool _needAddRootItem;
        private int _searchFoundCount;
        private int _searchReceivedCount;
        private bool _isSearchCompleted;
        /// <summary>
        /// Value returned by RecoverESR. Callbacks set it to 1, 2 or 3 in the cases below, and it
        /// stays 0 when none of them occurs.
        /// </summary>
        private int _esrResult;
        /// <summary>
        /// Requested IDs, kept in command-line order. The entries are structs, so every change is
        /// made on a copy and written back by index.
        /// </summary>
        private List<ItemStruct> _esrItems = new List<ItemStruct>();
        /// <summary>
        /// Tree built from the node callbacks; its single top entry is the first node received.
        /// </summary>
        private List<TreeNodeStruct> _nodeList = new List<TreeNodeStruct>();
        /// <summary>
        /// Filled from the query switch in ParseEsrParametrs, before any mode switch is handled.
        /// </summary>
        private QueryStruct _searchFields;
        readonly Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Queue of message IDs waiting for page export. Batches are taken from its front.
        /// </summary>
        private readonly List<ObjId> _pmItems = new List<ObjId>();
        /// <summary>
        /// Held while CheckEndOperation prints a listing.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// FindIn collects the requested folders for indexing, and StartSearch rebuilds FindFields.
        /// </summary>
        private readonly FindQuery _searchQuery = new FindQuery();
        /// <summary>
        /// Message IDs sent for an existence check whose reply has not come in yet. OnGotDataInfo
        /// uses this list to tell such replies from attachment replies.
        /// </summary>
        private readonly List<ObjId> _checkEmailItemsStruct = new List<ObjId>(); 

        public ConsoleRecovererEsr(string[] args) : base(args)
        {
        }

        private void InitEsrController()
        {
            // Every handler is attached before ConnectConsoleRecoverer, so callbacks raised by the
            // connection find them in place. TreeRootGot and NodeGot share OnGetNode, which treats
            // the first node it receives as the root.
            _controller.ConsoleRecoverer = true;
            _controller.TreeRootGot += OnGetNode;
            _controller.NodeGot += OnGetNode;
            _controller.SubCntGot += OnSubCntGot;
            _controller.ItemsCntGot += OnItemsCntGot;
            _controller.ItemGot += ItemGot;
            _controller.NotifyGot += OnGotNotify;
            _controller.RecoverFinished += OnRecoverFinished;
            _controller.DataPreviewGot += OnGotDataInfo;
            _controller.StartedSearch += OnStartedSearch;
            _controller.SearchItemGot += SearchItemGot;
            _controller.UseOpenCache = true;
            _controller.RealtimeIndexEnded += OnRealtimeIndexEnded;
            if (_esrParameter == EsrParametrs._Pm)
            {
                // The start message is written only for page export. WriteTime in StartIndexing
                // reports the open time in every mode.
                WriteText(Inst.Resource("App/Resources/DllStrings/"+Inst.CurrentProduct+"/StartOpenEDBMsg", "Starting opening EDB: ") + DateTime.Now);
            }
            // The stopwatch measures the open time that StartIndexing reports through WriteTime.
            _stopWatch.Reset();
            _stopWatch.Start();

            // Only the first entry of _FilePaths is opened.
            _controller.ConnectConsoleRecoverer(_FilePaths[0]);
            _controller.SetFilter(0, false);
        }

        /// <summary>
        /// Runs when indexing of the requested folders ends. Search mode starts its query only now.
        /// Page export may now start saving, because CheckPmEndCollection waits for
        /// _indexCompleted.
        /// </summary>
        private QueryState OnRealtimeIndexEnded(IndexTask task)
        {
            _indexCompleted = true;
            WriteTime(OruiResources.CommandLine.IndexingTimeMsg);
            if (_esrParameter == EsrParametrs._S)
            {
                StartSearch();
            }
            if (_esrParameter == EsrParametrs._Pm)
            {
                CheckPmEndCollection();
            }

            return QueryState.Finishing;
        }

        private int RecoverESR()
        {
            // With no requested ID there is nothing to do, unless the mode is search or the root
            // was requested. Result 3 ends the run. The message is skipped when ParseItem has
            // already reported a bad or refused ID.
            if ((_esrItems.Count == 0) && (_esrParameter != EsrParametrs._S) && !_needAddRootItem)
            {
                if (!_incorrectItemMsgShown && !_cannotUseEmailMsgShown)
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ItemListNotSetMsg", "Empty /items parameter."));
                _operationCompleted = true;
                _esrResult = 3;
            }
            // The modes that write files need an existing output directory; otherwise result 3
            // ends the run.
            if((_esrParameter == EsrParametrs._E || _esrParameter == EsrParametrs._Ea || _esrParameter == EsrParametrs._Pm)
                && (string.IsNullOrEmpty(EsrOutDir) || !ZlpIOHelper.DirectoryExists(EsrOutDir)))
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SetOutputPathMsg", "Enter output path and try again."));
                _operationCompleted = true;
                _esrResult = 3;
            }

            // Blocks the calling thread until a callback sets _operationCompleted; the 100 ms
            // sleep keeps the wait from spinning. If no callback ever sets the flag, this loop
            // does not return.
            while(!_operationCompleted)
            {
                Thread.Sleep(100);
            }

            return _esrResult;
        }

        private QueryState OnGotNotify(Notify data)
        {
            try
            {
                // The CheckItems notice first sends every requested message for an existence
                // check. In _E mode all requested IDs, messages and folders alike, then go into
                // one recover request to EsrOutDir, as the copy made by GetItemsIdList.
                if (data.Code == NotifyCode.CheckItems)
                {
                    CheckEmailItems();

                    if (_esrParameter == EsrParametrs._E)
                    {
                        Recover recData = new Recover { Fname = EsrOutDir, Items = GetItemsIdList() };
                        UGController.SetEncoding(ref recData, _controller);
                        _controller.m_client.Recover(recData);
                    }
                    else if (_esrParameter == EsrParametrs._Ea)
                    {
                        // In _Ea mode each requested message is asked for again, so each message
                        // ID is requested twice. OnGotDataInfo treats the reply that still finds
                        // the ID in _checkEmailItemsStruct as the existence check and the other
                        // reply as attachment data.
                        bool lockWasTaken = false;
                        try
                        {
                            Monitor.Enter(_esrItems, ref lockWasTaken);
                            foreach (ItemStruct item in _esrItems)
                            {
                                if (item.Type == ItemType.Email)
                                {
                                    //Obtain the email attachments.
                                    _controller.GetDataItem(item.Id, false);
                                }
                            }
                        }
                        finally
                        {
                            if (lockWasTaken) Monitor.Exit(_esrItems);
                        }
                    }
                }
                if (data.Code == NotifyCode.StartIndexing)
                {
                    StartIndexing();
                }

                if (data.Code == NotifyCode.Error)
                {
                    // The resource text holds literal backslash-n markers. Each pair becomes one
                    // space and each single marker is removed, so the notice prints on one line.
                    // Result 2 then ends the run.
                    WriteText(UGStrings.NdrFormText.Replace("\\n\\n", " ").Replace("\\n", ""));
                    WriteText(UGStrings.SiteUrl);
                    _esrResult = 2;
                    _operationCompleted = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the controller gets
                // QueryState.Finishing in every case.
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnGotNotify error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        private void StartIndexing()
        {
            WriteTime(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/OpenEDBTimeMsg", "EDB open time: "));
            // Without a root there is no tree to work on, so result 1 ends the run.
            if (_nodeList.Count == 0)
            {
                WriteText("No nodes received.");
                _operationCompleted = true;
                _esrResult = 1;
                return;
            }
            // OnSubCntGot skips the root, so the root's child total is set here from the children
            // received so far. CheckAllNodesGot compares against this value.
            TreeNodeStruct tempNode = _nodeList[0];
            tempNode.Node.TotalNodesCount = tempNode.SubNodes.Count;
            tempNode.Node.SubnodesCountGot = true;
            // Only search and page export index. The other modes work from the tree callbacks
            // alone.
            if(_esrParameter != EsrParametrs._S && _esrParameter != EsrParametrs._Pm) return;

            // Requested folders become the indexing scope, and requested messages are not added.
            // When no folder was requested, FindIn stays empty.
            if (_esrParameter == EsrParametrs._Pm || _esrParameter == EsrParametrs._S)
                foreach (var itemStruct in _esrItems)
                {
                    if (itemStruct.Type == ItemType.Folder)
                    {
                        _searchQuery.FindIn.Add(itemStruct.Id);
                    }
                }

            // The task gets its own copy of FindIn. The stopwatch restarts here, so
            // OnRealtimeIndexEnded reports the indexing time alone.
            IndexTask task = new IndexTask { Id = new List<ObjId>(_searchQuery.FindIn), IndexLevel = 1, SearchId = 1 };
            WriteText(OruiResources.CommandLine.StartingIndexingMsg + DateTime.Now);
            _stopWatch.Reset();
            _stopWatch.Start();
            _controller.StartRealtimeSearch(task);
        }

        private void WriteTime(string action)
        {
            // The stopwatch stays stopped until a caller resets and starts it. Example: 1 h 2 min
            // 3.456 s prints as "01:02:03.45", because the milliseconds are cut to hundredths by
            // the division by 10. Whole days are not shown.
            _stopWatch.Stop();
            TimeSpan ts = _stopWatch.Elapsed;

            var elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);

            WriteText(action + elapsedTime);
        }

        private List<ObjId> GetItemsIdList()
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                // The IDs are copied under the lock, so the recover request gets a list that no
                // other callback changes.
                List<ObjId> returnValue = new List<ObjId>();
                foreach (ItemStruct item in _esrItems)
                {
                    returnValue.Add(item.Id);
                }
                return returnValue;
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
        }

        /// <summary>
        /// In plain export, a finished recover ends the run. In page export, another batch is
        /// started until _remainingItemsCount reaches 0 or no item is left in the queue.
        /// </summary>
        private QueryState OnRecoverFinished()
        {
            try
            {
                if (_esrParameter == EsrParametrs._E)
                {
                    _operationCompleted = true;
                }
                else if (_esrParameter == EsrParametrs._Pm)
                {
                    // Either condition ends the run. The stopwatch was restarted when saving
                    // began, so the reported time covers every batch.
                    if ((_remainingItemsCount == 0) || (_pmItems.Count == 0))
                    {
                        WriteTime(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SaveTimeConsoleMsg", "Save time: "));
                        _operationCompleted = true;
                    }
                    else
                    {
                        StartPmSaving();
                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnRecoverFinished error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        private QueryState OnGetNode(NodeInfo node, string toElement)
        {
            try
            {
                // The first call, whether from TreeRootGot or NodeGot, becomes the root. When the
                // bare root ID was requested, the root is added as a folder item before
                // CheckNodeIsItem runs, so it is linked to its node at once.
                if (_nodeList.Count == 0)
                {
                    if(_needAddRootItem)
                    {
                        ItemStruct tempItem = new ItemStruct();
                        tempItem.Id = node.Description.obj_id;
                        tempItem.Type = ItemType.Folder;
                        _esrItems.Add(tempItem);
                    }

                    TreeNodeStruct tempStruct = new TreeNodeStruct();
                    tempStruct.Node = new UGTreeNode(node.Name, node);
                    // The root is marked as having zero items already received, so OnItemsCntGot
                    // never asks for its items; only its child count is requested.
                    tempStruct.Node.ItemsCountGot = true;
                    tempStruct.Node.TotalItemsCount = 0;
                    _nodeList.Add(tempStruct);
                    CheckNodeIsItem(tempStruct);
                    _controller.GetSubCnt(node.Description.obj_id, false);
                }
                else
                {
                    // Later nodes are placed under their parent. A node whose parent is not yet in
                    // the tree is dropped.
                    TreeNodeStruct parentNode = FindNode(node.Description.Parent, _nodeList);
                    if (parentNode != null)
                    {
                        bool lockWasTaken = false;
                        try
                        {
                            Monitor.Enter(parentNode.SubNodes, ref lockWasTaken);
                            // A node already listed under the same parent is ignored, so a
                            // repeated callback adds no duplicate and sends no new requests.
                            if (!ContainNode(parentNode.SubNodes, node.Description.obj_id))
                            {
                                TreeNodeStruct tempStruct = new TreeNodeStruct();
                                tempStruct.Node = new UGTreeNode(node.Name, node);
                                parentNode.SubNodes.Add(tempStruct);
                                // OnSubCntGot skips the root, so the root's child total is kept up
                                // to date here by counting each new child.
                                if ((parentNode.Node != null) && (parentNode.Node.node_info.Description.Id == RootId))
                                {
                                    parentNode.Node.TotalNodesCount += 1;
                                }
                                // The node is linked to any matching requested ID, and then its
                                // child count and item count are requested. The replies drive
                                // OnSubCntGot and OnItemsCntGot.
                                CheckNodeIsItem(tempStruct);
                                _controller.GetSubCnt(node.Description.obj_id, false);
                                _controller.GetItemsCnt(node.Description.obj_id, false);
                            }
                        }
                        finally
                        {
                            if (lockWasTaken) Monitor.Exit(parentNode.SubNodes);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnGetNode error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        private bool ContainNode(List<TreeNodeStruct> Nodes, ObjId id)
        {
            // Matches on Id, RootId and SubId only; Type and Parent are not compared.
            foreach (TreeNodeStruct node in Nodes)
            {
                if((node.Node.node_info.Description.obj_id.Id == id.Id) && 
                    (node.Node.node_info.Description.obj_id.RootId == id.RootId) && 
                    (node.Node.node_info.Description.obj_id.SubId == id.SubId))
                {
                    return true;
                }
            }
            return false;
        }

        private bool CheckNodeIsItem(TreeNodeStruct node)
        {
            bool returnValue = false;
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                // Every matching requested entry is linked, not only the first, and the loop goes
                // on after a match. The write-back by index is needed because ItemStruct is a
                // struct.
                for (int counter = 0; counter < _esrItems.Count; counter++)
                {
                    ItemStruct item = _esrItems[counter];
                    if ((item.Id.Id == node.Node.node_info.Description.Id) && (item.Id.SubId == node.Node.node_info.Description.SubId)
                        && (item.Id.RootId == node.Node.node_info.Description.RootId))
                    {
                        item.Item = node;
                        _esrItems[counter] = item;

                        returnValue = true;
                    }
                }
                return returnValue;
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
        }

        private bool ContainsId(ObjId id)
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                foreach(ItemStruct item in _esrItems)
                {
                    if ((item.Id.Id == id.Parent.Id) && (item.Id.RootId == id.Parent.RootId) && (item.Id.SubId == id.Parent.SubId))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
        }

        private QueryState OnGotDataInfo(ObjId obj, DataInfo data, bool is_node, string toElement)
        {
            try
            {
                // A reply counts as an existence check when its ID is still waiting in
                // _checkEmailItemsStruct. The ID is removed, so any later reply for it takes the
                // attachment route.
                bool isNotAttachment = true;
                bool lockWasTaken = false;
                try
                {
                    Monitor.Enter(_checkEmailItemsStruct, ref lockWasTaken);
                    if(_checkEmailItemsStruct.Contains(obj))
                    {
                        isNotAttachment = false;
                        _checkEmailItemsStruct.Remove(obj);
                        // A message with no view is taken as not found. It is dropped from
                        // _esrItems, result 1 is set and the handler returns at once. In page
                        // export, a message that has views joins the save queue instead.
                        if(data.Views.Count == 0)
                        {
                            bool lockWasTaken2 = false;
                            try
                            {
                                Monitor.Enter(_esrItems, ref lockWasTaken2);
                                for (int counter = 0; counter < _esrItems.Count; counter++)
                                {
                                    if (_esrItems[counter].Id == obj)
                                    {
                                        if (!_itemsNotFountMsgShown)
                                            WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SomeItemNoteFoundMsg", "Item(s) not found."));
                                        _itemsNotFountMsgShown = true;
                                        _esrResult = 1;
                                        _esrItems.RemoveAt(counter);
                                        return QueryState.Finishing;
                                    }
                                }
                            }
                            finally
                            {
                                if (lockWasTaken2) Monitor.Exit(_esrItems);
                            }
                        }
                        else if (_esrParameter == EsrParametrs._Pm)
                        {
                            _pmItems.Add(obj);
                        }
                    }
                }
                finally
                {
                    if (lockWasTaken) Monitor.Exit(_checkEmailItemsStruct);
                }


                // Attachment export saves every file of each Attachments view into EsrOutDir,
                // under a name passed through GetValidateFileName. Files with the same name map to
                // the same path.
                if (isNotAttachment && (_esrParameter == EsrParametrs._Ea))
                {
                    foreach(Data tempData in data.Views)
                    {
                        if (tempData.Type == ViewMode.Attachments)
                        {
                            foreach(FileInfo file in tempData.Files)
                            {
                                string fileName = file.Name;
                                fileName = Installation.GetValidateFileName(fileName);
                                string fullFileName = Path.Combine(EsrOutDir, fileName);
                                UGController.SaveAttachFile(file, fullFileName, _controller);
                            }
                        }
                    }

                    // A reply for a requested message marks that message as done. For any other
                    // reply, the parent folder's ItemsAttachExtract counter goes up, and
                    // CheckParams compares that counter with the folder's item count.
                    bool itemFinderLockWasTaken = false;
                    bool itemFoundFlag=false;
                    try 
                    {
                        Monitor.Enter(_esrItems, ref itemFinderLockWasTaken);
                        for (int counter = 0; counter < _esrItems.Count; counter++)
                        {
                            if ((_esrItems[counter].Type == ItemType.Email) &&
                                (_esrItems[counter].Id.Id == obj.Id) && 
                              (_esrItems[counter].Id.RootId == obj.RootId) && 
                              (_esrItems[counter].Id.SubId == obj.SubId))
                            {
                                ItemStruct tempItem = _esrItems[counter];
                                tempItem.IsCompleted = true;
                                _esrItems[counter] = tempItem;
                                itemFoundFlag = true;
                                break;
                            }
                        }
                    } 
                    finally
                    {
                        if (itemFinderLockWasTaken) Monitor.Exit(_esrItems);
                    }
                    if(!itemFoundFlag)
                    {
                        TreeNodeStruct parent =FindNode(obj.Parent, _nodeList);
                        if (parent != null)
                        {
                            parent.ItemsAttachExtract++;
                        }
                    }
                }
            
                // Any reply may be the last one a mode waits for, so the end check runs after each
                // one.
                CheckEndOperation();
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnGotDataInfo error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
            
        }

        private QueryState OnSubCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                TreeNodeStruct node = FindNode(obj, _nodeList);
                // The root is skipped here; its child total comes from OnGetNode and
                // StartIndexing.
                if ((node != null) && (node.Node.node_info.Description.Id != RootId))
                {
                    node.Node.SubnodesCountGot = true;
                    node.Node.TotalNodesCount = count;
                    // A node with children gets its next layer requested, except in search mode,
                    // which never walks below the first layer. Example: a count of 3 leads to
                    // GetSubLayer, and each of the three children then arrives through OnGetNode
                    // and triggers its own count requests.
                    if ((count > 0) && (_esrParameter != EsrParametrs._S))
                    {
                        node.Node.NodesAsked = true;
                        _controller.GetSubLayer(obj, false);
                    }
                    else if (CheckAllNodesGot(_nodeList))
                    {
                        // Once the whole tree is complete, requested folders that never matched a
                        // node are flagged as not found.
                        CheckExistsItems();
                        if (_esrParameter == EsrParametrs._Pm)
                        {
                            // A folder that is not found no longer holds up the saving.
                            CheckPmEndCollection();
                        }
                    }
                    CheckEndOperation();
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnSubCntGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        private bool CheckAllNodesGot(List<TreeNodeStruct> nodeList)
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(nodeList, ref lockWasTaken);
                // Works recursively. A node is complete when its child count has arrived, it holds
                // exactly that many children, and all of its children are complete. An empty list
                // counts as complete. Nested lists are locked while the outer list is held, and
                // Monitor lets the same thread enter again.
                foreach (TreeNodeStruct node in nodeList)
                {
                    if (!node.Node.SubnodesCountGot || (node.SubNodes.Count != node.Node.TotalNodesCount))
                    {
                        return false;
                    }
                    if (!CheckAllNodesGot(node.SubNodes))
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(nodeList);
            }
        }

        private void CheckExistsItems()
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                for (int counter = 0; counter < _esrItems.Count; counter++)
                {
                    ItemStruct esrItem = _esrItems[counter];
                    // Messages are skipped here, because data replies check their existence. Each
                    // unlinked folder is flagged, result 1 is set, and the notice is printed once
                    // per run.
                    if ((esrItem.Type != ItemType.Email) && (esrItem.Item == null))
                    {
                        esrItem.ItemNotFind = true;
                        _esrItems[counter] = esrItem;
                        if (!_itemsNotFountMsgShown)
                        WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/SomeItemNoteFoundMsg", "Item(s) not found."));
                        _itemsNotFountMsgShown = true;
                        _esrResult = 1;
                    }
                }
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
        }

        private QueryState OnItemsCntGot(ObjId obj, int count, string toElement)
        {
            try
            {
                TreeNodeStruct node = FindNode(obj, _nodeList);
                // Handled only once per node. The root never passes, because OnGetNode marks its
                // count as received.
                if ((node != null) && !node.Node.ItemsCountGot)
                {
                    node.Node.ItemsCountGot = true;
                    node.Node.TotalItemsCount = count;
                    // Items are fetched only for requested folders, or with the recursive switch
                    // also for their descendants, and never in search mode.
                    if ((count > 0) && ItemInItemsList(obj) && (_esrParameter != EsrParametrs._S))
                    {
                        _controller.GetItems(obj, false);
                    }
                    else if ((_esrParameter == EsrParametrs._Pm) && ItemInItemsList(obj))
                    {
                        // An empty folder brings no ItemGot that would start the saving.
                        CheckPmEndCollection();
                    }
                    CheckEndOperation();
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnItemsCntGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        private QueryState ItemGot(ItemInfo item, string toElement)
        {
            try
            {
                // Items are filed under their parent node, and an item whose parent is not in the
                // tree is ignored. In _Ea mode each item's data is requested for its attachments.
                // In _Pm mode each item ID is queued before the start check runs. SearchItemGot
                // also forwards replies here in the modes other than search.
                TreeNodeStruct node = FindNode(item.Description.Parent, _nodeList);
                if (node != null)
                {
                    node.Items.Add(item);
                    if (_esrParameter == EsrParametrs._Ea)
                    {
                        _controller.GetDataItem(item.Description.obj_id, false);
                    }
                    if (_esrParameter == EsrParametrs._Pm)
                    {
                        _pmItems.Add(item.Description.obj_id);
                        CheckPmEndCollection();
                    }
                }
                CheckEndOperation();
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] ItemGot error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        /// <summary>
        /// Saving starts only after every requested folder that was found (with the recursive
        /// switch, and its descendants) has received all of its items and indexing has finished,
        /// and only once. Requested messages do not hold up the start.
        /// </summary>
        private void CheckPmEndCollection()
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                bool returnValue = true;
                foreach (ItemStruct item in _esrItems)
                {
                    // An entry not yet linked to a node fails CheckParams. It holds up the start
                    // unless it is flagged as not found or is a message.
                    if (!CheckParams(item.Item) && !item.ItemNotFind)
                    {
                        if (item.Type != ItemType.Email)
                        {
                            returnValue = false;
                            break;
                        }
                    }
                }
                if (returnValue && _indexCompleted && _isFirstSaving)
                {
                    // The save time is measured from here.
                    _stopWatch.Reset();
                    _stopWatch.Start();
                    StartPmSaving();
                }
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
        }

        /// <summary>
        /// Splits the saving into batches. If the queue already holds the requested count, one
        /// batch of exactly that size is sent. Otherwise the whole queue is sent and the remainder
        /// is reduced, and later calls send the items queued since.
        /// </summary>
        private void StartPmSaving()
        {
            // An empty queue or a batch size of zero or less ends the run with result 1. Without
            // the items-count switch _itemsCount stays 0, so page export needs that switch.
            if ((_pmItems.Count == 0) || (_itemsCount <= 0))
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/NoItemForSavingMsg", "No items for exporting."));
                _esrResult = 1;
                _operationCompleted = true;
                return;
            }
            if (_isFirstSaving)
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/"+Inst.CurrentProduct+"/StartSavingMsg", "Starting saving: ") + DateTime.Now);
                _isFirstSaving = false;
            }

            // Example: with a count of 50 and 80 queued items before any batch, the first 50 are
            // saved and no further batch follows.
            if ((_pmItems.Count >= _itemsCount) && (_remainingItemsCount == _itemsCount))
            {
                _remainingItemsCount = 0;
                StartPmSaving(_itemsCount);
                return;
            }

            // Example: with a count of 50 and 30 queued items, 30 are saved and 20 remain. Each
            // batch takes its items off the queue, so the next one starts with new items.
            if(_remainingItemsCount >= _pmItems.Count)
            {
                _remainingItemsCount -= _pmItems.Count;
                this.StartPmSaving(_pmItems.Count);
                return;
            }

            // Example: with a count of 50, 30 IDs saved earlier leave 20 remaining. If 25 are now
            // queued, 20 are sent and 5 stay in the queue. The remainder drops to 0, so the next
            // finished recover ends the run.
            StartPmSaving(_remainingItemsCount);
            
            _remainingItemsCount = 0;
        }

        /// <summary>
        /// Sends the first itemsCount queued IDs as one recover request into EsrOutDir and takes
        /// them off the queue. itemsCount must not exceed _pmItems.Count.
        /// </summary>
        private void StartPmSaving(int itemsCount)
        {
            var pmItemsArray = new ObjId[itemsCount];
            Array.Copy(_pmItems.ToArray(), pmItemsArray, itemsCount);
            _pmItems.RemoveRange(0, itemsCount);
            Recover recData = new Recover { Fname = EsrOutDir, Items = new List<ObjId>(pmItemsArray) };
            UGController.SetEncoding(ref recData, _controller);
            _controller.m_client.Recover(recData);
        }

        private TreeNodeStruct FindNode(BaseId nodeId, List<TreeNodeStruct> nodes)
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(nodes, ref lockWasTaken);
                // Searches depth first by the three base_id parts, locking each list while it is
                // searched. Returns null when no node matches, and callers treat that as a node
                // not in the tree.
                foreach (TreeNodeStruct node in nodes)
                {
                    if ((node.Node.node_info.Description.base_id.Id == nodeId.Id) && (node.Node.node_info.Description.base_id.RootId == nodeId.RootId) && (node.Node.node_info.Description.base_id.SubId == nodeId.SubId))
                    {
                        return node;
                    }
                    TreeNodeStruct subItem = FindNode(nodeId, node.SubNodes);
                    if (subItem != null)
                    {
                        return subItem;
                    }
                }
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(nodes);
            }
            return null;
        }


        

        private string ConstructID(ObjId objId, bool message = false)
        {
            // Builds the text that ParseItem reads back. It writes the Id, RootId, SubId and Type
            // in hex, then 1 for a message or 0 otherwise, a colon, and the parent's four parts in
            // hex. Example: Id 26, RootId 2, SubId 0, Type 3 as a message with parent 1-2-0-3
            // gives "1A-2-0-3-1:1-2-0-3".
            int messageId = 0;
            if(message)
            {
                messageId = 1;
            }
            return string.Format(
                "{0:X}-{1:X}-{2:X}-{3:X}-{8}:{4:X}-{5:X}-{6:X}-{7:X}",
                objId.Id,
                objId.RootId,
                objId.SubId,
                objId.Type,
             
                objId.Parent.Id,
                objId.Parent.RootId,
                objId.Parent.SubId,
                objId.Parent.Type,
                messageId);
        }

        /// <summary>
        /// Check the application arguments. 
        /// </summary>
        public override ConsoleResult CheckCmdParams(bool initConsole)
        {
            // PrepareParams receives the array by reference, so it works on a copy and changes
            // made through that reference do not reach _Arguments.
            string[] args = new string[_Arguments.Length];
            Array.Copy(_Arguments, args, _Arguments.Length);
            int startParametr = 0;
            ConsoleResult result = PrepareParams(ref args, initConsole, ref startParametr);
            if (result != ConsoleResult.OK)
            {
                return result;
            }
            // Applies when the switch at startParametr begins with _Auto and the current product
            // name matches, ignoring case. Everything after that switch is joined with single
            // spaces for CheckEsrParametrs, so ParseEsrParametrs can split on slashes rather than
            // on the word breaks of the command line. All other argument forms go to
            // ProcessParams.
            if ((args.Length > startParametr) && args[startParametr].StartsWith(_Auto) && Inst.CurrentProduct.ToLower() == "esr")
            {
                string parametrs = "";
                for (int counter = startParametr + 1; counter < args.Length; counter++)
                {
                    parametrs += args[counter] + " ";
                }

                return CheckEsrParametrs(parametrs);
            }
            result = ProcessParams(ref args, ref startParametr);
            return result;
        }

        private ConsoleResult CheckEsrParametrs(string parametrs)
        {
            try
            {
                // EsrRecoverer makes StartRecover take the EDB path instead of the base path.
                _controller = new UGController(Inst) { License = (int)License };
                EsrRecoverer = true;
                string[] esrParametrs = ParseEsrParametrs(parametrs);
                if (esrParametrs.Length == 0)
                {
                    return ConsoleResult.BadArgsCount;
                }
                // The items switch is read after the others, since the mode decides which IDs it takes.
                esrParametrs = esrParametrs.OrderBy(p => p.ToLower().StartsWith(_Items.ToString()) && !p.ToLower().StartsWith(_ItemsCount.ToString())).ToArray();
                for (int counter = 0; counter < esrParametrs.Length; counter++)
                {
                    // Only one mode switch is allowed. _parametrIsSet makes a second mode switch
                    // return BadArgsCount.
                    if (esrParametrs[counter].ToLower().StartsWith(_Lh.ToString()))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._Lh;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_Lm.ToString()))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._Lm;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_Fd.ToString()))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._Fd;
                    }
                    else if (esrParametrs[counter].ToLower() == _E.ToString())
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._E;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_Ea.ToString()))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._Ea;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_Pm.ToString()))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._Pm;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_S.ToString()))
                    {
                        if (_parametrIsSet)
                        {
                            return ConsoleResult.BadArgsCount;
                        }
                        _parametrIsSet = true;
                        _esrParameter = EsrParametrs._S;
                        // The query has already been parsed by ParseEsrParametrs, so its fields
                        // are known here. When none is set, a notice is printed and the search
                        // runs without query fields.
                        if (SearchFieldsIsNull())
                        {
                            string msg = Inst.Resource("App/Resources/DllStrings/"+Inst.CurrentProduct+"/InvalitQueryParametr", "{0} parameter is not provided or incorrect. The search will now start ignoring this parameter.");
                            msg = string.Format(msg, _Query);
                            WriteText(msg);
                        }
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_Items.ToString()) && !esrParametrs[counter].ToLower().StartsWith(_ItemsCount.ToString()))
                    {
                        // The character after the switch name is skipped, leading and trailing
                        // braces are trimmed, and the list is split at commas. Example: "{A, B}"
                        // gives ParseItem("A") and ParseItem("B"). Spaces after a comma are
                        // removed, but spaces before it are kept.
                        string itemList = esrParametrs[counter].Substring(_Items.Length + 1);
                        itemList = itemList.TrimStart('{');
                        itemList = itemList.TrimEnd('}');
                        int separator;
                        while ((separator = itemList.IndexOf(",")) != -1)
                        {
                            ParseItem(itemList.Substring(0, separator));
                            itemList = itemList.Substring(separator + 1).TrimStart(' ');
                        }
                        ParseItem(itemList);
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_R.ToString()))
                    {
                        // The recursive switch is matched by prefix and takes no value.
                        _isRecursive = true;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_ItemsCount.ToString()))
                    {
                        try
                        {
                            // A count that does not parse is logged and leaves _itemsCount at 0.
                            string tempString = esrParametrs[counter].Substring(_ItemsCount.Length + 1);
                            _itemsCount = Convert.ToInt32(tempString);
                            _remainingItemsCount = _itemsCount;
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] _ItemsCount error. " + ex.StackTrace + "  " + ex.Message);
                            continue;
                        }
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_IndexMode.ToString()))
                    {
                        // The index-mode switch is accepted and ignored. The query switch's body
                        // was already taken out by ParseEsrParametrs, so only its name arrives
                        // here.
                        continue;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_Query.ToString()))
                    {
                        continue;
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_PstEncoding.ToString()))
                    {
                        try
                        {
                            string tempString = esrParametrs[counter].Substring(_PstEncoding.Length + 1);
                            // The value is compared, ignoring case, with the EsrEncoding names. An
                            // unknown name is logged and leaves PSTEncoding unchanged.
                            if (tempString.ToLower() == EsrEncoding.Ansi.ToString().ToLower())
                            {
                                _controller.PSTEncoding = 1;
                            }
                            else if (tempString.ToLower() == EsrEncoding.Unicode.ToString().ToLower())
                            {
                                _controller.PSTEncoding = 2;
                            }
                            else
                            {
                                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] _PstEncoding error.");
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] _PstEncoding error. " + ex.StackTrace + "  " + ex.Message);
                            continue;
                        }
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_OutDir.ToString()))
                    {
                        // With nothing after the switch name, EsrOutDir keeps its previous value.
                        // A directory that does not exist is created. If creating it fails, result
                        // 3 and _operationCompleted are set, so RecoverESR returns without
                        // waiting.
                        if (esrParametrs[counter].Length > (_OutDir.Length + 1))
                        {
                            EsrOutDir = esrParametrs[counter].Substring(_OutDir.Length + 1);
                        }
                        if (!ZlpIOHelper.DirectoryExists(EsrOutDir))
                        {
                            try
                            {
                                ZlpIOHelper.CreateDirectory(EsrOutDir);
                            }
                            catch (Exception ex)
                            {
                                WriteText(string.Format(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalitOutDirParametr", "Invalid value in the {0} parameter. The path to specified directory is incorrect or directory does not exist."), _OutDir));
                                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] CreateOutDir error. " + ex.StackTrace + "  " + ex.Message);
                                _esrResult = 3;
                                _operationCompleted = true;
                            }
                        }
                    }
                    else if (esrParametrs[counter].ToLower().StartsWith(_OutputFile.ToString()))
                    {
                        // The file is created empty when it does not exist, and the lines buffered
                        // so far are then appended to it. If creating the file fails, EsrOutFile
                        // stays unset and later text keeps going to the buffer.
                        string fileName = "";
                        if (esrParametrs[counter].Length > (_OutDir.Length + 1))
                        {
                            fileName = esrParametrs[counter].Substring(_OutputFile.Length + 1);
                        }
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            if (!ZlpIOHelper.FileExists(fileName))
                            {
                                try
                                {
                                    File.Create(fileName).Dispose();
                                    EsrOutFile = fileName;
                                }
                                catch (Exception ex)
                                {
                                    Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] _OutputFile error. " + ex.StackTrace + "  " + ex.Message);
                                }
                            }
                            else
                            {
                                EsrOutFile = fileName;
                            }
                            foreach (string messages in _messagesList)
                            {
                                WriteFile(messages);
                            }
                        }
                        continue;
                    }
                    else
                    {
                        // Any other switch is stored in Program.ErrorParametr and stops parsing
                        // with BadParametr.
                        Program.ErrorParametr = esrParametrs[counter];
                        return ConsoleResult.BadParametr;
                    }
                }
                // At least one mode switch is required.
                if (!_parametrIsSet)
                {
                    return ConsoleResult.BadArgsCount;
                }
                return ConsoleResult.OK;
            }
            catch (Exception ex)
            {
                // An items or count switch with nothing after its name makes Substring throw. Such
                // failures end up here as BadParametr, except for the count and encoding switches,
                // which catch their own errors.
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] CheckEsrParametrs error. " + ex.StackTrace + "  " + ex.Message);
                return ConsoleResult.BadParametr;
            }

        }

        public override int StartRecover()
        {
            // EsrRecoverer is set only in CheckEsrParametrs, so every other argument form goes to
            // the base recoverer.
            if (EsrRecoverer)
            {
                InitEsrController();
                return RecoverESR();
            }
            else
            {
                return base.StartRecover();
            }
        }

        private bool SearchFieldsIsNull()
        {
            // The dates are judged by their flags, because unset DateTime fields still hold the
            // default value.
            if (string.IsNullOrEmpty(_searchFields.HasWords) &&
                string.IsNullOrEmpty(_searchFields.NoWords) &&
                string.IsNullOrEmpty(_searchFields.HasAttach) &&
                string.IsNullOrEmpty(_searchFields.From) &&
                string.IsNullOrEmpty(_searchFields.To) &&
                string.IsNullOrEmpty(_searchFields.Subject) &&
                !_isDateFromSet &&
                !_isDateToSet)
            {
                return true;
            }
            return false;
        }

        private string[] ParseEsrParametrs(string parametrs)
        {
            bool queryParametrGot = false;
            List<string> returnValue = new List<string>();
            parametrs = parametrs.TrimEnd(' ');
            parametrs = parametrs.TrimStart(' ');
            // Cuts the string into switches at each slash that is not the first character.
            // Example: "/a x /b y" gives "/a x" and "/b y". The last piece is added whole when no
            // later slash is found.
            while (true)
            {
                int position1 = parametrs.IndexOf("/");
                // Only the first query switch is handled. The two characters after its name are
                // skipped, and the body runs to the first closing brace. The string is rebuilt
                // with the name kept and the body plus three surrounding characters removed, so
                // slashes inside the braces cannot split it. Without a closing brace nothing is
                // removed.
                if ((position1 != -1) && parametrs.Substring(position1).ToLower().StartsWith(_Query) && !queryParametrGot)
                {
                    string temp = parametrs.Substring(position1 + (_Query.Length + 2));
                    int position2 = temp.IndexOf("}");
                    if (position2 != -1)
                    {
                        temp = temp.Substring(0, position2);
                        ParseQueryParam(temp);
                        queryParametrGot = true;
                        parametrs = parametrs.Substring(0, position1 + _Query.Length) + parametrs.Substring(position1 + _Query.Length + 3 + temp.Length);
                    }
                }
                // A leading slash belongs to the current switch, so the cut goes at the next slash
                // after it.
                if (position1 == 0)
                {
                    position1 = parametrs.Substring(1).IndexOf("/");
                    if (position1 != -1)
                    {
                        position1++;
                    }
                }
                if (position1 == -1)
                {
                    returnValue.Add(parametrs);
                    break;
                }
                else
                {
                    returnValue.Add(parametrs.Substring(0, position1).TrimStart(' ').TrimEnd(' '));
                    parametrs = parametrs.Substring(position1);
                }

            }
            return returnValue.ToArray();
        }

        private void ParseQueryParam(string str)
        {
            // Fields are separated by '|', trimmed of spaces and semicolons, and must split into
            // exactly two parts at '='; names are compared ignoring case. Example: "from=a |
            // subject=b" sets From and Subject. Any bad field sets result 1, and the notice is
            // printed once per run.
            foreach (string field in str.Split('|'))
            {
                string temp = field;
                temp = temp.Trim(' ').Trim(';');
                if (!string.IsNullOrEmpty(temp))
                {
                    string[] tempFields = temp.Split('=');
                    if (tempFields.Length != 2)
                    {
                        if (!_invalidSearchQueryParamMsgShown)
                        WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                        _invalidSearchQueryParamMsgShown = true;
                        _esrResult = 1;
                    }
                    else
                    {
                        switch (tempFields[0].ToLower())
                        {
                            case "has_words":
                                _searchFields.HasWords = tempFields[1];
                                break;
                            case "no_words":
                                _searchFields.NoWords = tempFields[1];
                                break;
                            case "has_attach":
                                // Values that start with "true" or "false", in any case, become
                                // "1" or "0".
                                if (tempFields[1].ToLower().StartsWith("true"))
                                {
                                    _searchFields.HasAttach = "1";
                                }
                                else
                                {
                                    if (tempFields[1].ToLower().StartsWith("false"))
                                    {
                                        _searchFields.HasAttach = "0";
                                    }
                                    else
                                    {
                                        if (!_invalidSearchQueryParamMsgShown)
                                        WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                        _invalidSearchQueryParamMsgShown = true;
                                        _esrResult = 1;
                                    }
                                }
                                break;
                            case "from":
                                _searchFields.From = tempFields[1];
                                break;
                            case "to":
                                _searchFields.To = tempFields[1];
                                break;
                            case "subject":
                                _searchFields.Subject = tempFields[1];
                                break;
                            case "datefrom":
                                try
                                {
                                    // DateTime.Parse uses the current culture. A failed parse
                                    // leaves the flag false and the date at MinValue.
                                    _searchFields.DateFrom = DateTime.Parse(tempFields[1]);
                                    _isDateFromSet = true;
                                }
                                catch
                                {
                                    _searchFields.DateFrom = DateTime.MinValue;
                                    if (!_invalidSearchQueryParamMsgShown)
                                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                    _invalidSearchQueryParamMsgShown = true;
                                    _esrResult = 1;
                                }
                                break;
                            case "dateto":
                                try
                                {
                                    _searchFields.DateTo = DateTime.Parse(tempFields[1]);
                                    _isDateToSet = true;
                                }
                                catch
                                {
                                    _searchFields.DateTo = DateTime.MinValue;
                                    if (!_invalidSearchQueryParamMsgShown)
                                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                    _invalidSearchQueryParamMsgShown = true;
                                    _esrResult = 1;
                                }
                                break;
                            default:
                                if (!_invalidSearchQueryParamMsgShown)
                                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidQueryParametrMsg", "Invalid search query parameter."));
                                _invalidSearchQueryParamMsgShown = true;
                                _esrResult = 1;
                                break;
                        }
                    }
                }
            }
        }

        private void ParseItem(string item)
        {
            try
            {
                // An ID with a colon has the form that ConstructID writes: at least five
                // dash-separated parts before the colon and four after. The first four parts on
                // each side are hex; the fifth part before the colon is decimal, and 1 marks a
                // message. Further parts are ignored.
                int separatorPosition = item.IndexOf(":");
                if (separatorPosition > 0)
                {
                    
                    ObjId itemId = new ObjId();
                    string[] itemParts = item.Substring(0, separatorPosition).Split('-');
                    string[] parentItemParts = item.Substring(separatorPosition + 1).Split('-');
                    if ((itemParts.Length < 5) || (parentItemParts.Length < 4))
                    {
                        throw new Exception();
                    }
                    itemId.Id = UInt64.Parse(itemParts[0], System.Globalization.NumberStyles.HexNumber);
                    itemId.RootId = UInt64.Parse(itemParts[1], NumberStyles.HexNumber);
                    itemId.SubId = UInt64.Parse(itemParts[2], System.Globalization.NumberStyles.HexNumber);
                    itemId.Type = UInt32.Parse(itemParts[3], NumberStyles.HexNumber);
                    itemId.Parent.Id = UInt64.Parse(parentItemParts[0], NumberStyles.HexNumber);
                    itemId.Parent.RootId = UInt64.Parse(parentItemParts[1], NumberStyles.HexNumber);
                    itemId.Parent.SubId = UInt64.Parse(parentItemParts[2], NumberStyles.HexNumber);
                    itemId.Parent.Type = UInt32.Parse(parentItemParts[3], NumberStyles.HexNumber);

                    ItemStruct tempItem = new ItemStruct();
                    tempItem.Id = itemId;
                    int itemType = int.Parse(itemParts[4]);
                    if (itemType == 1)
                    {
                        // Message IDs are refused in _Lh, _Lm and _Fd. This check needs the mode
                        // to be known already, which is why the items switch is sorted last.
                        if ((_esrParameter == EsrParametrs._Lh) || (_esrParameter == EsrParametrs._Lm) || (_esrParameter == EsrParametrs._Fd))
                        {
                            if (!_cannotUseEmailMsgShown)
                            WriteText(Inst.Resource("App/Resources/DllStrings/"+Inst.CurrentProduct+"/BadItemMsg", "Cannot use email IDs in this parameter."));
                            _cannotUseEmailMsgShown = true;
                            _esrResult = 1;
                            return;
                        }
                        tempItem.Type = ItemType.Email;
                    }
                    else
                    {
                        tempItem.Type = ItemType.Folder;
                    }
                    // Repeated IDs are skipped. ItemStruct compares by value, and a new entry is
                    // not yet linked to a node.
                    if(!_esrItems.Contains(tempItem))
                    {
                        _esrItems.Add(tempItem);
                    }
                }
                else
                {
                    // Without a colon, only the root ID is accepted; any other number or text
                    // falls into the catch.
                    if(int.Parse(item) == RootId)
                    {
                        _needAddRootItem = true;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a parse error, sets result 1 and
                // _incorrectItemMsgShown, which keeps RecoverESR from also reporting an empty
                // list.
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] Creating xml report error. " + item + "  " + ex.StackTrace + "  " + ex.Message);
                _incorrectItemMsgShown = true;
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ParseItemError", "Incorrect item ID."));
                _esrResult = 1;
            }
        }

        private bool CheckEndOperation()
        {
            try
            {
                // In the listing modes nothing is printed until every requested entry is done,
                // flagged as not found, or passes CheckParams. The first call that sees this
                // prints the whole listing in command-line order and ends the run. Returns true
                // once the run has ended and false while data is still due; _E, _Pm and _S always
                // get false here, because their end is set elsewhere.
                if ((_esrParameter == EsrParametrs._Lh) || (_esrParameter == EsrParametrs._Lm) || (_esrParameter == EsrParametrs._Fd))
                {
                    bool lock1WasTaken = false;
                    try
                    {
                        Monitor.Enter(_esrItems, ref lock1WasTaken);
                        foreach (ItemStruct item in _esrItems)
                        {
                            if ((!item.IsCompleted) && (!item.ItemNotFind) && !CheckParams(item.Item))
                            {
                                return false;
                            }
                        }

                        bool lock2WasTaken = false;
                        try
                        {
                            Monitor.Enter(_lockObj, ref lock2WasTaken);
                            foreach (ItemStruct item in _esrItems)
                            {
                                // Entries flagged as not found are skipped. DisplayResults returns
                                // at once after _operationCompleted is set, so a later call prints
                                // nothing again.
                                if (!item.ItemNotFind)
                                {
                                    DisplayResults(item.Item);
                                }
                            }
                            // "No results." appears only when nothing was printed and no earlier
                            // call had ended the run.
                            if (_isNoResults && !_operationCompleted)
                                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ItemsNotFound", "No results."));
                            _operationCompleted = true;
                        }
                        finally
                        {
                            if (lock2WasTaken) Monitor.Exit(_lockObj);
                        }
                    }
                    finally
                    {
                        if (lock1WasTaken) Monitor.Exit(_esrItems);
                    }
                    return true;
                }
                if (_esrParameter == EsrParametrs._Ea)
                {
                    bool lockWasTaken = false;
                    try
                    {
                        Monitor.Enter(_esrItems, ref lockWasTaken);
                        foreach (ItemStruct item in _esrItems)
                        {
                            // Attachment export is finished only when every requested message has
                            // been handled and every requested folder that was found has all of its
                            // item replies.
                            if (!item.IsCompleted && !item.ItemNotFind)
                            {
                                if ((item.Type != ItemType.Folder) || !CheckParams(item.Item))
                                {
                                    return false;
                                }
                            }
                        }
                        _operationCompleted = true;
                    }
                    finally
                    {
                        if (lockWasTaken) Monitor.Exit(_esrItems);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] CheckEndOperation error. " + ex.StackTrace + "  " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Tests whether a node has all the data its mode needs: child nodes for folder listing,
        /// items for message listing and page export, the item count for folder details, and
        /// attachment replies for attachment export. With the recursive switch, the same test must
        /// also pass for every descendant.
        /// </summary>
        private bool CheckParams(TreeNodeStruct item)
        {
            try
            {
                if (item == null)
                {
                    return false;
                }
                bool returnValue = false;
                // _Lh uses >=, so more children than the reported total also pass. _Fd returns at
                // once when the item count has arrived, even with the recursive switch set.
                if (_esrParameter == EsrParametrs._Lh)
                {
                    returnValue = (item.SubNodes.Count >= item.Node.TotalNodesCount) && item.Node.SubnodesCountGot;
                }
                else if ((_esrParameter == EsrParametrs._Lm) || (_esrParameter == EsrParametrs._Pm))
                {
                    returnValue = (item.Items.Count == item.Node.TotalItemsCount) && item.Node.ItemsCountGot;
                }
                else if ((_esrParameter == EsrParametrs._Fd) && item.Node.ItemsCountGot)
                {
                    return true;
                }
                else if (_esrParameter == EsrParametrs._Ea)
                {
                    returnValue = (item.ItemsAttachExtract == item.Node.TotalItemsCount)
                        && item.Node.ItemsCountGot;
                }
                // With the recursive switch, every child is checked by the same rule, and a false
                // from any child fails the whole folder.
                if (returnValue)
                {
                    if (!_isRecursive)
                    {
                        return true;
                    }
                    else
                    {
                        if ((_esrParameter == EsrParametrs._Lm) || (_esrParameter == EsrParametrs._Pm))
                        {
                            // A recursive message listing or page export also needs the complete
                            // child list.
                            // Without it, missing subfolders would pass the check vacuously.
                            if ((item.SubNodes.Count < item.Node.TotalNodesCount) || !item.Node.SubnodesCountGot)
                            {
                                return false;
                            }
                        }
                        bool lockWasTaken = false;
                        try
                        {
                            Monitor.Enter(item.SubNodes, ref lockWasTaken);
                            foreach (TreeNodeStruct subItem in item.SubNodes)
                            {
                                if (!CheckParams(subItem))
                                {
                                    return false;
                                }
                            }
                        }
                        finally
                        {
                            if (lockWasTaken) Monitor.Exit(item.SubNodes);
                        }
                        
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] CheckParams error. " + ex.StackTrace + "  " + ex.Message);
            }

            return false;
        }

        private void DisplayResults(TreeNodeStruct item)
        {
            try
            {
                // A run that has already ended prints nothing more.
                if (_operationCompleted)
                {
                    return;
                }
                // Each child prints its ID, name and parent ID, separated by tabs and built by
                // ConstructID. With the recursive switch, a child's own children follow right
                // after its line, depth first.
                if (_esrParameter == EsrParametrs._Lh)
                {
                    bool lockWasTaken = false;
                    try
                    {
                        Monitor.Enter(item.SubNodes, ref lockWasTaken);
                        foreach (TreeNodeStruct subItem in item.SubNodes)
                        {
                            _isNoResults = false;
                            WriteText(string.Format("{0}\t{1}\t{2}", ConstructID(subItem.Node.node_info.Description.obj_id),
                                                    subItem.Node.node_info.Name, ConstructID(item.Node.node_info.Description.obj_id)));
                            if (_isRecursive)
                            {
                                DisplayResults(subItem);
                            }
                        }
                    }
                    finally
                    {
                        if (lockWasTaken) Monitor.Exit(item.SubNodes);
                    }

                    return;
                }
                // A folder's messages print before the messages of its subfolders. _isNoResults is
                // cleared only when some folder holds at least one message.
                if (_esrParameter == EsrParametrs._Lm)
                {
                    foreach (ItemInfo itemInfo in item.Items)
                    {
                        WriteMessage(itemInfo);
                    }
                    if (_isRecursive)
                    {
                        bool lockWasTaken = false;
                        try
                        {
                            Monitor.Enter(item.SubNodes, ref lockWasTaken);
                            foreach (TreeNodeStruct subItem in item.SubNodes)
                            {
                                DisplayResults(subItem);
                            }
                        }
                        finally
                        {
                            if (lockWasTaken) Monitor.Exit(item.SubNodes);
                        }

                    }
                    return;
                }
                // Prints one line per requested folder: its ID, name, item count and IconId cast
                // to FolderType. An IconId with no FolderType name prints as its number.
                if (_esrParameter == EsrParametrs._Fd)
                {
                    _isNoResults = false;
                    string msg = string.Format("{0}\t{1}\t{2}\t{3}", ConstructID(item.Node.node_info.Description.obj_id), item.Node.node_info.Name, item.Node.TotalItemsCount, (FolderType)item.Node.node_info.IconId);
                    WriteText(msg);
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] DisplayResults error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        private void WriteMessage(ItemInfo itemInfo)
        {
            _isNoResults = false;
            string tempString = "";
            // The third data field is printed after the message ID, which ConstructID builds with
            // the message flag 1. With two fields or fewer, only the ID and a tab are printed. The
            // cast expects that field to be a SimpleField.
            if (itemInfo.Data.Count > 2)
            {
                tempString = ((SimpleField)itemInfo.Data[2]).Text;
            }
            string msg = string.Format("{0}\t{1}", ConstructID(itemInfo.Description.obj_id, true), tempString);
            WriteText(msg);
        }

        private bool ItemInItemsList(ObjId objId)
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                // Only folder entries already linked to a node count. With the recursive switch,
                // any descendant of such a folder matches as well.
                foreach (ItemStruct item in _esrItems)
                {
                    if ((item.Type == ItemType.Folder) && ItemInList(item.Item, objId))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] ItemInItemsList error. " + ex.StackTrace + "  " + ex.Message);
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
            return false;
        }

        private bool ItemInList(TreeNodeStruct item, ObjId objId)
        {
            if (item == null)
            {
                return false;
            }
            // Compares Description.Id, RootId and SubId, ignoring Type, and descends into children
            // only with the recursive switch.
            if ((item.Node.node_info.Description.Id == objId.Id) && (item.Node.node_info.Description.RootId == objId.RootId) && (item.Node.node_info.Description.SubId == objId.SubId))
            {
                return true;
            }
            if (_isRecursive)
            {
                bool lockWasTaken = false;
                try
                {
                    Monitor.Enter(item.SubNodes, ref lockWasTaken);
                    foreach (TreeNodeStruct subItem in item.SubNodes)
                    {
                        if (ItemInList(subItem, objId))
                        {
                            return true;
                        }
                    }
                }
                finally
                {
                    if (lockWasTaken) Monitor.Exit(item.SubNodes);
                }
            }
            return false;
        }

        private void CheckEmailItems()
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_esrItems, ref lockWasTaken);
                foreach (ItemStruct item in _esrItems)
                {
                    // Each message ID is put in _checkEmailItemsStruct before its data is
                    // requested, so the reply finds it there.
                    if (item.Type == ItemType.Email)
                    {
                        bool lock2WasTaken = false;
                        try
                        {
                            Monitor.Enter(_checkEmailItemsStruct, ref lock2WasTaken);
                            _checkEmailItemsStruct.Add(item.Id);
                        }
                        finally
                        {
                            if (lock2WasTaken) Monitor.Exit(_checkEmailItemsStruct);
                        }
                        _controller.GetDataItem(item.Id, false);
                    }
                }
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(_esrItems);
            }
        }

        private void StartSearch()
        {
            _searchQuery.FindFields.Clear();

            // Text fields are added only when set and not "*"; see GetSearchFieldText.
            AddSearchField(ref _searchQuery.FindFields, SearchField.HasWords);
            AddSearchField(ref _searchQuery.FindFields, SearchField.DoesntHaveWords);
            AddSearchField(ref _searchQuery.FindFields, SearchField.From);
            AddSearchField(ref _searchQuery.FindFields, SearchField.To);
            AddSearchField(ref _searchQuery.FindFields, SearchField.Subject);
            
            AddSearchField(ref _searchQuery.FindFields, SearchField.HasAttach);

            // someEmpty counts the missing dates. One missing date makes both dates ignored with
            // result 1. Both dates set but in reverse order also makes them ignored. Both missing
            // adds no date field.
            bool dateFieldsIsValid = true;
            int someEmpty = 0;
            if (string.IsNullOrEmpty(GetSearchFieldText(SearchField.DateTo)))
            {
                someEmpty++;
            }
            if (string.IsNullOrEmpty(GetSearchFieldText(SearchField.DateFrom)))
            {
                someEmpty++;
            }
            if (someEmpty == 1)
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidDateFormatConsoleMsg", "Invalid date range submitted. Parameter will be ignored."));
                _esrResult = 1;
                dateFieldsIsValid = false;
            }
            else if ((someEmpty == 0) && (_searchFields.DateTo < _searchFields.DateFrom))
            {
                WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/InvalidDateRangeConsoleMsg", "The date range provided is not valid. Parameter will be ignored."));
                _esrResult = 1;
                dateFieldsIsValid = false;
            }
            
            if (dateFieldsIsValid)
            {
                AddSearchDateField(ref _searchQuery.FindFields, SearchField.DateFrom);
                AddSearchDateField(ref _searchQuery.FindFields, SearchField.DateTo);
            }


            _controller.StartSearch();
        }

        private AsfResult AddSearchField(ref List<FindField> fieldList, SearchField field)
        {
            // Returns Error when the field has no search name, and NotAdded when its text is
            // empty.
            string fieldName = UGSearchControl.GetSearchFieldName(field);
            string fieldString = GetSearchFieldText(field);
            if (!string.IsNullOrEmpty(fieldName))
            {
                if (!string.IsNullOrEmpty(fieldString))
                {
                    FindField tempFindField = new FindField { FieldName = fieldName, FindString = fieldString };
                    fieldList.Add(tempFindField);
                    return AsfResult.Added;
                }
                return AsfResult.NotAdded;
            }
            return AsfResult.Error;
        }

        private string GetSearchFieldText(SearchField field)
        {
            switch (field)
            {
                case SearchField.HasWords:
                    {
                        // A value of null or "*" means the field is not set, and the same rule
                        // holds for the other text fields below.
                        if ((_searchFields.HasWords == null) || (_searchFields.HasWords == "*"))
                        {
                            return string.Empty;
                        }
                        return _searchFields.HasWords;
                    }
                case SearchField.DoesntHaveWords:
                    {
                        if ((_searchFields.NoWords == null) || (_searchFields.NoWords == "*"))
                        {
                            return string.Empty;
                        }
                        return _searchFields.NoWords;
                    }
                case SearchField.From:
                    {
                        if ((_searchFields.From == null) || (_searchFields.From == "*"))
                        {
                            return string.Empty;
                        }
                        return _searchFields.From;
                    }
                case SearchField.To:
                    {
                        if ((_searchFields.To == null) || (_searchFields.To == "*"))
                        {
                            return string.Empty;
                        }
                        return _searchFields.To;
                    }
                case SearchField.Subject:
                    {
                        if ((_searchFields.Subject == null) || (_searchFields.Subject == "*"))
                        {
                            return string.Empty;
                        }
                        return _searchFields.Subject;
                    }
                case SearchField.DateFrom:
                    {
                        if(!_isDateFromSet)
                        {
                            return string.Empty;
                        }
                        // Each date depends only on its own flag, so that a single date is
                        // reported by StartSearch.
                        return _searchFields.DateFrom.ToString("dd.MM.yyyy");
                    }
                case SearchField.DateTo:
                    {
                        if(!_isDateToSet)
                        {
                            return string.Empty;
                        }
                        return _searchFields.DateTo.ToString("dd.MM.yyyy");
                    }
                case SearchField.HasAttach:
                    {
                        // HasAttach holds "1" or "0", as set by ParseQueryParam.
                        if (_searchFields.HasAttach == null)
                        {
                            return string.Empty;
                        }
                        return _searchFields.HasAttach;
                    }
            }
            return "";
        }

        private AsfResult AddSearchDateField(ref List<FindField> fieldList, SearchField field)
        {
            string fieldName = UGSearchControl.GetSearchFieldName(field);
            string fieldString = GetSearchFieldText(field);
            if(string.IsNullOrEmpty(fieldName))
            {
                return AsfResult.Error;
            }
            if (string.IsNullOrEmpty(fieldString))
            {
                return AsfResult.NotAdded;
            }
            DateTime dateValue;
            // Parses the dd.MM.yyyy text from GetSearchFieldText again and sends it as year, month
            // and day run together, padded to 4, 2 and 2 digits. A date with day 5 and month 3
            // therefore ends in 0305.
            if (DateTime.TryParseExact(fieldString, "dd.MM.yyyy", new DateTimeFormatInfo(), DateTimeStyles.None, out dateValue))
            {
                FindField tempFindField = new FindField { FieldName = fieldName, FindString = dateValue.Year.ToString("0000") + dateValue.Month.ToString("00") + dateValue.Day.ToString("00") };
                fieldList.Add(tempFindField);
                return AsfResult.Added;
            }
            return AsfResult.NotAdded;
        }

        private QueryState OnStartedSearch(Searcher searcher)
        {
            try
            {
                _searchQuery.DateOrder = false;
                // The search runs and its results are read in full here. Each hit's item is
                // requested and counted, and the replies come back through SearchItemGot. With no
                // hits, the run ends with "No results." and result 1.
                searcher.DoSearch(_searchQuery);
                ObjectInfo oinfo = null;
                while (searcher.GetNextSearchValue(ref oinfo))
                {
                    _searchFoundCount++;
                    _controller.GetSearchItem(oinfo);
                }
                _isSearchCompleted = true;
                if (_searchFoundCount == 0)
                {
                    WriteText(Inst.Resource("App/Resources/DllStrings/" + Inst.CurrentProduct + "/ItemsNotFound", "No results."));
                    _esrResult = 1;
                    _operationCompleted = true;
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnStartedSearch error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        private QueryState SearchItemGot(ItemInfo item, string toElement)
        {
            try
            {
                // In search mode each reply is printed. The run ends once the search has finished
                // and as many replies have come in as hits were found. In the other modes the
                // reply is handled as a listed item.
                _searchReceivedCount++;
                if (_esrParameter == EsrParametrs._S)
                {
                    WriteMessage(item);
                    if (_isSearchCompleted && (_searchFoundCount == _searchReceivedCount))
                    {
                        _operationCompleted = true;
                    }
                    return QueryState.Finishing;
                }
                return ItemGot(item, toElement);
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] OnStartedSearch error. " + ex.StackTrace + "  " + ex.Message);
            }
            return QueryState.Finishing;
        }

        QueryState OnChangedIndex(int indexLeft, ulong total, ulong indexed, string text, bool isFull)
        {
            return QueryState.Finishing;
        }

        private void WriteText(string text)
        {
            // Every line goes to the console and also to the output file, or to the buffer until a
            // file is known.
            Console.WriteLine(text);
            WriteFile(text);
        }

        private void WriteFile(string text)
        {
            try
            {
                // Before an output file is known, text is kept in _messagesList. After that, each
                // line is appended to the file with "\n", and write failures are only logged.
                if (!string.IsNullOrEmpty(EsrOutFile))
                {
                    File.AppendAllText(EsrOutFile, text + "\n");
                }
                else
                {
                    _messagesList.Add(text);
                }
            }
            catch (Exception ex)
            {
                Inst.Log(Installation.LogType.error, "[ConsoleRecovererEsr] WriteFile error. " + ex.StackTrace + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Used only to print a folder's IconId by name in folder details.
        /// </summary>
        private enum FolderType
        {
            Calendar = 2,
            Contact = 5,
            Database = 6,
            Folder = 7,
            Journal = 8,
            Mailbox = 9,
            StickyNote = 11,
            Task = 13
        }

        /// <summary>
        /// Email marks IDs whose fifth part is 1; every other ID becomes a Folder.
        /// </summary>
        private enum ItemType
        {
            Folder,
            Email
        }

        /// <summary>
        /// Only the names are used, to match the encoding switch value. PSTEncoding receives 1 or
        /// 2, whatever these member values are.
        /// </summary>
        private enum EsrEncoding
        {
            Unicode = 0,
            Ansi = 1
        }

        private enum EsrIndexing
        {
            Light = 0,
            Full = 1
        }

        private enum EsrParametrs
        {
            _Lh,
            _Lm,
            _Fd,
            _E,
            _Ea,
            _Pm,
            _S,
            _Items,
            _R,
            _ItemsCount,
            _IndexMode,
            _Query,
            _PstEncoding,
            _OutDir
        }

        /// <summary>
        /// A struct, so a copy read from _esrItems must be written back. Item points into the
        /// shared tree once CheckNodeIsItem links it. IsCompleted is set for messages in attachment
        /// export, and ItemNotFind for folders absent from the tree.
        /// </summary>
        private struct ItemStruct
        {
            public ObjId Id;
            public ItemType Type;
            public TreeNodeStruct Item;
            public bool IsCompleted;
            public bool ItemNotFind;
        }

        /// <summary>
        /// A class, so _nodeList and ItemStruct.Item share one instance. Its SubNodes and Items
        /// lists are created here and are never null. ItemsAttachExtract counts the attachment
        /// replies for the folder's messages.
        /// </summary>
        private class TreeNodeStruct
        {
            public UGTreeNode Node;
            public List<ItemInfo> Items;
            public List<TreeNodeStruct> SubNodes;
            public int ItemsAttachExtract;

            public TreeNodeStruct()
            {
                SubNodes = new List<TreeNodeStruct>();
                Items = new List<ItemInfo>();
            }
        }

        /// <summary>
        /// Held in a field as a struct, so assignments through _searchFields change the field
        /// itself. HasAttach holds "1", "0" or null.
        /// </summary>
        private struct QueryStruct
        {
            public string HasWords;
            public string NoWords;
            public string HasAttach;
            public string From;
            public string To;
            public string Subject;
            public DateTime DateFrom;
            public DateTime DateTo;
        }
    }
}
