/*
 * Holds the loaded documents of one document type in a list and loads more by ID through the
 * application manager, skipping documents already present unless asked to reload them.
 */
using System.Collections.Generic;
using GingerCore.Data;


namespace GingerCore.Data
{
    public class DocumentsCase<T> : List<T> where T : IGingerDocument
    {
        public GingerAppManager AppManager { get; }
        public int DocumentTypeID { get; }

        public DocumentsCase(GingerAppManager appmng, int docTypeID)
        {
            AppManager = appmng;
            DocumentTypeID = docTypeID;
        }

        /// <summary>
        /// Finds a document by its ID through EqualDocumentID rather than by reference; returns -1
        /// when none matches.
        /// </summary>
        public int IndexOf(object id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].EqualDocumentID(id))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// For an ID not yet in the list, a document of DocumentTypeID is loaded with that ID and added
        /// only if GetDocument returns it, so a failed load leaves the list unchanged.
        /// </summary>
        public void Load(int[] ids, bool reloadIfExists = false)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                var index = IndexOf(ids[i]);
                if (index >= 0) // такой документ уже есть
                {
                    if (reloadIfExists)
                    {
                        this[index].LoadData();
                    }
                }
                else
                {
                    var newItem = AppManager.GetDocument(DocumentTypeID, ids[i]);
                    if (newItem != null)
                    {
                        Add((T)newItem);
                    }
                }
            }
        }
    }
}
