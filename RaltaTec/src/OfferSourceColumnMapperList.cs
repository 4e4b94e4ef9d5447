/*
 * Keeps the column mappers of an offer document and moves them to and from the document's settings
 * as XML. Read takes the mapper list setting when it is present and otherwise the single mapper
 * setting. Write and GetSerializeString first drop mappers whose required columns are not all
 * mapped. They then produce a ColumnMappers root with one element per mapper, holding that
 * mapper's own serialized text. A formatter shows whether a stored mapping string is present and
 * parses as XML.
 */
using GingerCore;
using System;
using System.Collections.Generic;
using System.Xml;

namespace RaltaTec
{
    public class OfferSourceColumnMapperList : List<OfferSourceColumnMapper>
    { 
        internal void ReadXML(IOfferDocument doc, XmlDocument dx)
        {
            this.Clear();

            // Each child element, whatever its name, yields one mapper, in document order; mappers
            // without a non-negative source table index are dropped.
            foreach (XmlNode xn in dx.DocumentElement.ChildNodes)
            {
                OfferSourceColumnMapper osc = new OfferSourceColumnMapper(doc.Rows);
                osc.SetSerializeString(xn.InnerText);
                if (osc.SourceTableIndex >= 0)
                {
                    this.Add(osc);
                }
            }
        }

        internal void ReadArray(IOfferDocument doc)
        {
            // Malformed settings are reported as a warning and not thrown; mappers read before the
            // failure stay in the list.
            try
            {
                XmlDocument dx = new XmlDocument();
                dx.LoadXml(doc.MappingListSettings);
                ReadXML(doc, dx);
            }
            catch (Exception e)
            {
                doc.AppManager.SendMessage(e.Message, doc.GetTitleString(), MessageLevel.Warning, false, false);
            }
        }

        internal void ReadSingle(IOfferDocument doc)
        {
            Clear();
            // An empty single setting leaves the list empty; unlike ReadXML, the mapper is kept
            // whatever its SourceTableIndex.
            if (!String.IsNullOrEmpty(doc.MappingSettings))
            {
                OfferSourceColumnMapper cmp = new OfferSourceColumnMapper(doc.Rows);
                cmp.SetSerializeString(doc.MappingSettings);
                this.Add(cmp);
            }
        }

        internal XmlDocument ProduceXML()
        {
            XmlDocument dx = new XmlDocument();
            XmlElement eRoot = dx.CreateElement("ColumnMappers");
            dx.AppendChild(eRoot);
            for (int i = 0; i < this.Count; i++)
            {
                // Elements are named Mapper0, Mapper1 and so on; ReadXML ignores the names and
                // relies only on their order.
                XmlNode nd = dx.CreateNode(XmlNodeType.Element, "Mapper" + i.ToString(), String.Empty);
                nd.InnerText = this[i].GetSerializeString();
                eRoot.AppendChild(nd);
            }
            return dx;
        }

        internal string GetSerializeString()
        {
            // Walks backwards so that RemoveAt does not shift entries still to be checked; this
            // changes the list itself, not just the output.
            for(int i = Count - 1; i >= 0; i--)
            {
                if(!this[i].IsAllRequiedMapped())
                {
                    this.RemoveAt(i);
                }
            }
            return this.ProduceXML().OuterXml;
        }

        public OfferSourceColumnMapper GetTableMapper(int tableIndex)
        {
            // Returns the first mapper for the table, or null when there is none; later mappers
            // for the same table are never returned.
            for(int i = 0; i < Count; i++)
            {
                if(this[i].SourceTableIndex == tableIndex)
                {
                    return this[i];
                }
            }
            return null;
        }

        public void Read(IOfferDocument doc)
        {
            this.Clear();
            // The list setting wins whenever it is non-empty; the single setting is only a
            // fallback.
            if(String.IsNullOrEmpty(doc.MappingListSettings))
            {
                ReadSingle(doc);
            }
            else
            {
                ReadArray(doc);
            }
        }

        public void Write(IOfferDocument doc)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (!this[i].IsAllRequiedMapped())
                {
                    this.RemoveAt(i);
                }
            }
            XmlDocument dx = this.ProduceXML();
            // Always writes the list form, so a document read from the single setting is stored in
            // the list form from then on.
            doc.MappingListSettings = dx.OuterXml;
        }


        public bool AllMappersHaveOrder()
        {
            // True only when every mapper has an order column for which IsMappedByData reports
            // false; an empty list gives true.
            for(int i = 0; i < Count; i++)
            {
                if(this[i].ColumnOrderIndex < 0)
                {
                    return false;
                }
                else
                {
                    if(this[i].IsMappedByData(this[i].ColumnOrderIndex))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static OfferSourceColumnMapperList Create(IOfferDocument doc)
        {
            OfferSourceColumnMapperList lst = new OfferSourceColumnMapperList();
            lst.Read(doc);
            return lst;
        }
    }

    [GingerCore.Config.ConfigDescription("Формат вывода строки с xml мэппингом")]
    public class OfferSourceColumnMapperFormatter : IGingerFormatter
    {
        public bool AllowCreate => false;

        public bool AllowDismiss => false;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return this.GetDisplayValue(arg);
        }

        public string GetDisplayValue(object value)
        {
            // Null and DBNull both show as having no mapping.
            if (value.IsNullOrDBNull())
            {
                return "нет разметки";
            }

            string xml = value.ToString();
            if (String.IsNullOrWhiteSpace(xml))
            {
                return "нет разметки";
            }
            else
            {
                try
                {
                    XmlDocument dx = new XmlDocument();
                    // Only checks that the text parses as XML, not that it holds any mappers.
                    dx.LoadXml(xml);
                    return "разметка есть";
                }
                catch(Exception e)
                {
                    return "ОШИБКА РАЗМЕТКИ! " + e.Message;
                }
            }
        }

        public object GetFormat(Type formatType)
        {
            // Returns itself only for ICustomFormatter, so string formatting can reach Format
            // above.
            if(formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            return null;
        }
    }
}
