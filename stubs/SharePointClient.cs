// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client), with only the members
// that src/ calls. The site is a folder on this machine holding site.xml: the signed-in user's login
// (the sign-in stand-in), the site groups with their members, and each list by its Guid with its items,
// one element an item and one attribute a field. A library's files lie in the list's Folder beside it.
// Load marks objects and ExecuteQueryAsync carries out what was queued since the last call, on another
// thread, as the real client does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public delegate void ClientRequestSucceededEventHandler(object sender, ClientRequestSucceededEventArgs args);

    public delegate void ClientRequestFailedEventHandler(object sender, ClientRequestFailedEventArgs args);

    public class ClientRequestSucceededEventArgs : EventArgs
    {
    }

    public class ClientRequestFailedEventArgs : EventArgs
    {
        internal ClientRequestFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class ClientContext
    {
        private static readonly object siteFiles = new object();
        private readonly object gate = new object();
        private List<ClientObject> pending = new List<ClientObject>();

        /// <summary>
        /// Takes a folder on this machine, where SharePoint's ClientContext takes the site's web
        /// URL; Url is that folder's file URI with no trailing slash.
        /// </summary>
        public ClientContext(string site)
        {
            Folder = Path.GetFullPath(site);
            Url = new Uri(Folder).AbsoluteUri.TrimEnd('/');
            Web = new Web(this);
            Site = new Site(Web);
        }

        public static ClientContext Current { get; set; }

        public string Url { get; private set; }

        public Web Web { get; private set; }

        public Site Site { get; private set; }

        internal string Folder { get; private set; }

        public void Load(ClientObject clientObject)
        {
            Queue(clientObject);
        }

        internal void Queue(ClientObject clientObject)
        {
            lock (gate)
            {
                if (!pending.Contains(clientObject))
                {
                    pending.Add(clientObject);
                }
            }
        }

        public void ExecuteQueryAsync(ClientRequestSucceededEventHandler succeeded, ClientRequestFailedEventHandler failed)
        {
            List<ClientObject> batch;
            lock (gate)
            {
                batch = pending;
                pending = new List<ClientObject>();
            }
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    lock (siteFiles)
                    {
                        string file = Path.Combine(Folder, "site.xml");
                        XDocument site = XDocument.Load(file);
                        bool changed = false;
                        site.Changed += (sender, args) => changed = true;
                        foreach (ClientObject clientObject in batch)
                        {
                            clientObject.Execute(site.Root);
                        }
                        if (changed)
                        {
                            site.Save(file);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (failed != null)
                    {
                        failed(this, new ClientRequestFailedEventArgs(e));
                    }
                    return;
                }
                succeeded(this, new ClientRequestSucceededEventArgs());
            });
        }
    }

    /// <summary>
    /// What Load marks: each object does its part of the request against the site's XML.
    /// </summary>
    public abstract class ClientObject
    {
        internal virtual void Execute(XElement site)
        {
        }

        /// <summary>
        /// The site's List or Group element with the given id; an unknown id fails the request.
        /// </summary>
        internal static XElement Find(XElement site, string kind, object id)
        {
            XElement found = site.Elements(kind).FirstOrDefault(e => string.Equals((string)e.Attribute("Id"), id.ToString(), StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new InvalidOperationException("The site has no " + kind + " " + id + ".");
            }
            return found;
        }
    }

    public class Web
    {
        internal Web(ClientContext context)
        {
            Lists = new ListCollection(context);
            CurrentUser = new User(null);
            SiteGroups = new GroupCollection();
        }

        public ListCollection Lists { get; private set; }

        public User CurrentUser { get; private set; }

        public GroupCollection SiteGroups { get; private set; }
    }

    public class Site
    {
        internal Site(Web rootWeb)
        {
            RootWeb = rootWeb;
        }

        public Web RootWeb { get; private set; }
    }

    public class ListCollection
    {
        private readonly ClientContext context;

        internal ListCollection(ClientContext context)
        {
            this.context = context;
        }

        public List GetById(Guid id)
        {
            return new List(context, id);
        }
    }

    public class List : ClientObject
    {
        private readonly Guid id;

        internal List(ClientContext context, Guid id)
        {
            Context = context;
            this.id = id;
        }

        internal ClientContext Context { get; private set; }

        public Folder RootFolder
        {
            get { return new Folder(this); }
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(this, query.ViewXml);
        }

        /// <summary>
        /// The creation information is ignored in this stub, unlike SharePoint, which uses its
        /// folder URL, leaf name and object type; the new item reaches the list only once Update
        /// queues it.
        /// </summary>
        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            return new ListItem(this, new Dictionary<string, object>());
        }

        internal override void Execute(XElement site)
        {
            Find(site);
        }

        internal XElement Find(XElement site)
        {
            return Find(site, "List", id);
        }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
    }

    public class ListItemCollection : ClientObject, IEnumerable<ListItem>
    {
        private readonly List list;
        private readonly string viewXml;
        private List<ListItem> items = new List<ListItem>();

        internal ListItemCollection(List list, string viewXml)
        {
            this.list = list;
            this.viewXml = viewXml;
        }

        /// <summary>
        /// Evaluates the query's CAML: an Eq of a FieldRef and a Value, or an And of conditions, in
        /// its Where, and its RowLimit.
        /// </summary>
        internal override void Execute(XElement site)
        {
            XElement view = XElement.Parse(viewXml);
            // Only Where and RowLimit are read: an OrderBy is ignored here, so rows keep their
            // order in site.xml, unlike SharePoint, which sorts by it.
            IEnumerable<XElement> rows = list.Find(site).Elements("Item");
            XElement where = view.Descendants("Where").FirstOrDefault();
            if (where != null)
            {
                rows = rows.Where(row => Matches(where.Elements().First(), row));
            }
            XElement rowLimit = view.Element("RowLimit");
            if (rowLimit != null)
            {
                rows = rows.Take((int)rowLimit);
            }
            // Every field comes back as a string from its attribute, where SharePoint returns
            // typed values such as numbers, dates and lookups.
            items = rows.Select(row => new ListItem(list, row.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value))).ToList();
        }

        private static bool Matches(XElement condition, XElement row)
        {
            if (condition.Name == "And")
            {
                return condition.Elements().All(c => Matches(c, row));
            }
            // Any condition but And is compared as an Eq of text, so Neq, Lt or Contains act as Eq
            // in this stub, unlike SharePoint's CAML.
            return (string)row.Attribute((string)condition.Element("FieldRef").Attribute("Name")) == (string)condition.Element("Value");
        }

        public IEnumerator<ListItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ListItemCreationInformation
    {
    }

    public class ListItem : ClientObject
    {
        private readonly List list;
        private readonly Dictionary<string, object> fields;

        internal ListItem(List list, Dictionary<string, object> fields)
        {
            this.list = list;
            this.fields = fields;
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                fields.TryGetValue(fieldName, out value);
                return value;
            }
            set { fields[fieldName] = value; }
        }

        public void Update()
        {
            list.Context.Queue(this);
        }

        /// <summary>
        /// Adds the item, made by AddItem, to its list.
        /// </summary>
        internal override void Execute(XElement site)
        {
            // Updating an item read by a query appends a second Item element instead of changing
            // the first, unlike SharePoint, where Update edits that item.
            list.Find(site).Add(new XElement("Item", fields.Select(f => new XAttribute(f.Key, f.Value))));
        }
    }

    public class Folder
    {
        internal Folder(List list)
        {
            Files = new FileCollection(list);
        }

        public FileCollection Files { get; private set; }
    }

    public class FileCollection
    {
        private readonly List list;

        internal FileCollection(List list)
        {
            this.list = list;
        }

        public File Add(FileCreationInformation parameters)
        {
            File file = new File(list, parameters.Url, parameters.Content);
            list.Context.Queue(file);
            return file;
        }
    }

    public class FileCreationInformation
    {
        public byte[] Content { get; set; }

        public string Url { get; set; }
    }

    public class File : ClientObject
    {
        private readonly List list;
        private readonly string url;
        private readonly byte[] content;

        internal File(List list, string url, byte[] content)
        {
            this.list = list;
            this.url = url;
            this.content = content;
        }

        /// <summary>
        /// Writes the file into the folder that its library maps to.
        /// </summary>
        internal override void Execute(XElement site)
        {
            string folder = Path.Combine(list.Context.Folder, (string)list.Find(site).Attribute("Folder"));
            Directory.CreateDirectory(folder);
            // Writes over a file of the same name, while SharePoint's Files.Add fails on an
            // existing name unless Overwrite is set, a property this stub lacks.
            System.IO.File.WriteAllBytes(Path.Combine(folder, url), content);
        }
    }

    public class GroupCollection : ClientObject
    {
        public Group GetById(int id)
        {
            return new Group(id);
        }
    }

    public class Group : ClientObject
    {
        private readonly int id;

        internal Group(int id)
        {
            this.id = id;
            Users = new UserCollection(this);
        }

        public UserCollection Users { get; private set; }

        internal override void Execute(XElement site)
        {
            Find(site);
        }

        internal XElement Find(XElement site)
        {
            return Find(site, "Group", id);
        }
    }

    public class UserCollection : ClientObject, IEnumerable<User>
    {
        private readonly Group group;
        private List<User> users = new List<User>();

        internal UserCollection(Group group)
        {
            this.group = group;
        }

        internal override void Execute(XElement site)
        {
            users = group.Find(site).Elements("User").Select(u => new User((string)u.Attribute("LoginName"))).ToList();
        }

        public IEnumerator<User> GetEnumerator()
        {
            return users.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class User : ClientObject
    {
        internal User(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }

        /// <summary>
        /// The signed-in user, made without a login, takes the site's.
        /// </summary>
        internal override void Execute(XElement site)
        {
            LoginName = LoginName ?? (string)site.Attribute("User");
        }
    }
}
