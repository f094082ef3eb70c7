#!/usr/bin/env python3
"""Stand-in for a Microsoft Exchange server's EWS endpoint, https://localhost/ews/Exchange.asmx.

The injector's ESWrapper talks to it in the tests and in the README example. It keeps an
in-memory store of mailboxes and one public folder tree (folders, items, attachments), loaded
from a seed file, and answers the SOAP operations the wrapper sends. XML is read and written by
the EWS schema's element names. Accounts log on with HTTP Basic authentication.

    python3 ews_server.py [--seed seed.xml] [--port 443] [--cert localhost.crt] [--key localhost.key]
"""
import argparse, base64, copy, datetime, itertools, os, ssl, threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

M = 'http://schemas.microsoft.com/exchange/services/2006/messages'
T = 'http://schemas.microsoft.com/exchange/services/2006/types'
S = 'http://schemas.xmlsoap.org/soap/envelope/'
for _p, _u in (('m', M), ('t', T), ('s', S)):
    ET.register_namespace(_p, _u)


def m(n): return '{%s}%s' % (M, n)
def t(n): return '{%s}%s' % (T, n)
def local(tag): return tag.rsplit('}', 1)[-1]


def sub(parent, tag, text=None, **attrs):
    e = ET.SubElement(parent, tag, {k: str(v) for k, v in attrs.items()})
    if text is not None:
        e.text = str(text)
    return e


def child(e, name):
    """First direct child with this local name (any namespace)."""
    for c in e if e is not None else ():
        if local(c.tag) == name:
            return c
    return None


def text(e, name, default=None):
    c = child(e, name)
    return c.text or '' if c is not None else default


def now():
    return datetime.datetime.now(datetime.timezone.utc).strftime('%Y-%m-%dT%H:%M:%SZ')


def parse_time(s):
    return datetime.datetime.fromisoformat(s.replace('Z', '+00:00')).replace(tzinfo=None)


LOCK = threading.RLock()
COUNTER = itertools.count(1)
OBJECTS = {}      # EWS id -> Folder, Item or Attachment
BOXES = []        # mailboxes
PUBLIC = None     # public folder tree
ITEM_KINDS = ('Item', 'Message', 'CalendarItem', 'Contact', 'DistributionList', 'MeetingMessage', 'MeetingRequest',
              'MeetingResponse', 'MeetingCancellation', 'Task', 'PostItem')
DEFAULT_CLASS = {'Message': 'IPM.Note', 'CalendarItem': 'IPM.Appointment', 'Contact': 'IPM.Contact',
                 'DistributionList': 'IPM.DistList', 'Task': 'IPM.Task', 'PostItem': 'IPM.Post', 'Item': 'IPM'}
FOLDER_KINDS = {'IPF.Appointment': 'CalendarFolder', 'IPF.Contact': 'ContactsFolder', 'IPF.Task': 'TasksFolder'}
# ItemType's schema sequence up to ExtendedProperty; what follows keeps the order it came in.
ITEM_ORDER = ('MimeContent ItemId ParentFolderId ItemClass Subject Sensitivity Body Attachments DateTimeReceived Size '
              'Categories Importance InReplyTo IsSubmitted IsDraft IsFromMe IsResend IsUnmodified InternetMessageHeaders '
              'DateTimeSent DateTimeCreated ResponseObjects ReminderDueBy ReminderIsSet ReminderNextTime '
              'ReminderMinutesBeforeStart DisplayCc DisplayTo HasAttachments ExtendedProperty').split()
ITEM_RANK = {n: i for i, n in enumerate(ITEM_ORDER)}
SERVER_FIELDS = ('ItemClass', 'Importance', 'Sensitivity', 'DateTimeReceived', 'DateTimeSent', 'DateTimeCreated',
                 'DisplayTo', 'DisplayCc', 'HasAttachments', 'Size', 'TimeZone')
# MAPI tags that mirror an item field.
TAG_FIELDS = {0x001A: 'ItemClass', 0x0037: 'Subject', 0x0E04: 'DisplayTo', 0x0E03: 'DisplayCc', 0x3007: 'DateTimeCreated',
              0x0039: 'DateTimeSent', 0x0E06: 'DateTimeReceived', 0x0E1B: 'HasAttachments', 0x0E08: 'Size',
              0x0C1A: 'SenderName', 0x0E07: 'MessageFlags'}
