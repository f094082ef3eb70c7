namespace injector.eswrapper
{
    /// <summary>
    /// MAPI property ids read from an item's extended properties: tags of tagged properties and
    /// the ids the mailbox manager requests for named ones.
    /// </summary>
    public enum PropIDDec
    {
        /// <summary>
        /// Values are 16-bit property ids with no type half. Ids from 0x8000 up are in the named
        /// range, so for those the number is the one the mailbox manager returned.
        /// </summary>
        PR_CONTENT_IDENTIFIER = 0x0008,
        PR_DISCARD_REASON = 0x0011,
        PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED = 0x0023,
        PR_READ_RECEIPT_REQUESTED = 0x0029,
        PR_RECEIPT_TIME = 0x002A,
        PR_RCVD_BY_NAME = 0x0040,
        PR_SENT_REPRESENTING_NAME = 0x0042,
        PR_RCVD_REPRESENTING_NAME = 0x0044,
        PR_ORIGINAL_SUBMIT_TIME = 0x004E,
        PR_ORIGINAL_DELIVERY_TIME = 0x0055,
        PR_ORIGINAL_SENDER_NAME = 0x005A,
        PR_ORIGINAL_DISPLAY_TO = 0x0074,
        PR_NON_RECEIPT_NOTIFICATION_REQUESTED = 0x0C06,
        PR_ORIGINATOR_NON_DELIVERY_REPORT_REQUESTED = 0x0C08,
        PR_SENDER_NAME = 0x0C1A,
        PR_HASATTACH = 0x0E1B,
        PR_RTF_IN_SYNC = 0x0E1F,
        PR_FLAG_STATUS = 0x0E2B,
        /// <summary>Compressed RTF body (PR_RTF_COMPRESSED).</summary>
        PR_BODY_HTML = 0x1009,
        PR_ACCOUNT = 0x3A00,
        PR_LANGUAGE = 0x3A0C,
        PR_REFERRED_BY = 0x3A47,
        PR_COMPUTER_NETWORK_NAME = 0x3A49,
        PR_PERSONAL_HOME_PAGE = 0x3A50,
        PR_CREATOR_NAME = 0x3FF8,
        PR_MESSAGE_CODEPAGE = 0x3FFD,
        PR_FILE_UNDER = 0x8005,
        PR_HOME_ADDRESS = 0x801A,
        PR_WORK_ADDRESS = 0x801B,
        PR_OTHER_ADDRESS = 0x801C,
        PR_AUTO_LOG = 0x8025,
        PR_BUSINESS_HOME_PAGE = 0x802B,
        PR_BUSINESS_ADDRESS_STREET = 0x8045,
        PR_BUSINESS_ADDRESS_CITY = 0x8046,
        PR_BUSINESS_ADDRESS_STATE_OR_PROVINCE = 0x8047,
        PR_BUSINESS_ADDRESS_POSTAL_CODE = 0x8048,
        PR_BUSINESS_ADDRESS_COUNTRY = 0x8049,
        PR_BUSINESS_ADDRESS_POST_OFFICE_BOX = 0x804A,
        /// <summary>First of the four user fields; the others follow it.</summary>
        PR_USER_X = 0x804F,
        PR_INSTANT_MESSAGING_ADDRESS = 0x8062,
        /// <summary>
        /// Each of the three e-mail slots uses a block of 0x10 ids: address type at x0, address at
        /// x3 and original display name at x4. Slot 2 starts at 0x8090 and slot 3 at 0x80A0.
        /// </summary>
        PR_ADDRTYPE_1 = 0x8080,
        PR_EMAIL_ADDRESS_1 = 0x8083,
        PR_EMAIL_ORIGINAL_DISPLAY_NAME_1 = 0x8084,
        PR_ADDRTYPE_2 = 0x8090,
        PR_EMAIL_ADDRESS_2 = 0x8093,
        PR_EMAIL_ORIGINAL_DISPLAY_NAME_2 = 0x8094,
        PR_ADDRTYPE_3 = 0x80A0,
        PR_EMAIL_ADDRESS_3 = 0x80A3,
        PR_EMAIL_ORIGINAL_DISPLAY_NAME_3 = 0x80A4,
        /// <summary>
        /// The fax address types keep the same 0x10 stride: 0x80B2, 0x80C2, 0x80D2.
        /// </summary>
        PR_FAX_1_ADDRTYPE = 0x80B2,
        PR_FAX_2_ADDRTYPE = 0x80C2,
        PR_FAX_3_ADDRTYPE = 0x80D2,
        PR_FREE_BUSY_LOCATION = 0x80D8
    }

    /// <summary>
    /// No value here also appears in PropIDDec, so an id matches at most one member across the two
    /// enums.
    /// </summary>
    public enum PropIDHex
    {
        /// <summary>
        /// Holds a bit mask; PropMessageFlags names the bit used.
        /// </summary>
        PR_MESSAGE_FLAGS = 0x0E07,
        PR_ICON_INDEX = 0x1080,
        PR_TASK_STATUS = 0x8101,
        PR_TASK_START_DATE = 0x8104,
        PR_TASK_DUE_DATE = 0x8105,
        PR_TASK_ACTUAL_EFFORT = 0x8110,
        PR_TASK_ESTIMATED_EFFORT = 0x8111,
        PR_TASK_STATE = 0x8113,
        PR_TASK_COMPLETE = 0x811C,
        PR_TASK_OWNER = 0x811F,
        PR_APPT_START_WHOLE = 0x820D,
        PR_APPT_END_WHOLE = 0x820E,
        PR_APPT_COLOR = 0x8214,
        PR_APPT_STATE_FLAGS = 0x8217,
        PR_RESPONSE_STATUS = 0x8218,
        PR_OUTLOOK_CURRENT_VERSION = 0x8224,
        PR_RECURRING = 0x8231,
        PR_CLIP_START = 0x8235,
        PR_CLIP_END = 0x8236,
        PR_DIRECTORY = 0x8242,
        PR_AUTO_START_CHECK = 0x8244,
        PR_REMINDER_SET = 0x8503,
        PR_PRIVATE = 0x8506,
        PR_NO_AGING = 0x850E,
        PR_SIDE_EFFECTS = 0x8510,
        PR_COMMON_START = 0x8516,
        PR_COMMON_END = 0x8517,
        PR_TASK_MODE = 0x8518,
        PR_REMINDER_OVERRIDE = 0x851C,
        PR_FLAG_REQUEST = 0x8530,
        PR_MILEAGE = 0x8534,
        PR_BILLING_INFORMATION = 0x8535,
        PR_COMPANIES = 0x8539,
        PR_REMINDER_SIGNAL_TIME = 0x8560,
        PR_ENTRYTYPE = 0x8700,
        PR_START_DATE = 0x8706,
        PR_START_TIME = 0x8707,
        PR_END_DATE = 0x8708,
        PR_LOG_FLAGS = 0x870C,
        PR_COMMON_ITEM_TYPE = 0x8712,
        PR_NOTE_COLOR = 0x8B00,
        PR_NOTE_WIDTH = 0x8B02,
        PR_NOTE_HEIGHT = 0x8B03,
        PR_NOTE_X = 0x8B04,
        PR_NOTE_Y = 0x8B05
    }

    /// <summary>
    /// Bits of PR_MESSAGE_FLAGS. The property carries other bits too, so test with a mask, not
    /// equality.
    /// </summary>
    public enum PropMessageFlags
    {
        MSGFLAG_UNSENT = 0x8
    }

    /// <summary>
    /// Bits of an Exchange server's msExchCurrentServerRoles.
    /// </summary>
    [System.Flags]
    public enum ExServerRole
    {
        /// <summary>
        /// One bit of the role mask. A server with several roles holds a larger value, so test the
        /// bit, not equality.
        /// </summary>
        ClientAccess = 4
    }

    /// <summary>
    /// Values of a recipient's msExchRecipientTypeDetails.
    /// </summary>
    public enum RecipientTypeDetail
    {
        UserMailbox = 1
    }
}
