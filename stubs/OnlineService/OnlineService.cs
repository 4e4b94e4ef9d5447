// Stand-in for the ZenlaTo Online ("PM Online") web service (<address>/service/*.php) that RaltaTec signs in to and exchanges data with; its state is plain files in a data folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OnlineService
{
    // One request: its path, headers, form body and the account that signed it; the reply is written to Out.
    class Call
    {
        public string Path;
        public NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public Stream Out;
        public XDocument Accounts;
        public XElement Account;

        public string H(string name) { return Headers[name] ?? string.Empty; }
        public string Action { get { return H("action"); } }
        public string Login { get { return (string)Account.Attribute("login"); } }
        public string Uid { get { return (string)Account.Attribute("uid"); } }

        public byte[] FormBytes(string key)
        {
            foreach (string pair in Encoding.ASCII.GetString(Body).Split('&'))
                if (pair.StartsWith(key + "="))
                    return HttpUtility.UrlDecodeToBytes(pair.Substring(key.Length + 1));
            return null;
        }
    }

    static class Program
    {
        const string LoginError = "Неверный логин или пароль";
        static string _data, _config, _ftpServer, _ftpUser, _ftpPass;
        // Catalogue lists by elementReqID (1 brand, 2 line, 3 concentree, 4 gender, 5 pack, 6 flanker) and by the name in add_new_X_... actions.
        static readonly string[] Lists = { "", "designers", "lines", "concentrees", "genders", "packs", "flankers" };
        static readonly Dictionary<string, string> Kinds = new Dictionary<string, string> {
            { "brand", "designers" }, { "line", "lines" }, { "concentree", "concentrees" }, { "gender", "genders" }, { "package", "packs" }, { "flanker", "flankers" } };
        static readonly Dictionary<string, Action<Call>> Handlers = new Dictionary<string, Action<Call>> {
            { "/service/check_user.php", CheckUser }, { "/service/new_user.php", Subscribers }, { "/service/get_config.php", GetConfig },
            { "/service/get_notification.php", Notification }, { "/service/get_price.php", PriceLists }, { "/service/get_orders.php", Orders },
            { "/service/db_update.php", c => DbUpdate(c, false) }, { "/service/db_subscribers_update.php", c => DbUpdate(c, true) },
            { "/service/db_arch.php", Backup }, { "/service/pm_docLock.php", UserId }, { "/service/fra_api.php", UpdateBrand },
            { "/service/fra_api_v2.php", Designers }, { "/service/get_gingerPM_data.php", Catalogue } };

        static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.Error.WriteLine("usage: mono OnlineService.exe <port> <data folder> <Configuration.xml> <ftp host:port> <ftp user> <ftp password>");
                return 1;
            }
            _data = args[1]; _config = args[2]; _ftpServer = args[3]; _ftpUser = args[4]; _ftpPass = args[5];
            // HttpListener is not used: Mono's refuses a POST without Content-Length (411), and Mono's HttpWebRequest sends
            // the program's bodiless POSTs just so. A plain HTTP/1.1 exchange over TcpListener, one request per connection.
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("ZenlaTo Online stand-in on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream net = client.GetStream())
            {
                Call c = new Call { Out = net };
                string[] request = ReadLine(net).Split(' ');
                if (request.Length < 2) return;
                for (string line = ReadLine(net); line.Length > 0; line = ReadLine(net))
                    c.Headers.Add(line.Substring(0, line.IndexOf(':')).Trim(), line.Substring(line.IndexOf(':') + 1).Trim());
                if (c.H("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    net.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                c.Body = new byte[int.Parse(c.H("Content-Length").Length > 0 ? c.H("Content-Length") : "0")];
                for (int read = 0, n; read < c.Body.Length && (n = net.Read(c.Body, read, c.Body.Length - read)) > 0; read += n) { }
                c.Path = Uri.UnescapeDataString(request[1].Split('?')[0]);
                lock (Handlers)
                {
                    try { Handle(c); }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        try { Text(c, 500, ex.Message); } catch (Exception) { }
                    }
                }
            }
        }

        static string ReadLine(Stream s)
        {
            List<byte> line = new List<byte>();
            for (int b = s.ReadByte(); b >= 0 && b != '\n'; b = s.ReadByte())
                if (b != '\r') line.Add((byte)b);
            return Encoding.UTF8.GetString(line.ToArray());
        }

        static void Handle(Call c)
        {
            if (c.Path.StartsWith("/download/"))
            {
                string file = Path.Combine(_data, "download", Path.GetFileName(c.Path));
                if (File.Exists(file)) Send(c, 200, "application/octet-stream", File.ReadAllBytes(file));
                else Text(c, 404, "Файл не найден");
                return;
            }
            Action<Call> handler;
            if (!Handlers.TryGetValue(c.Path, out handler)) { Text(c, 404, "Неизвестный адрес"); return; }
            c.Accounts = Load("accounts.xml");
            string login = c.H("login");
            c.Account = c.Accounts.Root.Elements("account").FirstOrDefault(a => login.Length > 0
                && string.Equals((string)a.Attribute("login"), login, StringComparison.OrdinalIgnoreCase) && (string)a.Attribute("password") == c.H("password"));
            handler(c);
        }

        #region replies and files

        static void Send(Call c, int status, string type, byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                status, HttpWorkerRequest.GetStatusDescription(status), type, body.Length));
            c.Out.Write(head, 0, head.Length);
            c.Out.Write(body, 0, body.Length);
        }

        static void Text(Call c, int status, string text) { Send(c, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text)); }

        static void Json(Call c, object value) { Send(c, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value))); }

        static void Xml(Call c, string error, string msg, params object[] content)
        {
            XElement reply = new XElement("reply", new XElement("error", error), new XElement("msg", msg), content);
            Send(c, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + reply.ToString(SaveOptions.DisableFormatting)));
        }

        // A request without a valid login and password is refused: in the <reply> XML where the caller reads it, otherwise with 403.
        static bool Auth(Call c, bool xml)
        {
            if (c.Account != null) return true;
            if (xml) Xml(c, "1", LoginError);
            else Text(c, 403, LoginError);
            return false;
        }

        static XDocument Load(string name)
        {
            string file = Path.Combine(_data, name);
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("data"));
        }

        static void Save(XDocument doc, string name)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_data, name)));
            doc.Save(Path.Combine(_data, name));
        }

        static IEnumerable<XElement> SubscribersOf(Call c) { return c.Accounts.Root.Elements("account").Where(a => (string)a.Attribute("owner") == c.Uid); }

        static XElement Subscriber(Call c, string uid) { return SubscribersOf(c).FirstOrDefault(a => (string)a.Attribute("uid") == uid); }

        static string OrderFile(string uid) { return Path.Combine("orders", uid + ".xml"); }

        static byte[] FtpFetch(string name)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Credentials = new NetworkCredential(_ftpUser, _ftpPass);
                return wc.DownloadData("ftp://" + _ftpServer + "/" + Path.GetFileName(name));
            }
        }

        // The file sent as the form field db, or left on the FTP server under the name in the ftp_file header.
        static byte[] Received(Call c)
        {
            return c.H("ftp_file").Length > 0 ? FtpFetch(c.H("ftp_file")) : c.FormBytes("db");
        }

        // The single file of a zip archive, or null when the archive is broken or holds more or fewer files.
        static byte[] SingleFile(byte[] zip)
        {
            try
            {
                using (ZipArchive arch = new ZipArchive(new MemoryStream(zip)))
                {
                    ZipArchiveEntry[] files = arch.Entries.Where(e => e.Name.Length > 0).ToArray();
                    if (files.Length != 1) return null;
                    using (Stream s = files[0].Open())
                    using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); return ms.ToArray(); }
                }
            }
            catch (InvalidDataException) { return null; }
        }

        #endregion

        // check_user.php: the login check (subscription info, own site), versions, FTP credentials, backup state.
        static void CheckUser(Call c)
        {
            switch (c.Action)
            {
                case "get_ftp_data":
                    if (Auth(c, false)) Json(c, new { ftp_server = _ftpServer, ftp_user = _ftpUser, ftp_password = _ftpPass });
                    return;
                case "get_db_arch_info":
                    if (!Auth(c, false)) return;
                    FileInfo fi = new FileInfo(Path.Combine(_data, "backups", c.Uid + ".zip"));
                    if (!fi.Exists) Json(c, new { error = "2", msg = "Резервная копия базы данных в ZenlaTo Online не сохранялась" });
                    else if (fi.LastWriteTime < DateTime.Now.AddDays(-7)) Json(c, new { error = "1", msg = string.Format("Последняя резервная копия базы данных от {0:dd.MM.yyyy HH:mm} устарела", fi.LastWriteTime) });
                    else Json(c, new { error = "0", msg = string.Format("Резервная копия базы данных от {0:dd.MM.yyyy HH:mm}, {1} байт", fi.LastWriteTime, fi.Length) });
                    return;
                case "checkVer":
                    if (!Auth(c, true)) return;
                    XElement ver = Load("versions.xml").Root.Elements("version").FirstOrDefault(v => (string)v.Attribute("softwareID") == c.H("softwareID"));
                    if (ver == null) Xml(c, "1", "Нет сведений о версии программы " + c.H("softwareID"));
                    else Xml(c, "0", ver.Value);
                    return;
                default:
                    if (!Auth(c, true)) return;
                    string site = (string)c.Account.Attribute("site");
                    Xml(c, "0", "Подписка " + c.Login + " действует до " + (string)c.Account.Attribute("valid_till"), string.IsNullOrEmpty(site) ? null : new XElement("enter_site", site));
                    return;
            }
        }

        // new_user.php: the account's subscribers listed, added, edited and deleted.
        static void Subscribers(Call c)
        {
            if (!Auth(c, true)) return;
            string subLogin = c.H("sub_login");
            Func<string, bool> taken = (uid) => c.Accounts.Root.Elements("account").Any(a => (string)a.Attribute("uid") != uid
                && string.Equals((string)a.Attribute("login"), subLogin, StringComparison.OrdinalIgnoreCase));
            switch (c.Action)
            {
                case "get_subscribers_list":
                    Xml(c, "0", string.Empty, new XElement("data", SubscribersOf(c).Select(a => new XElement("row",
                        new XElement("uid", (string)a.Attribute("uid")), new XElement("login", (string)a.Attribute("login")),
                        new XElement("valid_till", (string)a.Attribute("valid_till")),
                        new XElement("have_order", Load(OrderFile((string)a.Attribute("uid"))).Root.Elements("row").Any() ? 1 : 0)))));
                    return;
                case "add_new_subscriber":
                    if (subLogin.Length == 0 || c.H("sub_password").Length == 0) { Xml(c, "1", "Не заданы логин или пароль подписчика"); return; }
                    if (taken(null)) { Xml(c, "1", "Логин " + subLogin + " уже занят"); return; }
                    int newId = c.Accounts.Root.Elements("account").Select(a => (int)a.Attribute("uid")).DefaultIfEmpty(0).Max() + 1;
                    c.Accounts.Root.Add(new XElement("account", new XAttribute("uid", newId), new XAttribute("login", subLogin), new XAttribute("password", c.H("sub_password")),
                        new XAttribute("valid_till", (string)c.Account.Attribute("valid_till")), new XAttribute("owner", c.Uid)));
                    Save(c.Accounts, "accounts.xml");
                    Xml(c, "0", "Подписчик " + subLogin + " добавлен", new XElement("new_id", newId));
                    return;
                case "edit_subscriber_data":
                    XElement sub = Subscriber(c, c.H("sub_id"));
                    if (sub == null) { Xml(c, "1", "Подписчик " + c.H("sub_id") + " не найден"); return; }
                    if (subLogin.Length == 0 || c.H("sub_password").Length == 0) { Xml(c, "1", "Не заданы логин или пароль подписчика"); return; }
                    if (taken(c.H("sub_id"))) { Xml(c, "1", "Логин " + subLogin + " уже занят"); return; }
                    sub.SetAttributeValue("login", subLogin);
                    sub.SetAttributeValue("password", c.H("sub_password"));
                    Save(c.Accounts, "accounts.xml");
                    Xml(c, "0", "Данные подписчика " + subLogin + " изменены");
                    return;
                case "del_user":
                    XElement del = Subscriber(c, c.H("uid"));
                    if (del == null) { Xml(c, "1", "Подписчик " + c.H("uid") + " не найден"); return; }
                    del.Remove();
                    Save(c.Accounts, "accounts.xml");
                    File.Delete(Path.Combine(_data, OrderFile(c.H("uid"))));
                    Xml(c, "0", "Подписчик " + (string)del.Attribute("login") + " удален");
                    return;
            }
            Xml(c, "1", "Неизвестное действие " + c.Action);
        }

        // get_config.php: the configuration DataSet the program ships with, and the SQL file.
        static void GetConfig(Call c)
        {
            if (!Auth(c, false)) return;
            string file = c.Action == "get_xml_config" ? _config : c.Action == "get_bin_file" ? Path.Combine(_data, "config.sql") : null;
            if (file == null || !File.Exists(file)) Text(c, 404, "Файл не найден");
            else Send(c, 200, "text/xml; charset=utf-8", File.ReadAllBytes(file));
        }

        // get_notification.php: the first notification (for all or for this login) not yet given to this login.
        static void Notification(Call c)
        {
            if (!Auth(c, true)) return;
            XDocument doc = Load("notifications.xml");
            XElement n = doc.Root.Elements("notify").FirstOrDefault(e => ((string)e.Attribute("login") ?? string.Empty) is string l && (l.Length == 0 || l == c.Login)
                && !((string)e.Attribute("delivered") ?? string.Empty).Contains(";" + c.Login + ";"));
            if (n == null) { Xml(c, "0", string.Empty); return; }
            n.SetAttributeValue("delivered", (string)n.Attribute("delivered") + ";" + c.Login + ";");
            Save(doc, "notifications.xml");
            Xml(c, "1", n.Value, new XElement("head", (string)n.Attribute("head")));
        }

        // get_price.php: the price lists other companies publish; a link to a file of this service is given as a full address.
        static void PriceLists(Call c)
        {
            if (!Auth(c, true)) return;
            Xml(c, "0", string.Empty, new XElement("data", Load("pricelists.xml").Root.Elements("row")
                .Where(r => !string.Equals((string)r.Attribute("owner"), c.Login, StringComparison.OrdinalIgnoreCase))
                .Select(r => new XElement("row", r.Elements().Select(e => e.Name == "link_to_file" && e.Value.StartsWith("/") ? new XElement(e.Name, "http://" + c.H("Host") + e.Value) : e)))));
        }

        // get_orders.php: the order of the account or of one of its subscribers, read or cleaned.
        static void Orders(Call c)
        {
            if (!Auth(c, true)) return;
            string uid = c.Uid;
            if (c.Action == "get_subsriber_order" || c.Action == "clean_subscriber_order")
            {
                if (Subscriber(c, c.H("sub_uid")) == null) { Xml(c, "1", "Подписчик " + c.H("sub_uid") + " не найден"); return; }
                uid = c.H("sub_uid");
            }
            XDocument order = Load(OrderFile(uid));
            if (c.Action.StartsWith("clean_"))
            {
                File.Delete(Path.Combine(_data, OrderFile(uid)));
                Xml(c, "0", "Заказ очищен, удалено строк: " + order.Root.Elements("row").Count());
                return;
            }
            Xml(c, "0", string.Empty, new XElement("data", order.Root.Elements("row")));
        }

        // db_update.php, db_subscribers_update.php: the SQLite export stored for the account or for its (listed) subscribers.
        static void DbUpdate(Call c, bool subscribers)
        {
            if (!Auth(c, true)) return;
            byte[] data = Received(c);
            if (data == null) { Xml(c, "1", "Файл не получен"); return; }
            byte[] db = c.H("file_format") == "1" ? SingleFile(data) : data;
            if (db == null || db.Length < 16 || Encoding.ASCII.GetString(db, 0, 15) != "SQLite format 3")
            {
                Xml(c, "1", "Полученный файл не является базой данных SQLite", new XElement("bytes", data.Length));
                return;
            }
            string[] uids = !subscribers ? new[] { c.Uid } : c.H("subscribers").Length > 0
                ? c.H("subscribers").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray()
                : SubscribersOf(c).Select(a => (string)a.Attribute("uid")).ToArray();
            string unknown = uids.FirstOrDefault(u => subscribers && Subscriber(c, u) == null);
            if (unknown != null) { Xml(c, "1", "Подписчик " + unknown + " не найден"); return; }
            foreach (string uid in uids)
            {
                Directory.CreateDirectory(Path.Combine(_data, "uploads", uid));
                File.WriteAllBytes(Path.Combine(_data, "uploads", uid, "export.sqlite"), db);
            }
            Xml(c, "0", string.Format("База данных получена ({0} байт), выгружена для {1}", data.Length,
                subscribers ? "подписчиков: " + uids.Length : c.Login), new XElement("bytes", data.Length));
        }

        // db_arch.php: the zipped database backup stored and given back.
        static void Backup(Call c)
        {
            string file = Path.Combine(_data, "backups", c.Account == null ? "-" : c.Uid + ".zip");
            if (c.Action == "download_backup")
            {
                if (!Auth(c, false)) return;
                if (File.Exists(file)) Send(c, 200, "application/zip", File.ReadAllBytes(file));
                else Text(c, 404, "Резервная копия не найдена");
                return;
            }
            if (!Auth(c, true)) return;
            if (c.Action != "save_backup") { Xml(c, "1", "Неизвестное действие " + c.Action); return; }
            byte[] zip = Received(c);
            if (zip == null || SingleFile(zip) == null) { Xml(c, "1", "Архив должен содержать один файл базы данных"); return; }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, zip);
            Xml(c, "0", "Резервная копия базы данных сохранена (" + zip.Length + " байт)", new XElement("bytes", zip.Length));
        }

        // pm_docLock.php: the uid of a login.
        static void UserId(Call c)
        {
            if (!Auth(c, false)) return;
            if (c.Action != "get_userID_by_login") { Text(c, 404, "Неизвестное действие " + c.Action); return; }
            XElement a = c.Accounts.Root.Elements("account").FirstOrDefault(e => string.Equals((string)e.Attribute("login"), c.H("usedLogin"), StringComparison.OrdinalIgnoreCase));
            Send(c, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement("uid", a == null ? "0" : (string)a.Attribute("uid"))));
        }

        #region perfume catalogue (catalogue.json)

        static JObject LoadCatalogue() { return JObject.Parse(File.ReadAllText(Path.Combine(_data, "catalogue.json"))); }

        static JObject Item(JObject cat, string list, string id)
        {
            return ((JArray)cat[list] ?? new JArray()).Children<JObject>().FirstOrDefault(i => (string)i["id"] == id);
        }

        // fra_api.php: a request to refresh a designer from the perfume site, noted on the designer.
        static void UpdateBrand(Call c)
        {
            if (!Auth(c, false)) return;
            JObject cat = LoadCatalogue();
            JObject d = Item(cat, "designers", c.H("id"));
            if (c.Action != "updateBrandByID" || d == null) { Json(c, new { error = "1", msg = "Бренд с кодом " + c.H("id") + " не найден" }); return; }
            d["updateRequested"] = DateTime.Now.ToString("s");
            File.WriteAllText(Path.Combine(_data, "catalogue.json"), cat.ToString());
            Json(c, new { error = "0", msg = "Запрос на обновление бренда " + (string)d["name"] + " принят" });
        }

        // fra_api_v2.php: designers, the lines of a designer, the description of a line.
        static void Designers(Call c)
        {
            if (!Auth(c, false)) return;
            JObject cat = LoadCatalogue();
            switch (c.Action)
            {
                case "getAllDesignersJSON": Json(c, cat["designers"]); return;
                case "getAllLinesByDesignerIDJSON": Json(c, cat["lines"].Where(l => (string)l["designerID"] == c.H("designerID"))); return;
                case "getInfoByLineID":
                    JObject line = Item(cat, "lines", c.H("id"));
                    if (line == null) { Text(c, 404, "Аромат " + c.H("id") + " не найден"); return; }
                    JObject d = Item(cat, "designers", (string)line["designerID"]) ?? new JObject();
                    Json(c, new { name = line["name"], sex = line["sex"], year = line["year"], linkToPage = line["link"], linkToimage = line["image"],
                        linkToimageSmall = line["imageSmall"], linkToimageMedium = line["imageMedium"], designer = d["name"], country = d["country"],
                        notesStart = line["notesStart"], notesMid = line["notesMid"], notesEnd = line["notesEnd"], fraLinkToimage = line["fraImage"] });
                    return;
            }
            Text(c, 404, "Неизвестное действие " + c.Action);
        }

        // get_gingerPM_data.php: genders, concentrees, packs, flankers, phrases, one element, and translations/exceptions added and deleted.
        static void Catalogue(Call c)
        {
            if (!Auth(c, false)) return;
            JObject cat = LoadCatalogue();
            switch (c.Action)
            {
                case "get_genders": Json(c, cat["genders"]); return;
                case "get_concentree": Json(c, cat["concentrees"]); return;
                case "get_pack": Json(c, cat["packs"]); return;
                case "get_flankers": Json(c, cat["flankers"]); return;
                case "get_phrases": Json(c, cat["phrases"]); return;
                case "get_complete_element_data":
                    int k;
                    JObject item = int.TryParse(c.H("elementReqID"), out k) && k > 0 && k < Lists.Length ? Item(cat, Lists[k], c.H("id")) : null;
                    if (item == null) Text(c, 404, "Элемент " + c.H("id") + " не найден");
                    else Json(c, item);
                    return;
            }
            Match m = Regex.Match(c.Action, "^(?:add_new_(\\w+?)|delete)_(translation|exception)$");
            byte[] param = c.FormBytes("param1");
            if (!m.Success || param == null) { Text(c, 404, "Неизвестное действие " + c.Action); return; }
            JObject p = JObject.Parse(Encoding.UTF8.GetString(param));
            string field = m.Groups[2].Value, value = (string)p[field], list;
            bool add = m.Groups[1].Success;
            int req;
            if (add) Kinds.TryGetValue(m.Groups[1].Value, out list);
            else list = int.TryParse((string)p["elementReqID"], out req) && req > 0 && req < Lists.Length ? Lists[req] : null;
            JObject target = list == null ? null : Item(cat, list, (string)p["id"]);
            if (target == null || string.IsNullOrWhiteSpace(value)) { Text(c, 404, "Элемент " + (string)p["id"] + " не найден"); return; }
            JArray values = (JArray)(target[field + "s"] ?? (target[field + "s"] = new JArray()));
            JToken old = values.FirstOrDefault(t => string.Equals((string)t, value, StringComparison.CurrentCultureIgnoreCase));
            string what = (field == "translation" ? "Перевод «" : "Исключение «") + value + "» для «" + (string)(target["name"] ?? target["line"]) + "»";
            string ending = field == "exception" ? "о" : string.Empty;
            if (add && old != null) { Text(c, 200, what + " уже есть"); return; }
            if (!add && old == null) { Text(c, 404, what + " не найден" + ending); return; }
            if (add) values.Add(value);
            else old.Remove();
            File.WriteAllText(Path.Combine(_data, "catalogue.json"), cat.ToString());
            Text(c, 200, what + (add ? " добавлен" : " удален") + ending);
        }

        #endregion
    }
}