TIME_ZONES = {'UTC': '(UTC) Coordinated Universal Time', 'GMT Standard Time': '(UTC) Dublin, Edinburgh, Lisbon, London',
              'W. Europe Standard Time': '(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna',
              'Central Europe Standard Time': '(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague',
              'Russian Standard Time': '(UTC+03:00) Moscow, St. Petersburg',
              'Eastern Standard Time': '(UTC-05:00) Eastern Time (US & Canada)',
              'Pacific Standard Time': '(UTC-08:00) Pacific Time (US & Canada)', 'Tokyo Standard Time': '(UTC+09:00) Osaka, Sapporo, Tokyo'}


class EwsError(Exception):
    def __init__(self, code, message):
        Exception.__init__(self, message)
        self.code = code


class Store:
    """A mailbox or the public folder tree: its GUID is written into every id it issues."""

    def __init__(self, guid, user=None, password=None, name=None, smtp=None):
        self.guid, self.user, self.password, self.name, self.smtp = guid, user, password, name, smtp
        self.well_known = {}

    def new_id(self, obj):
        oid = base64.b64encode(b'\x00\x03\x24\x00' + self.guid.encode() + b'\x00\x01' +
                               next(COUNTER).to_bytes(8, 'big')).decode()
        OBJECTS[oid] = obj
        return oid


class Versioned:
    version = 0

    def change_key(self):
        return base64.b64encode(b'CQAAABYAAA' + self.version.to_bytes(4, 'big')).decode()


class Folder(Versioned):
    def __init__(self, store, name, cls, parent=None, well_known=None):
        self.store, self.name, self.cls, self.parent, self.well_known = store, name, cls, parent, well_known
        self.id = store.new_id(self)
        self.folders, self.items = [], []
        if parent is not None:
            parent.folders.append(self)
        if well_known:
            store.well_known[well_known] = self

    def remove(self):
        self.parent.folders.remove(self)
        for f in list(self.folders):
            f.remove()
        for i in list(self.items):
            i.remove()
        OBJECTS.pop(self.id, None)

    def render(self, base):
        e = ET.Element(t(FOLDER_KINDS.get(self.cls, 'Folder')))
        sub(e, t('FolderId'), Id=self.id, ChangeKey=self.change_key())
        if base != 'IdOnly':
            if self.parent is not None:
                sub(e, t('ParentFolderId'), Id=self.parent.id, ChangeKey=self.parent.change_key())
            if self.cls:
                sub(e, t('FolderClass'), self.cls)
            sub(e, t('DisplayName'), self.name)
            sub(e, t('TotalCount'), len(self.items))
            sub(e, t('ChildFolderCount'), len(self.folders))
        return e


def prop_key(uri):
    tag = uri.get('PropertyTag')
    if tag:
        return 'tag', int(tag, 16) if tag.lower().startswith('0x') else int(tag)
    pset = (uri.get('PropertySetId') or '').lower()
    if uri.get('PropertyId') is not None:
        return 'id', pset, int(uri.get('PropertyId'))
    return 'name', pset, uri.get('PropertyName')


def prop_element(uri, key, ptype, value):
    e = ET.Element(t('ExtendedProperty'))
    attrs = dict(uri.attrib)
    if key[0] == 'tag':
        attrs['PropertyTag'] = '0x%x' % key[1]
    attrs['PropertyType'] = ptype
    sub(e, t('ExtendedFieldURI'), **attrs)
    if isinstance(value, list):
        values = sub(e, t('Values'))
        for v in value:
            sub(values, t('Value'), v)
    else:
        sub(e, t('Value'), value)
    return e


