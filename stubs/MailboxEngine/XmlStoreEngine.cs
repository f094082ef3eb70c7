// Stand-in for the native mailbox-database engine (the part that reads a real mailbox database and
// writes PST files). It opens a plain XML store file instead:
//   <store name="...">                                  the root, Id 1
//     <folder name="..." icon="7">                      icon: the folder type number (default 7)
//       <message subject="..." from="..." to="..." date="2021-03-05T10:00:00">
//         <body>text</body>
//         <attachment name="a.txt">content</attachment>
//       </message>
//       <folder ...> ... </folder>
//     </folder>
//   </store>
// Every folder and message gets its own Id (2, 3, ... in document order). Export writes each
// message as a plain text file, not PST.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using AsyncClient;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using FileInfo = AsyncClient.DataTypes.Full.FileInfo;

namespace MailboxEngine
{
    public class XmlStoreEngine : IEngine
    {
        private readonly Dictionary<ulong, XElement> _objects = new Dictionary<ulong, XElement>();
        private XElement _root;

        public NodeInfo Open(string path)
        {
            _objects.Clear();
            _root = XDocument.Load(path).Root;
            Number(_root, new BaseId());
            return Node(_root);
        }

        public List<NodeInfo> GetSubLayer(ObjId id)
        {
            List<NodeInfo> nodes = new List<NodeInfo>();
            XElement el = Find(id);
            if (el != null)
            {
                foreach (XElement folder in el.Elements("folder"))
                {
                    nodes.Add(Node(folder));
                }
            }
            return nodes;
        }

        public List<ItemInfo> GetItems(ObjId id)
        {
            List<ItemInfo> items = new List<ItemInfo>();
            XElement el = Find(id);
            if (el != null)
            {
                foreach (XElement message in el.Elements("message"))
                {
                    items.Add(Item(message));
                }
            }
            return items;
        }

        public DataInfo GetData(ObjId id)
        {
            DataInfo data = new DataInfo { ObjectSource = ObjectSourcesTypes.TYPE_EDB };
            XElement el = Find(id);
            if (el == null || el.Name != "message")
            {
                return data;
            }
            data.Description = el.Annotation<ObjectInfo>();
            Data attachments = new Data { Type = ViewMode.ATTACHMENTS, Caption = "Attachments" };
            foreach (XElement attachment in el.Elements("attachment"))
            {
                attachments.Files.Add(new FileInfo { Name = (string)attachment.Attribute("name"), Icon = IconID.TREE_IMAGE_ATTACHMENT, Body = Encoding.UTF8.GetBytes(attachment.Value) });
            }
            data.Views.Add(attachments);
            data.Views.Add(new Data { Type = ViewMode.TEXTBODY, Caption = "Body", StringValue = (string)el.Element("body") ?? "" });
            return data;
        }

        /// <summary>
        /// Writes each message, and each message under a given folder, as "Id-RootId-SubId.txt"
        /// (hex) in the folder: headers, attachment names and sizes, a blank line, the body.
        /// </summary>
        public void Export(List<ObjId> items, string folder, int encoding)
        {
            Encoding textEncoding = encoding == 1 ? Encoding.GetEncoding(1252) : encoding == 2 ? Encoding.Unicode : Encoding.UTF8;
            foreach (ObjId id in items)
            {
                XElement el = Find(id);
                if (el == null)
                {
                    continue;
                }
                IEnumerable<XElement> messages = el.Name == "message" ? new[] { el } : el.Descendants("message");
                foreach (XElement message in messages)
                {
                    ObjectInfo info = message.Annotation<ObjectInfo>();
                    StringBuilder text = new StringBuilder();
                    text.AppendLine("Subject: " + (string)message.Attribute("subject"));
                    text.AppendLine("From: " + (string)message.Attribute("from"));
                    text.AppendLine("To: " + (string)message.Attribute("to"));
                    text.AppendLine("Date: " + (string)message.Attribute("date"));
                    foreach (XElement attachment in message.Elements("attachment"))
                    {
                        text.AppendLine("Attachment: " + (string)attachment.Attribute("name") + " (" + Encoding.UTF8.GetByteCount(attachment.Value) + " bytes)");
                    }
                    text.AppendLine();
                    text.Append((string)message.Element("body"));
                    string name = string.Format("{0:X}-{1:X}-{2:X}.txt", info.Id, info.RootId, info.SubId);
                    File.WriteAllText(Path.Combine(folder, name), text.ToString(), textEncoding);
                }
            }
        }

        private void Number(XElement el, BaseId parent)
        {
            ulong id = (ulong)_objects.Count + 1;
            uint type = (uint)(el == _root ? NodeType.EXCH_MAILBOX : el.Name == "folder" ? NodeType.EXCH_FOLDER : NodeType.EXCH_MESSAGE);
            ObjectInfo info = new ObjectInfo { Id = id, Type = type, Parent = parent, DataState = DataState.OBJ_STATE_LOADED };
            info.obj_id = new ObjId { Id = id, Type = type, Parent = parent };
            info.base_id = new BaseId { Id = id, Type = type };
            el.AddAnnotation(info);
            _objects[id] = el;
            foreach (XElement child in el.Elements())
            {
                if (child.Name == "folder" || child.Name == "message")
                {
                    Number(child, info.base_id);
                }
            }
        }

        private XElement Find(BaseId id)
        {
            XElement el;
            if (_objects.TryGetValue(id.Id, out el) && el.Annotation<ObjectInfo>().base_id.Equals(id))
            {
                return el;
            }
            return null;
        }

        private NodeInfo Node(XElement el)
        {
            ObjectInfo info = el.Annotation<ObjectInfo>();
            return new NodeInfo
            {
                ObjectSource = ObjectSourcesTypes.TYPE_EDB,
                Description = info,
                Name = (string)el.Attribute("name") ?? "",
                IconId = (int?)el.Attribute("icon") ?? (el == _root ? 6 : 7),
                Type = info.Type,
                ObjectsCount = new List<XElement>(el.Elements("message")).Count
            };
        }

        private ItemInfo Item(XElement el)
        {
            string subject = (string)el.Attribute("subject") ?? "";
            bool hasAttach = el.Element("attachment") != null;
            ItemInfo item = new ItemInfo { ObjectSource = ObjectSourcesTypes.TYPE_EDB, Description = el.Annotation<ObjectInfo>(), Name = subject };
            item.Data.Add(new Field { Name = "Icon", Type = 4, Icon = (int)IconID.TREE_IMAGE_EMAIL });
            item.Data.Add(new Field { Name = "Attachment", Type = 16, Icon = hasAttach ? (int)IconID.TREE_IMAGE_ATTACHMENT : -1 });
            item.Data.Add(new Field { Name = "Subject", Type = 1, Text = subject });
            item.Data.Add(new Field { Name = "From", Type = 1, Text = (string)el.Attribute("from") ?? "" });
            item.Data.Add(new Field { Name = "To", Type = 1, Text = (string)el.Attribute("to") ?? "" });
            DateTime date = (DateTime?)el.Attribute("date") ?? DateTime.MinValue;
            item.Data.Add(new Field { Name = "Date", Type = 9, Time = date, Text = date.ToString("yyyy-MM-dd HH:mm") });
            return item;
        }
    }
}
