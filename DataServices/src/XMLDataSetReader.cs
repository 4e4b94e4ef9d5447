/*
 * Reads an XML file into a DataSet named "XML" and reports itself as a file source with an XML
 * file filter. SourceString must hold the file path before Read is called, and CodePage is stored
 * but Read does not use it.
 */
using System;
using System.Data;
using System.IO;
using GingerCore;

namespace DataServices
{
    public class XMLDataSetReader : IDataSetReader
    {
        public DataSetReaderSourceType SourceType {
            get { return DataSetReaderSourceType.File; }
        }

        public string SourceFilter {
            get { return "XML Files|*.xml"; }
        }

        public string SourceString { get; set; }

        public int CodePage { get; set; }

        public bool CanRead(string fileName) {
            // Checks the extension only, ignoring case; the file is not opened.
            return Path.GetExtension(fileName).Equals(".xml", StringComparison.CurrentCultureIgnoreCase);
        }

        public DataSet Read() {
            var retVal = new DataSet("XML");
            retVal.ReadXml(SourceString);

            return retVal;
        }
    }
}