class Item(Versioned):
    """An item as the client created it: its field elements, extended properties and attachments."""

    def __init__(self, store, element, folder=None):
        self.store, self.kind, self.folder = store, local(element.tag), None
        self.fields, self.props, self.attachments = [], {}, []
        self.created = now()
        self.id = store.new_id(self)
        for c in element:
            name = local(c.tag)
            if name == 'ExtendedProperty':
                self.set_prop(c)
            elif name == 'Attachments':
                for a in c:
                    self.attach(a)
            elif name not in ('ItemId', 'ParentFolderId'):
                self.fields.append(c)
        if folder is not None:
            self.move(folder, False)

    def set_prop(self, e):
        uri = child(e, 'ExtendedFieldURI')
        values = child(e, 'Values')
        value = [v.text or '' for v in values] if values is not None else text(e, 'Value', '')
        self.props[prop_key(uri)] = (uri.get('PropertyType'), value)

    def attach(self, a):
        att = Attachment(self, a)
        self.attachments.append(att)
        self.version += 1
        return att

    def move(self, folder, new_id=True):
        if self.folder is not None:
            self.folder.items.remove(self)
        if new_id:
            OBJECTS.pop(self.id, None)
            self.id = folder.store.new_id(self)
        self.folder = folder
        folder.items.append(self)

    def remove(self):
        if self.folder is not None:
            self.folder.items.remove(self)
        OBJECTS.pop(self.id, None)
        for a in self.attachments:
            OBJECTS.pop(a.id, None)

    def field(self, name, default=None):
        f = child(self.fields, name)
        return default if f is None else f

    def value(self, name):
        return text(self.fields, name, '')

    def names(self, list_name):
        lst = self.field(list_name)
        return '; '.join(text(mb, 'Name') or text(mb, 'EmailAddress') or '' for mb in lst) if lst is not None else ''

    def derived(self):
        """Fields the server fills in; an extended property the client set takes precedence."""
        def stored(tag, default):
            p = self.props.get(('tag', tag))
            return p[1] if p else default
        has_attachments = any(not a.inline for a in self.attachments)
        sender, zone = self.field('Sender', self.field('From')), self.field('StartTimeZone')
        return {'ItemClass': self.value('ItemClass') or DEFAULT_CLASS.get(self.kind, 'IPM'), 'Subject': self.value('Subject'),
                'Importance': self.value('Importance') or 'Normal', 'Sensitivity': self.value('Sensitivity') or 'Normal',
                'DateTimeCreated': stored(0x3007, self.created), 'DateTimeReceived': stored(0x0E06, self.created),
                'DateTimeSent': stored(0x0039, self.created), 'DisplayTo': self.names('ToRecipients'),
                'DisplayCc': self.names('CcRecipients'), 'HasAttachments': 'true' if has_attachments else 'false',
                'Size': str(sum(len(ET.tostring(f)) for f in self.fields) + sum(a.size() for a in self.attachments)),
                'SenderName': text(child(sender, 'Mailbox'), 'Name', ''),
                'MessageFlags': str((1 if self.value('IsRead') == 'true' else 0) | (0x10 if has_attachments else 0)),
                'TimeZone': TIME_ZONES.get(zone.get('Id'), '') if zone is not None else ''}

    def props_for(self, uris, d):
        out, seen = [], set()
        for uri in uris:
            key = prop_key(uri)
            if key in seen:
                continue
            seen.add(key)
            if key in self.props:
                out.append(prop_element(uri, key, *self.props[key]))
            elif key[0] == 'tag' and d.get(TAG_FIELDS.get(key[1])):
                out.append(prop_element(uri, key, uri.get('PropertyType'), d[TAG_FIELDS[key[1]]]))
        return out

    def render(self, base='AllProperties', uris=(), find=False, attached=False):
        kids = [] if attached else [ET.Element(t('ItemId'), Id=self.id, ChangeKey=self.change_key())]
        d = self.derived()
        if base != 'IdOnly':
            kids += [copy.deepcopy(f) for f in self.fields if local(f.tag) not in SERVER_FIELDS]
            for n in SERVER_FIELDS:
                if d[n]:
                    kids.append(ET.Element(t(n)))
                    kids[-1].text = d[n]
            if self.folder is not None:
                kids.append(ET.Element(t('ParentFolderId'), Id=self.folder.id, ChangeKey=self.folder.change_key()))
            if find:
                kids = [k for k in kids if local(k.tag) != 'Body']
            elif self.attachments:
                kids.append(ET.Element(t('Attachments')))
                kids[-1].extend(a.render(False) for a in self.attachments)
        kids += self.props_for(uris, d)
        kids.sort(key=lambda k: ITEM_RANK.get(local(k.tag), len(ITEM_RANK)))
        e = ET.Element(t(self.kind))
        e.extend(kids)
        return e


