namespace WELVATOR.UGControls
{
    using System;
    using System.IO;
    using AsyncClient;
    using AsyncClient.DataTypes.Full;
    using AsyncClient.SearchSystem;
    using MailboxEngine;
    using orui_classic;
    using FileInfo = AsyncClient.DataTypes.Full.FileInfo;

    /// <summary>
    /// The program's side of the engine client: it creates the client over the database engine,
    /// passes requests on and hands the client's callbacks to the subscribers. Callbacks come one
    /// at a time on the client's background thread; requests never block.
    /// </summary>
    public class UGController
    {
        private readonly Installation _inst;
        public Client m_client;

        public UGController(Installation inst)
        {
            _inst = inst;
            // The engine is created here and handed straight to the client; this class keeps no
            // reference to it.
            m_client = new Client(new XmlStoreEngine());
        }

        public int License { get; set; }

        /// <summary>Set when the controller runs the console mode, without a window.</summary>
        public bool ConsoleRecoverer { get; set; }

        public bool UseOpenCache { get; set; }

        /// <summary>Export encoding: 1 ANSI, 2 Unicode, 0 the default.</summary>
        public int PSTEncoding { get; set; }

        public int Filter { get; private set; }

        /// <summary>
        /// These events are forwarded, not stored. A handler added here joins m_client's event and
        /// runs on the client's background thread, so it must pass UI work to the UI thread itself.
        /// </summary>
        public event NodeGotHandler TreeRootGot { add { m_client.TreeRootGot += value; } remove { m_client.TreeRootGot -= value; } }
        public event NodeGotHandler NodeGot { add { m_client.NodeGot += value; } remove { m_client.NodeGot -= value; } }
        public event CountGotHandler SubCntGot { add { m_client.SubCntGot += value; } remove { m_client.SubCntGot -= value; } }
        public event CountGotHandler ItemsCntGot { add { m_client.ItemsCntGot += value; } remove { m_client.ItemsCntGot -= value; } }
        public event ItemGotHandler ItemGot { add { m_client.ItemGot += value; } remove { m_client.ItemGot -= value; } }
        public event ItemGotHandler SearchItemGot { add { m_client.SearchItemGot += value; } remove { m_client.SearchItemGot -= value; } }
        public event NotifyGotHandler NotifyGot { add { m_client.NotifyGot += value; } remove { m_client.NotifyGot -= value; } }
        public event RecoverFinishedHandler RecoverFinished { add { m_client.RecoverFinished += value; } remove { m_client.RecoverFinished -= value; } }
        public event DataGotHandler DataPreviewGot { add { m_client.DataPreviewGot += value; } remove { m_client.DataPreviewGot -= value; } }
        public event StartedSearchHandler StartedSearch { add { m_client.StartedSearch += value; } remove { m_client.StartedSearch -= value; } }
        public event IndexEndedHandler RealtimeIndexEnded { add { m_client.RealtimeIndexEnded += value; } remove { m_client.RealtimeIndexEnded -= value; } }

        /// <summary>Opens the database for the console mode.</summary>
        public void ConnectConsoleRecoverer(string path)
        {
            m_client.Connect(path);
        }

        /// <summary>Sets the item filter; 0 is the default one. No reply follows.</summary>
        public void SetFilter(int filter, bool refresh)
        {
            // The value is only stored; nothing is sent to the client.
            Filter = filter;
        }

        public void GetSubCnt(ObjId id, bool refresh)
        {
            // Returns at once; the count arrives later through a client callback.
            m_client.GetSubCnt(id);
        }

        public void GetItemsCnt(ObjId id, bool refresh)
        {
            m_client.GetItemsCnt(id);
        }

        public void GetSubLayer(ObjId id, bool refresh)
        {
            m_client.GetSubLayer(id);
        }

        public void GetItems(ObjId id, bool refresh)
        {
            m_client.GetItems(id);
        }

        public void GetDataItem(ObjId id, bool refresh)
        {
            m_client.GetDataItem(id);
        }

        public void StartRealtimeSearch(IndexTask task)
        {
            m_client.StartRealtimeSearch(task);
        }

        public void StartSearch()
        {
            m_client.StartSearch();
        }

        public void GetSearchItem(ObjectInfo info)
        {
            m_client.GetSearchItem(info);
        }

        /// <summary>Puts the controller's export encoding on a recover request.</summary>
        public static void SetEncoding(ref Recover rec, UGController controller)
        {
            // Passed by ref so the change reaches the caller's variable even if Recover is a value
            // type.
            rec.Encoding = controller.PSTEncoding;
        }

        /// <summary>Writes an attachment's bytes to the file, replacing it; a failure is logged.</summary>
        public static void SaveAttachFile(FileInfo file, string fullPath, UGController controller)
        {
            try
            {
                // A null Body writes an empty file. WriteAllBytes creates or overwrites the file
                // but throws if the folder does not exist.
                File.WriteAllBytes(fullPath, file.Body ?? new byte[0]);
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged. The exception is not rethrown, so the caller carries
                // on.
                controller._inst.Log(Installation.LogType.error, "[UGController] SaveAttachFile error. " + fullPath + "  " + ex.Message);
            }
        }
    }
}
