/*
 * Fetches a mobile client's order from a web service as XML and keeps its lines in Rows, and can
 * ask the service to clear the order. Load records the account and an optional subscriber UID, and
 * Reload repeats the request for the stored subscriber. Both go through GetData, which checks the
 * transport, the reply's error node and the data node before ReadXML rebuilds Rows. Each failure
 * text is kept for LastError and raised through OnError, while ClearOrderRows reports server
 * messages through OnInfo. CheckExistance links rows to offers, and the two checks that follow it
 * rely on the OfferRow values it sets.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Collections.Generic;

using GingerCore;

namespace RaltaTec
{
    public class MobilePMOrderDocument
    {
        #region Internal vars

        /// <summary>
        /// Text of the last failure; ReadXML clears it after a successful parse.
        /// </summary>
        private string _lastError = string.Empty;

        #endregion

        /// <summary>
        /// Path appended to the account address for every request this class sends.
        /// </summary>
        private static string source_adress = "/service/get_orders.php";

        /// <summary>
        /// Template for missing-node errors; {0} receives the node name.
        /// </summary>
        private static string error_reply_missing_node = "Ошибка структуры ответа сервера. Узел '{0}' не найден";

        /// <summary>
        /// Null after the parameterless constructor until Load assigns it. Reload and
        /// ClearOrderRows use it without setting it, so one of the other two must come first.
        /// </summary>
        public MobilePMAccount Account { get; private set; }

        #region Load/Save status

        /// <summary>
        /// Set by Load to the child UID, or to empty; Reload uses it to repeat the same kind of
        /// request.
        /// </summary>
        public string SubscriberID { get; private set; }

        public string SubscriberLogin { get; set; }

        /// <summary>
        /// Local time when the object was created, not when data arrived from the server.
        /// </summary>
        public DateTime RecieveDate { get; }

        public MobilePMOrderRowsCollection Rows { get; }

        #endregion

        //------------------------------------------------------------

        public MobilePMOrderDocument()
        {
            Rows = new MobilePMOrderRowsCollection();
            RecieveDate = DateTime.Now;
        }

        /// <summary>
        /// A null account is rejected with an exception.
        /// </summary>
        public MobilePMOrderDocument(MobilePMAccount account)
        {
            if (account is null)
                throw new Exception("Account is null");
            Account = account;
            Rows = new MobilePMOrderRowsCollection();
            RecieveDate = DateTime.Now;
        }

        #region Private methods
        /// <summary>
        /// Replaces all rows with those parsed from the data node's children. A child that
        /// ParseXMLNode rejects is skipped, and the method always returns true.
        /// </summary>
        private bool ReadXML(XmlNode nodeData)
        {
            Rows.Clear();
            foreach (XmlNode nodeRow in nodeData.ChildNodes)
            {
                MobilePMOrderRow row = new MobilePMOrderRow();
                if (row.ParseXMLNode(nodeRow))
                {
                    Rows.Add(row);
                }
            }
            _lastError = string.Empty;
            return true;
        }

        /// <summary>
        /// Stores the text before invoking, so LastError holds it even when no handler is attached.
        /// </summary>
        private void RaiseErrorEvent(string errorText)
        {
            _lastError = errorText;
            OnError?.Invoke(this, new StringEventArgs(errorText));
        }

        /// <summary>
        /// Sends a GET request to the account address with login and password headers plus one
        /// header per context key, reads the whole body and parses it as XML. A network or parse
        /// error is raised and the method returns null.
        /// </summary>
        private XmlDocument GetResponseXML(GingerContext context, string method = "GET")
        {
            //Prepare command
            NetUtils.SetSecurityProtocols();
            HttpWebRequest cmd = WebRequest.CreateHttp(Account.Adress + source_adress);
            cmd.Method = "GET";
            cmd.Headers.Add("password", Account.Pass);
            cmd.Headers.Add("login", Account.UserID);
            //Add context params
            foreach (string key in context.Keys)
            {
                cmd.Headers.Add(key, context.GetStringOrEmpty(key));
            }

            string strResponse = string.Empty;

            //Request
            try
            {
                WebResponse objResponse = cmd.GetResponse();
                using (Stream objStream = objResponse.GetResponseStream())
                {
                    using (StreamReader objReader = new StreamReader(objStream))
                    {
                        strResponse = objReader.ReadToEnd();
                    }
                }
                objResponse.Close();
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex.Message);
                return null;
            }

            //Process reply
            XmlDocument resultDoc = new XmlDocument();
            try
            {
                resultDoc.LoadXml(strResponse);
            }
            catch (Exception ex)
            {
                RaiseErrorEvent(ex.Message);
                return null;
            }
            return resultDoc;
        }

        /// <summary>
        /// Passes only if the root exists and has an error child whose text is exactly "0".
        /// Otherwise it raises a message naming the missing node, or the server code plus the msg
        /// text when present.
        /// </summary>
        private bool NoErrorInReply(XmlNode rootNode)
        {
            if (rootNode != null)
            {
                XmlNode errorCode = XMLUtils.FindFirstChild(rootNode, "error");

                if (errorCode == null)
                {
                    RaiseErrorEvent(string.Format(error_reply_missing_node, "error"));
                    return false;
                }

                if (errorCode.InnerText != "0")
                {
                    XmlNode msgNode = XMLUtils.FindFirstChild(rootNode, "msg");
                    if (msgNode == null)
                    {
                        RaiseErrorEvent("Сервер вернул ошибку:" + errorCode.InnerText);
                    }
                    else
                    {
                        RaiseErrorEvent("Сервер вернул ошибку: " + errorCode.InnerText + ". Сообщение: " + msgNode.InnerText);
                    }
                    return false;
                }
            }
            else
            {
                RaiseErrorEvent(string.Format(error_reply_missing_node, "reply"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same check as NoErrorInReply, but it searches the document itself for the error and msg
        /// nodes.
        /// </summary>
        private bool NoErrorInDoc(XmlDocument doc)
        {
            XmlNode errorCode = XMLUtils.FindFirstChild(doc, "error");

            if (errorCode == null)
            {
                RaiseErrorEvent(string.Format(error_reply_missing_node, "error"));
                return false;
            }

            if (errorCode.InnerText != "0")
            {
                XmlNode msgNode = XMLUtils.FindFirstChild(doc, "msg");
                if (msgNode is null)
                {
                    RaiseErrorEvent("Сервер вернул ошибку:" + errorCode.InnerText);
                }
                else
                {
                    RaiseErrorEvent("Сервер вернул ошибку: " + errorCode.InnerText + ". Сообщение: " + msgNode.InnerText);
                }
                return false;
            }
            return true;
        }

        #endregion

        #region Data load / save
        /// <summary>
        /// Runs three checks in sequence; the first one that fails has its text raised and returns
        /// false. ReadXML runs only when all three pass.
        /// </summary>
        private bool GetData(GingerContext context)
        {
            XmlDocument resultDoc;
            string error;
            //Request
            if (MobilePMUtils.GetResponseXML(Account, source_adress, MobilePMQueryMethod.get, context, out resultDoc, out error))
            {
                string extError;
                string extMessage;
                if (MobilePMUtils.CheckErrorNodeXML(resultDoc, out extError, out extMessage))
                {
                    XmlNode dataNode;
                    string errorText;
                    if (MobilePMUtils.GetDataNode(resultDoc, out dataNode, out errorText))
                    {
                        return ReadXML(dataNode);
                    }
                    else
                    {
                        RaiseErrorEvent(errorText);
                        return false;
                    }
                }
                else
                {
                    RaiseErrorEvent(extError);
                    return false;
                }
            }
            else
            {
                RaiseErrorEvent(error);
                return false;
            }
        }

        /// <summary>
        /// With a non-blank child UID, requests that subscriber's order and stores the UID.
        /// Otherwise it sends an empty context and clears SubscriberID.
        /// </summary>
        public bool Load(MobilePMAccount account, string childUid = null)
        {
            Account = account;
            GingerContext c = new GingerContext();
            if (!string.IsNullOrWhiteSpace(childUid))
            {
                c.Add("action", "get_subsriber_order");
                c.Add("sub_uid", childUid);
                SubscriberID = childUid;
            }
            else
            {
                SubscriberID = string.Empty;
            }
            return GetData(c);
        }

        /// <summary>
        /// Repeats the request with the stored SubscriberID and the Account kept from earlier.
        /// </summary>
        public bool Reload()
        {
            GingerContext c = new GingerContext();
            if (!string.IsNullOrWhiteSpace(SubscriberID))
            {
                c.Add("action", "get_subsriber_order");
                c.Add("sub_uid", SubscriberID);
            }
            return GetData(c);
        }
        #endregion

        #region Events
        public event EventHandler<StringEventArgs> OnError;
        public event EventHandler<StringEventArgs> OnInfo;
        #endregion

        #region Service operations
        /// <summary>
        /// Asks each row to resolve its offer in the given service. It must run before the two
        /// methods below, which treat a null OfferRow as a missing offer.
        /// </summary>
        public void CheckExistance(IOfferService service)
        {
            foreach (MobilePMOrderRow row in Rows)
            {
                row.CheckOfferRow(service);
            }
        }

        public bool HaveRowsNotExistsOffer()
        {
            foreach (MobilePMOrderRow row in Rows)
            {
                if (row.OfferRow is null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the rows first and removes them afterwards, so Rows is not changed while it is
        /// being enumerated.
        /// </summary>
        public void RemoveRowsNotExistsOffer()
        {
            List<MobilePMOrderRow> forRemove = new List<MobilePMOrderRow>();

            foreach (MobilePMOrderRow row in Rows)
            {
                if (row.OfferRow is null)
                {
                    forRemove.Add(row);
                }
            }

            for (int i = 0; i < forRemove.Count; i++)
            {
                Rows.Remove(forRemove[i]);
            }

        }
        #endregion

        /// <summary>
        /// Posts clean_subscriber_order when given a child UID, otherwise clean_order. Only the
        /// server-side order is cleared and local Rows stays as it is; a non-blank server message
        /// is forwarded to OnInfo.
        /// </summary>
        public bool ClearOrderRows(string childUid = null)
        {
            GingerContext context = new GingerContext();
            if (!string.IsNullOrWhiteSpace(childUid))
            {
                context.Add("action", "clean_subscriber_order");
                context.Add("sub_uid", childUid);
            }
            else
            {
                context.Add("action", "clean_order");
            }

            XmlDocument resultDoc;
            string error;
            //Request
            if (MobilePMUtils.GetResponseXML(Account, source_adress, MobilePMQueryMethod.post, context, out resultDoc, out error))
            {
                string extError;
                string extMessage;
                if (MobilePMUtils.CheckErrorNodeXML(resultDoc, out extError, out extMessage))
                {
                    if (!string.IsNullOrWhiteSpace(extMessage))
                    {
                        OnInfo?.Invoke(this, new StringEventArgs(extMessage));
                    }
                    return true;
                }
                else
                {
                    RaiseErrorEvent(extError);
                    return false;
                }
            }
            else
            {
                RaiseErrorEvent(error);
                return false;
            }
        }

        /// <summary>
        /// Empty until a failure occurs; ReadXML resets it.
        /// </summary>
        public string LastError => _lastError;
    }
}