class Attachment:
    def __init__(self, parent, a):
        self.parent, self.kind = parent, local(a.tag)
        self.id = parent.store.new_id(self)
        self.name, self.content_type = text(a, 'Name', ''), text(a, 'ContentType')
        self.content_id, self.inline = text(a, 'ContentId'), text(a, 'IsInline') == 'true'
        self.photo, self.content = text(a, 'IsContactPhoto') == 'true', text(a, 'Content', '')
        self.item = None
        for c in a:
            if local(c.tag) in ITEM_KINDS:
                self.item = Item(parent.store, c)
                OBJECTS.pop(self.item.id, None)

    def size(self):
        return len(base64.b64decode(self.content)) if self.item is None else int(self.item.derived()['Size'])

    def render(self, full, uris=()):
        e = ET.Element(t(self.kind))
        sub(e, t('AttachmentId'), Id=self.id, RootItemId=self.parent.id, RootItemChangeKey=self.parent.change_key())
        sub(e, t('Name'), self.name)
        if self.content_type:
            sub(e, t('ContentType'), self.content_type)
        if self.content_id:
            sub(e, t('ContentId'), self.content_id)
        sub(e, t('Size'), self.size())
        sub(e, t('IsInline'), 'true' if self.inline else 'false')
        if self.item is None:
            sub(e, t('IsContactPhoto'), 'true' if self.photo else 'false')
            if full:
                sub(e, t('Content'), self.content)
        elif full:
            e.append(self.item.render('AllProperties', uris, attached=True))
        return e


class Session:
    """One request: the mailbox it acts on (the logged-on account's, or the impersonated one)."""

    def __init__(self, store):
        self.store = store

    def folder(self, e):
        """A FolderId, DistinguishedFolderId or the element holding one."""
        if local(e.tag) not in ('FolderId', 'DistinguishedFolderId'):
            e = e[0]
        if local(e.tag) == 'DistinguishedFolderId':
            f = (PUBLIC if e.get('Id') == 'publicfoldersroot' else self.store).well_known.get(e.get('Id'))
        else:
            f = OBJECTS.get(e.get('Id'))
        if not isinstance(f, Folder):
            raise EwsError('ErrorFolderNotFound', 'The specified folder could not be found in the store.')
        return f


def mailbox_by_smtp(smtp):
    for b in BOXES:
        if b.smtp.lower() == smtp.lower():
            return b
    return None


def find(kind, oid):
    obj = OBJECTS.get(oid)
    if not isinstance(obj, kind):
        raise EwsError('ErrorItemNotFound', 'The specified object was not found in the store.')
    return obj


def shape(op, name):
    s = child(op, name)
    uris = child(s, 'AdditionalProperties')
    return text(s, 'BaseShape', 'Default'), [u for u in uris if local(u.tag) == 'ExtendedFieldURI'] if uris is not None else []


def matches(r, get):
    """Evaluates the restriction kinds the client sends: Contains and IsGreaterThan."""
    kind = local(r.tag)
    value = get(child(r, 'FieldURI').get('FieldURI'))
    const = r.find('.//' + t('Constant')).get('Value')
    if kind == 'Contains':
        if r.get('ContainmentComparison', 'Exact') != 'Exact':
            value, const = value.lower(), const.lower()
        mode = r.get('ContainmentMode', 'FullString')
        return value == const if mode == 'FullString' else value.startswith(const) if mode == 'Prefixed' else const in value
    if kind == 'IsGreaterThan':
        return parse_time(value) > parse_time(const)
    raise EwsError('ErrorUnsupportedPathForQuery', 'Restriction %s is not supported.' % kind)


def each(elements, fn):
    """One result per requested element: its payload, or the EwsError it ended in."""
    out = []
    for e in elements:
        try:
            out.append(fn(e))
        except EwsError as ex:
            out.append(ex)
    return out


