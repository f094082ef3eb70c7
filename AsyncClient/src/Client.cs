using System;
using System.Collections.Generic;
using System.Threading;
using AsyncClient.DataTypes.Full;
using AsyncClient.SearchSystem;

namespace AsyncClient
{
    /// <summary>
    /// Client of the mailbox-database engine. Every request is queued and answered later on one
    /// background worker thread, so callbacks arrive one at a time and in the order of the
    /// requests; a request never blocks its caller, even from inside a callback.
    /// </summary>
    public class Client
    {
        private readonly IEngine _engine;
        /// <summary>
        /// The queue is guarded by locking on itself, in both Post and Work.
        /// </summary>
        private readonly Queue<Action> _requests = new Queue<Action>();
        /// <summary>
        /// The worker is created by the first Post and never stopped. As a background thread it
        /// does not keep the process alive.
        /// </summary>
        private Thread _worker;
        /// <summary>
        /// This is set by Connect. StartRealtimeSearch with no folders reads it, so a Connect
        /// queued earlier is enough.
        /// </summary>
        private NodeInfo _root;
        /// <summary>
        /// The index starts empty, so searches before any indexing find nothing rather than
        /// failing. Each StartRealtimeSearch replaces it whole.
        /// </summary>
        private SearchIndex _index = new SearchIndex();

        public event NodeGotHandler TreeRootGot;
        public event NodeGotHandler NodeGot;
        public event CountGotHandler SubCntGot;
        public event CountGotHandler ItemsCntGot;
        public event ItemGotHandler ItemGot;
        public event ItemGotHandler SearchItemGot;
        public event NotifyGotHandler NotifyGot;
        public event RecoverFinishedHandler RecoverFinished;
        public event DataGotHandler DataPreviewGot;
        public event StartedSearchHandler StartedSearch;
        public event IndexEndedHandler RealtimeIndexEnded;

        public Client(IEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Opens the database, then delivers the root, its children, CheckItems and StartIndexing.
        /// A failure is reported as an Error notification.
        /// </summary>
        public void Connect(string path)
        {
            Post(delegate
            {
                // If Open throws, nothing below runs and Work reports an Error notification
                // instead.
                _root = _engine.Open(path);
                if (TreeRootGot != null) TreeRootGot(_root, "");
                RaiseSubLayer(_root.Description.obj_id);
                // The notifications follow the root's children, so handlers see the first tree
                // level before them.
                RaiseNotify(NotifyCode.CheckItems);
                RaiseNotify(NotifyCode.StartIndexing);
            });
        }

        public void GetSubCnt(ObjId id)
        {
            Post(delegate
            {
                // Counting fetches the whole list from the engine.
                int count = _engine.GetSubLayer(id).Count;
                if (SubCntGot != null) SubCntGot(id, count, "");
            });
        }

        public void GetItemsCnt(ObjId id)
        {
            Post(delegate
            {
                int count = _engine.GetItems(id).Count;
                if (ItemsCntGot != null) ItemsCntGot(id, count, "");
            });
        }

        public void GetSubLayer(ObjId id)
        {
            Post(delegate { RaiseSubLayer(id); });
        }

        public void GetItems(ObjId id)
        {
            Post(delegate
            {
                foreach (ItemInfo item in _engine.GetItems(id))
                {
                    if (ItemGot != null) ItemGot(item, "");
                }
            });
        }

        /// <summary>One DataPreviewGot per call, carrying the same ID object.</summary>
        public void GetDataItem(ObjId id)
        {
            Post(delegate
            {
                DataInfo data = _engine.GetData(id);
                // Client always passes false for is_node here.
                if (DataPreviewGot != null) DataPreviewGot(id, data, false, "");
            });
        }

        /// <summary>Exports the items into the folder rec.Fname, then raises RecoverFinished once.</summary>
        public void Recover(Recover rec)
        {
            // This is checked on the caller's thread, so the exception reaches the caller rather
            // than becoming an Error notification.
            if (string.IsNullOrEmpty(rec.Fname))
            {
                throw new ArgumentException("No folder to export into.", "rec");
            }
            Post(delegate
            {
                // Recover is a struct, so Fname and Encoding are copied. Items is the caller's
                // list, though, and changes to it before this runs are seen.
                _engine.Export(rec.Items, rec.Fname, rec.Encoding);
                // This is raised only when Export returns normally. A failed export gives an Error
                // notification and no RecoverFinished.
                if (RecoverFinished != null) RecoverFinished();
            });
        }

        /// <summary>Indexes the task's folders (the whole database when none is given), then raises RealtimeIndexEnded.</summary>
        public void StartRealtimeSearch(IndexTask task)
        {
            Post(delegate
            {
                // Before Connect has run, _root is null and this request ends in an Error
                // notification.
                List<ObjId> folders = task.Id.Count > 0 ? task.Id : new List<ObjId> { _root.Description.obj_id };
                // The old index is replaced only after Build completes, so a failed build keeps
                // the previous one.
                _index = SearchIndex.Build(_engine, folders);
                if (RealtimeIndexEnded != null) RealtimeIndexEnded(task);
            });
        }

        /// <summary>Raises StartedSearch with a searcher over the last index.</summary>
        public void StartSearch()
        {
            Post(delegate
            {
                if (StartedSearch != null) StartedSearch(new Searcher(_index));
            });
        }

        /// <summary>Raises SearchItemGot with the indexed item of a search hit.</summary>
        public void GetSearchItem(ObjectInfo info)
        {
            Post(delegate
            {
                // Items are matched by obj_id equality: Id, RootId and SubId.
                ItemInfo item = _index.Find(info);
                if (item != null && SearchItemGot != null) SearchItemGot(item, "");
            });
        }

        private void RaiseSubLayer(ObjId id)
        {
            foreach (NodeInfo node in _engine.GetSubLayer(id))
            {
                if (NodeGot != null) NodeGot(node, "");
            }
        }

        private void RaiseNotify(NotifyCode code)
        {
            if (NotifyGot != null) NotifyGot(new Notify { Code = code });
        }

        private void Post(Action request)
        {
            lock (_requests)
            {
                _requests.Enqueue(request);
                // The worker is started inside the lock, so at most one is ever created.
                if (_worker == null)
                {
                    _worker = new Thread(Work) { IsBackground = true, Name = "AsyncClient" };
                    _worker.Start();
                }
                // The pulse is sent under the same lock as the worker's count check and Wait, so a
                // request cannot slip in unseen between them.
                Monitor.Pulse(_requests);
            }
        }

        /// <summary>
        /// Runs the queued requests in order. A request that fails (the database cannot be read, a
        /// file cannot be written) is reported as an Error notification.
        /// </summary>
        private void Work()
        {
            while (true)
            {
                Action request;
                lock (_requests)
                {
                    // The loop re-checks after waking, since a pulse does not guarantee a request
                    // is left.
                    while (_requests.Count == 0)
                    {
                        Monitor.Wait(_requests);
                    }
                    // The request runs after the lock is released, so callbacks can Post without
                    // blocking.
                    request = _requests.Dequeue();
                }
                try
                {
                    request();
                }
                catch (ThreadAbortException)
                {
                    // An abort is passed on rather than reported as an Error.
                    throw;
                }
                catch (Exception)
                {
                    // A failed request stops only itself; later queued requests still run.
                    RaiseNotify(NotifyCode.Error);
                }
            }
        }
    }
}
