/*
 * Manages subscriber accounts on a server endpoint whose path is appended to Account.Adress, so
 * Account must be set before any request. Each operation puts its parameters into a GingerContext
 * and passes it to GetResponseXML. That method sends every context entry as an HTTP header, parses
 * the reply as XML and checks its error node. Failures are never thrown to callers: they are
 * raised through the OnError event, and the operation returns null or false. The List field caches
 * the subscribers fetched by Fill; Find, SetNoOrder and AddSubsribe read that cache, and the
 * entity-manager subclass reads it as well.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace RaltaTec
{
    public class MobilePMSubscribeManager
    {
        /// <summary>
        /// Format template whose placeholder takes the name of the missing XML node.
        /// </summary>
        static string err_responce_struct = "Неправильная структура ответа. Узел '{0}' не найден!";
        static string subsribe_adress = "/service/new_user.php";
        public event EventHandler<StringEventArgs> OnError;
        /// <summary>
        /// The reference itself cannot change, but Fill clears and refills its contents. Subclasses
        /// read it directly.
        /// </summary>
        public readonly List<MobilePMSubsribe> List = new List<MobilePMSubsribe>();
        void RaiseErrorEvent(string msg)
        {
            OnError?.Invoke(this, new StringEventArgs(msg));
        }
        void RaiseErrorStruct(string missingNodeName)
        {
            string err = string.Format(err_responce_struct, missingNodeName);
            RaiseErrorEvent(err);
        }

        /// <summary>
        /// Sends one request and returns the parsed reply, or null after raising OnError exactly
        /// once. A request fails when the network call throws, the body is blank, the XML does not
        /// parse, the error node is missing, or the error node is not "0". Even a POST carries no
        /// body: the parameters travel only as headers.
        /// </summary>
        XmlDocument GetResponseXML(GingerContext context, string method = "POST")
        {
            NetUtils.SetSecurityProtocols();
            HttpWebRequest query = WebRequest.CreateHttp(Account.Adress + subsribe_adress);
            query.Method = method;
            query.Date = DateTime.Now;
            query.Headers.Add("password", Account.Pass);
            query.Headers.Add("login", Account.UserID);
            // Each context entry becomes a header. For example, action=del_user is sent as the
            // header "action: del_user", after the login and password headers.
            foreach (string key in context.Keys)
            {
                string v = context.GetStringOrEmpty(key);
                query.Headers.Add(key, v);
            }
            string strResp = string.Empty;
            try
            {
                using (WebResponse response = query.GetResponse())
                {
                    using (Stream s = response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(s)) strResp = reader.ReadToEnd();
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex.Message);
                return null;
            }
            if (string.IsNullOrWhiteSpace(strResp))
            {
                RaiseErrorEvent("Ответ пустой!");
                return null;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(strResp);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex.Message);
                return null;
            }
            XmlNode n;
            // Success needs an error node whose text is exactly "0". When the code is anything
            // else, the reply's msg text is used as the error message if there is one, and a fixed
            // message otherwise.
            if (XMLUtils.FindDocumentSingleNode(doc, "error", out n))
            {
                if (n.InnerText != "0")
                {
                    XmlNode info;
                    if (XMLUtils.FindDocumentSingleNode(doc, "msg", out info)) RaiseErrorEvent(info.InnerText);
                    else RaiseErrorEvent("Ответ сервера - ошибка");
                    return null;
                }
            }
            else
            {
                RaiseErrorStruct("error");
                return null;
            }
            return doc;
        }

        public MobilePMAccount Account { get; set; }

        /// <summary>
        /// Once the server returns new_id, the whole list is fetched again and the subscriber whose
        /// SubscribeID equals the new_id text is returned. Null comes back when the request fails,
        /// the node is missing, or the new subscriber is not found after the refill.
        /// </summary>
        public MobilePMSubsribe AddSubsribe(string newUser, string newPass)
        {
            GingerContext context = new GingerContext();
            context.Add("sub_login", newUser);
            context.Add("sub_password", newPass);
            context.Add("action", "add_new_subscriber");
            XmlDocument doc = GetResponseXML(context, "POST");
            if (doc == null) return null;
            XmlNode n;
            if (XMLUtils.FindDocumentSingleNode(doc, "new_id", out n))
            {
                // Fill's result is ignored here. A failed fill leaves List empty, so the loop
                // finds nothing and null is returned.
                Fill();
                foreach (MobilePMSubsribe s in List)
                {
                    if (s.SubscribeID.Equals(n.InnerText)) return s;
                }
                return null;
            }
            else
            {
                RaiseErrorStruct("new_id");
                return null;
            }
        }

        /// <summary>
        /// Returns true when the reply passes GetResponseXML's checks. The cached List is not
        /// changed; call Fill to see the edited data.
        /// </summary>
        public bool EditSubscribe(MobilePMSubsribe existsSubs, string newUser, string newPass)
        {
            GingerContext context = new GingerContext();
            context.Add("action", "edit_subscriber_data");
            context.Add("sub_id", existsSubs.SubscribeID);
            context.Add("sub_login", newUser);
            context.Add("sub_password", newPass);
            XmlDocument doc = GetResponseXML(context, "POST");
            if (doc == null) return false;
            return true;
        }

        /// <summary>
        /// The ID is sent in a "uid" header. The cached List still holds the deleted subscriber
        /// until the next Fill.
        /// </summary>
        public bool DeleteSubscribe(string subscribe_id)
        {
            GingerContext context = new GingerContext();
            context.Add("action", "del_user");
            context.Add("uid", subscribe_id);
            XmlDocument doc = GetResponseXML(context, "POST");
            if (doc == null) return false;
            return true;
        }

        /// <summary>
        /// Changes only the cached subscriber with this ID, the first match, and sends no request.
        /// </summary>
        public void SetNoOrder(string subscribeID)
        {
            foreach (MobilePMSubsribe s in List)
            {
                if (s.SubscribeID.Equals(subscribeID))
                {
                    s.SetNoOrder();
                    return;
                }
            }
        }

        /// <summary>
        /// The cache is cleared before the request, so after a failure List is empty. True is
        /// returned even when the reply has no data node, which leaves an empty list. Child
        /// elements whose Parse fails, because their login is blank, are skipped.
        /// </summary>
        public bool Fill()
        {
            List.Clear();
            GingerContext context = new GingerContext("action", "get_subscribers_list");
            XmlDocument doc = GetResponseXML(context, "GET");
            if (doc == null) return false;
            XmlNode n;
            if (XMLUtils.FindDocumentSingleNode(doc, "data", out n))
            {
                foreach (XmlNode el in n)
                {
                    MobilePMSubsribe newSub = new MobilePMSubsribe();
                    if (newSub.Parse(el))
                        List.Add(newSub);
                }
            }
            return true;
        }

        /// <summary>
        /// Searches only the cached List, ignoring case in the login. It returns null when there is
        /// no match or when Fill has not run.
        /// </summary>
        public MobilePMSubsribe Find(string login)
        {
            foreach (MobilePMSubsribe s in List)
            {
                if (s.Login.Equals(login, StringComparison.CurrentCultureIgnoreCase)) return s;
            }
            return null;
        }
    }
}