def op_GetFolder(op, s):
    base = shape(op, 'FolderShape')[0]
    return each(child(op, 'FolderIds'), lambda e: [('Folders', [s.folder(e).render(base)])])


def op_FindFolder(op, s):
    base, r = shape(op, 'FolderShape')[0], child(op, 'Restriction')

    def one(e):
        found = [f for f in s.folder(e).folders if r is None or matches(r[0], lambda uri: {'folder:DisplayName': f.name}[uri])]
        root = ET.Element(m('RootFolder'), TotalItemsInView=str(len(found)), IncludesLastItemInRange='true')
        sub(root, t('Folders')).extend(f.render(base) for f in found)
        return [root]
    return each(child(op, 'ParentFolderIds'), one)


def op_FindItem(op, s):
    base, uris = shape(op, 'ItemShape')
    view, r = child(op, 'IndexedPageItemView'), child(op, 'Restriction')

    def one(e):
        items = [i for i in s.folder(e).items if r is None or matches(r[0], lambda uri: i.derived()[uri.split(':')[1]])]
        total, offset, count = len(items), 0, len(items)
        if view is not None:
            offset, count = int(view.get('Offset', 0)), int(view.get('MaxEntriesReturned', total))
        items = items[offset:offset + count]
        root = ET.Element(m('RootFolder'), IndexedPagingOffset=str(offset + len(items)), TotalItemsInView=str(total),
                          IncludesLastItemInRange='true' if offset + len(items) >= total else 'false')
        sub(root, t('Items')).extend(i.render(base, uris, find=True) for i in items)
        return [root]
    return each(child(op, 'ParentFolderIds'), one)


def op_GetItem(op, s):
    base, uris = shape(op, 'ItemShape')
    return each(child(op, 'ItemIds'), lambda e: [('Items', [find(Item, e.get('Id')).render(base, uris)])])


def refusal(kind, folder):
    """The folder-class rules for creating an item."""
    cls = folder.cls or ''
    for kinds, prefixes, code, what in (
            (('CalendarItem',), ('IPF.Appointment',), 'ErrorCannotCreateCalendarItemInNonCalendarFolder', 'Calendar items'),
            (('Task',), ('IPF.Task',), 'ErrorCannotCreateTaskInNonTaskFolder', 'Tasks'),
            (('Contact', 'DistributionList'), ('IPF.Contact',), 'ErrorCannotCreateContactInNonContactFolder', 'Contacts'),
            (('PostItem',), ('IPF.Note', 'IPF.Post'), 'ErrorCannotCreatePostItemInNonMailFolder', 'Post items')):
        if kind in kinds and not cls.startswith(prefixes):
            raise EwsError(code, '%s can only be created in folders of class %s.' % (what, prefixes[0]))


def op_CreateItem(op, s):
    folder = s.folder(child(op, 'SavedItemFolderId'))

    def one(e):
        refusal(local(e.tag), folder)
        return [('Items', [Item(folder.store, e, folder).render('IdOnly')])]
    return each(child(op, 'Items'), one)


def op_CreateAttachment(op, s):
    parent = find(Item, child(op, 'ParentItemId').get('Id'))
    return each(child(op, 'Attachments'), lambda a: [('Attachments', [parent.attach(a).render(False)])])


def op_GetAttachment(op, s):
    uris = shape(op, 'AttachmentShape')[1]
    return each(child(op, 'AttachmentIds'), lambda e: [('Attachments', [find(Attachment, e.get('Id')).render(True, uris)])])


def op_MoveItem(op, s):
    folder = s.folder(child(op, 'ToFolderId'))

    def one(e):
        item = find(Item, e.get('Id'))
        item.move(folder)
        return [('Items', [item.render('IdOnly')] if text(op, 'ReturnNewItemIds') != 'false' else [])]
    return each(child(op, 'ItemIds'), one)


def op_DeleteItem(op, s):
    return each(child(op, 'ItemIds'), lambda e: find(Item, e.get('Id')).remove() or [])


