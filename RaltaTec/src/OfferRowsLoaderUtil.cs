/*
 * Picks the row loader for a source file from the end of its name and checks whether a document's
 * stored mapping settings can be parsed. Excel-type names get OfferRowsLoaderExcel, names ending
 * in CSV get OfferRowsLoaderCSV, and any other name gets no loader.
 */
using System;
using System.Xml;

namespace RaltaTec
{
    public static class OfferRowsLoaderUtil
    {
        /// <summary>
        /// Matching is a case-insensitive suffix test with no dot required, so prices.csv and
        /// pricesCSV are both csv. report.xltx matches none of the endings and gives none.
        /// </summary>
        public static OfferSourceFileType DetectFileType(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return OfferSourceFileType.none;
            }
            if (fileName.EndsWith("CSV", StringComparison.CurrentCultureIgnoreCase))
            {
                return OfferSourceFileType.csv;
            }
            if (fileName.EndsWith("XLS", StringComparison.CurrentCultureIgnoreCase))
            {
                return OfferSourceFileType.xls;
            }
            if (fileName.EndsWith("XLSX", StringComparison.CurrentCultureIgnoreCase))
            {
                return OfferSourceFileType.xls;
            }
            if (fileName.EndsWith("XLSM", StringComparison.CurrentCultureIgnoreCase))
            {
                return OfferSourceFileType.xls;
            }
            if (fileName.EndsWith("XLSB", StringComparison.CurrentCultureIgnoreCase))
            {
                return OfferSourceFileType.xls;
            }
            if (fileName.EndsWith("XLT", StringComparison.CurrentCultureIgnoreCase))
            {
                return OfferSourceFileType.xls;
            }



            return OfferSourceFileType.none;
        }

        public static void SetLoader(IOfferDocument document, string fileName)
        {
            OfferSourceFileType type = DetectFileType(fileName);
            switch (type)
            {
                case OfferSourceFileType.xls:
                    document.LoaderSourceRows = new OfferRowsLoaderExcel(document);
                    break;
                case OfferSourceFileType.csv:
                    document.LoaderSourceRows = new OfferRowsLoaderCSV(document);
                    break;
                default:
                    // Callers must handle a null loader for empty or unrecognized names.
                    document.LoaderSourceRows = null;
                    break;

            }
        }

        /// <summary>
        /// Only checks that the text parses as XML, and any parse failure gives false. A null
        /// XmlResolver keeps external resources from being resolved during the parse.
        /// </summary>
        public static bool TestLoaderListSettings(string settings)
        {
            if (string.IsNullOrEmpty(settings))
            {
                return false;
            }

            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            try
            {
                xDoc.LoadXml(settings);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TestLoaderSingleSettings(string settings)
        {
            if (string.IsNullOrEmpty(settings))
            {
                return false;
            }

            return OfferSourceColumnMapper.TestSerializeString(settings);
        }

        /// <summary>
        /// For Excel files, the single mapping string is tested only when there are no list
        /// settings and a single string exists. Otherwise the list settings decide, so both being
        /// empty gives false. CSV files use only the single string, and unrecognized names always
        /// give false.
        /// </summary>
        public static bool HasValidMapping(IOfferDocument doc, string fileName)
        {
            OfferSourceFileType type = DetectFileType(fileName);
            switch (type)
            {
                case OfferSourceFileType.xls:
                    if (string.IsNullOrEmpty(doc.MappingListSettings) && (!string.IsNullOrEmpty(doc.MappingSettings)))
                    {
                        return TestLoaderSingleSettings(doc.MappingSettings);
                    }
                    else
                    {
                        return TestLoaderListSettings(doc.MappingListSettings);
                    }
                case OfferSourceFileType.csv:
                    return TestLoaderSingleSettings(doc.MappingSettings);
                default:
                    return false;
            }
        }
    }
}
