namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// Identity of an object in a data source: object, root (mailbox, database) and sub id.
    /// Two ids are equal when Id, RootId and SubId are equal.
    /// </summary>
    public class BaseId
    {
        public ulong Id { get; set; }
        public ulong RootId { get; set; }
        public ulong SubId { get; set; }
        /// <summary>
        /// Type is left out of Equals and GetHashCode, so ids differing only in Type are equal.
        /// </summary>
        public uint Type { get; set; }

        public override bool Equals(object obj)
        {
            BaseId other = obj as BaseId;
            // Any BaseId subclass compares by these three fields. Parent and EWSid of an ObjId are
            // ignored.
            return other != null && other.Id == Id && other.RootId == RootId && other.SubId == SubId;
        }

        public override int GetHashCode()
        {
            // This uses the same three fields as Equals. The multiplications can overflow int and
            // wrap in the default unchecked context.
            return Id.GetHashCode() ^ (RootId.GetHashCode() * 31) ^ (SubId.GetHashCode() * 17);
        }

        public static bool operator ==(BaseId a, BaseId b)
        {
            // Nulls are handled before Equals: two nulls are equal, and null against an id is
            // false.
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(BaseId a, BaseId b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Id of an object with the id of its parent; EWSid is the Exchange id behind it.
    /// </summary>
    public class ObjId : BaseId
    {
        public BaseId Parent { get; set; }
        public string EWSid { get; set; }

        public ObjId()
        {
            Parent = new BaseId();
        }
    }

    /// <summary>
    /// Description of a node, item or data: its ids and state.
    /// </summary>
    public class ObjectInfo : BaseId
    {
        /// <summary>
        /// Client and SearchIndex match objects on obj_id, not on the Id fields this class
        /// inherits.
        /// </summary>
        public ObjId obj_id { get; set; }
        public BaseId base_id { get; set; }
        public BaseId Parent { get; set; }
        public string Alias { get; set; }
        public AsyncClient.DataTypes.Enums.DataState DataState { get; set; }
        public int TypeView { get; set; }

        public ObjectInfo()
        {
            obj_id = new ObjId();
            base_id = new BaseId();
            Parent = new BaseId();
        }
    }
}