def op_CreateFolder(op, s):
    parent = s.folder(child(op, 'ParentFolderId'))

    def one(e):
        name = text(e, 'DisplayName', '')
        if any(f.name.lower() == name.lower() for f in parent.folders):
            raise EwsError('ErrorFolderExists', 'A folder with the specified name already exists.')
        return [('Folders', [Folder(parent.store, name, text(e, 'FolderClass'), parent).render('IdOnly')])]
    return each(child(op, 'Folders'), one)


def op_DeleteFolder(op, s):
    def one(e):
        f = find(Folder, e.get('Id'))
        if f.well_known:
            raise EwsError('ErrorDeleteDistinguishedFolder', 'Distinguished folders cannot be deleted.')
        f.remove()
        return []
    return each(child(op, 'FolderIds'), one)


def op_UpdateFolder(op, s):
    def one(change):
        f = s.folder(change)
        for u in child(change, 'Updates'):
            field = child(u, 'FieldURI').get('FieldURI').split(':')[1]
            value = text(u[1], field)
            if field != 'DisplayName' or not value:
                raise EwsError('ErrorInvalidPropertySet', 'Property %s cannot be set this way.' % field)
            f.name = value
        f.version += 1
        return [('Folders', [f.render('IdOnly')])]
    return each(child(op, 'FolderChanges'), one)


def op_ResolveNames(op, s):
    entry = text(op, 'UnresolvedEntry', '').lower()
    found = [b for b in BOXES if any(v.lower().startswith(entry) for v in (b.user, b.name, b.smtp))]
    if not found:
        raise EwsError('ErrorNameResolutionNoResults', 'No results were found.')
    rs = ET.Element(m('ResolutionSet'), TotalItemsInView=str(len(found)), IncludesLastItemInRange='true')
    for b in found:
        mb = sub(sub(rs, t('Resolution')), t('Mailbox'))
        for n, v in (('Name', b.name), ('EmailAddress', b.smtp), ('RoutingType', 'SMTP'), ('MailboxType', 'Mailbox')):
            sub(mb, t(n), v)
    if len(found) > 1:
        return [('Warning', 'ErrorNameResolutionMultipleResults', 'Multiple results were found.', [rs])]
    return [[rs]]


def op_GetServerTimeZones(op, s):
    known = [e.text for e in child(op, 'Ids') if e.text in TIME_ZONES]
    if not known:
        raise EwsError('ErrorTimeZone', 'The time zone is not supported.')
    defs = ET.Element(m('TimeZoneDefinitions'))
    for i in known:
        sub(defs, t('TimeZoneDefinition'), Id=i, Name=TIME_ZONES[i])
    return [[defs]]


def respond(name, op, s):
    """The response messages of one operation, in request order."""
    try:
        results = globals()['op_' + name](op, s)
    except EwsError as ex:
        results = [ex]
    msgs = []
    for r in results:
        cls, code, message_text = 'Success', 'NoError', None
        if isinstance(r, EwsError):
            cls, code, message_text, r = 'Error', r.code, str(r), []
        elif isinstance(r, tuple):
            cls, code, message_text, r = r
        e = ET.Element(m(name + 'ResponseMessage'), ResponseClass=cls)
        if message_text:
            sub(e, m('MessageText'), message_text)
        sub(e, m('ResponseCode'), code)
        for p in r:
            if isinstance(p, tuple):
                sub(e, m(p[0])).extend(p[1])
            else:
                e.append(p)
        msgs.append(e)
    return msgs


def load_seed(path):
    """<Seed><Mailbox Guid User Password Name Smtp> and <PublicFolders Guid>, holding <Folder Name Class
    [WellKnown]> trees whose items are EWS item elements; Repeat="n" makes n copies, {n} numbering them."""
    global PUBLIC
    root = ET.parse(path).getroot()

    def folders(store, e, parent):
        for c in e:
            if local(c.tag) == 'Folder':
                folders(store, c, Folder(store, c.get('Name'), c.get('Class'), parent, c.get('WellKnown')))
            elif local(c.tag) in ITEM_KINDS:
                for n in range(1, int(c.attrib.pop('Repeat', 1)) + 1):
                    item = copy.deepcopy(c)
                    for x in item.iter():
                        x.text = x.text and x.text.replace('{n}', str(n))
                    Item(store, item, parent)

    for e in root:
        if local(e.tag) == 'Mailbox':
            store = Store(e.get('Guid'), e.get('User'), e.get('Password'), e.get('Name'), e.get('Smtp'))
            BOXES.append(store)
            folders(store, e, Folder(store, 'Top of Information Store', 'IPF', None, 'msgfolderroot'))
        else:
            PUBLIC = Store(e.get('Guid'))
            folders(PUBLIC, e, Folder(PUBLIC, 'IPM_SUBTREE', 'IPF', None, 'publicfoldersroot'))


def envelope(body, header=True):
    env = ET.Element('{%s}Envelope' % S)
    if header:
        sub(sub(env, '{%s}Header' % S), t('ServerVersionInfo'), MajorVersion=15, MinorVersion=0, MajorBuildNumber=847,
            MinorBuildNumber=32, Version='Exchange2013_SP1')
    sub(env, '{%s}Body' % S).append(body)
    return b'<?xml version="1.0" encoding="utf-8"?>' + ET.tostring(env)


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def send(self, code, body, ctype='text/xml; charset=utf-8', extra=()):
        self.send_response(code)
        for k, v in (('Content-Type', ctype), ('Content-Length', str(len(body)))) + tuple(extra):
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        # The web root asks for credentials, as on a server whose site takes Windows authentication.
        if self.account() is None:
            return self.send(401, b'Unauthorized', 'text/plain', (('WWW-Authenticate', 'Basic realm="localhost"'),))
        self.send(200 if self.path == '/' else 404, b'EWS stand-in', 'text/plain')

    def account(self):
        auth = self.headers.get('Authorization', '')
        if auth.startswith('Basic '):
            user, _, password = base64.b64decode(auth[6:]).decode('utf-8', 'replace').partition(':')
            user = user.split('\\')[-1].lower()
            for b in BOXES:
                if b.user.lower() == user and b.password == password:
                    return b
        return None

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if self.path.lower() != '/ews/exchange.asmx':
            return self.send(404, b'Not found', 'text/plain')
        user = self.account()
        if user is None:
            return self.send(401, b'Unauthorized', 'text/plain', (('WWW-Authenticate', 'Basic realm="localhost"'),))
        with LOCK:
            try:
                env = ET.fromstring(body)
                op = env.find('{%s}Body' % S)[0]
                store = user
                smtp = env.find('.//' + t('ConnectingSID'))
                if smtp is not None:
                    store = mailbox_by_smtp(smtp[0].text or '')
                    if store is None:
                        raise EwsError('ErrorNonExistentMailbox', 'The SMTP address has no mailbox associated with it.')
                name = local(op.tag)
                resp = ET.Element(m(name + 'Response'))
                sub(resp, m('ResponseMessages')).extend(respond(name, op, Session(store)))
                self.send(200, envelope(resp))
            except Exception as ex:
                fault = ET.Element('{%s}Fault' % S)
                sub(fault, 'faultcode', 's:Client' if isinstance(ex, EwsError) else 's:Server')
                sub(fault, 'faultstring', '%s: %s' % (getattr(ex, 'code', type(ex).__name__), ex))
                self.send(500, envelope(fault, False))

    def log_message(self, fmt, *args):
        if os.environ.get('EWS_STUB_LOG'):
            BaseHTTPRequestHandler.log_message(self, fmt, *args)


class Server(ThreadingHTTPServer):
    def handle_error(self, request, client_address):
        if os.environ.get('EWS_STUB_LOG'):
            ThreadingHTTPServer.handle_error(self, request, client_address)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description='EWS stand-in')
    ap.add_argument('--seed', default=os.path.join(here, 'seed.xml'))
    ap.add_argument('--port', type=int, default=443)
    ap.add_argument('--cert', default=os.path.join(here, 'localhost.crt'))
    ap.add_argument('--key', default=os.path.join(here, 'localhost.key'))
    args = ap.parse_args()
    load_seed(args.seed)
    server = Server(('', args.port), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(args.cert, args.key)
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    print('EWS stand-in listening on port %d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
