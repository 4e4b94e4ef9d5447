/*
 * Records which checker flagged each suspect SelfOfferRow and which row gave the reason, and looks
 * that reason up by checker ID. AddSuspiciouse creates a row's list on first use and appends to it
 * afterwards, and GetReason scans that list.
 */
using System.Collections.Generic;

namespace RaltaTec
{
    public class SelfOfferRowReasonCheck
    {
        public int CheckerConfigID { get;}
        public SelfOfferRow ReasonRow { get; }

        public SelfOfferRowReasonCheck(SelfOfferRow row, int checkerID)
        {
            CheckerConfigID = checkerID;
            ReasonRow = row;
        }
    }

    public class SelfOfferSuspiciouseDict : Dictionary<SelfOfferRow, List<SelfOfferRowReasonCheck>>
    {
        /// <summary>
        /// Duplicates are not checked, so one checker ID can be stored several times for the same
        /// row.
        /// </summary>
        public void AddSuspiciouse(SelfOfferRow suspectRow, int checkerID, SelfOfferRow reasonRow)
        {
            if (ContainsKey(suspectRow))
            {
                this[suspectRow].Add(new SelfOfferRowReasonCheck(reasonRow, checkerID));
            }
            else
            {
                List<SelfOfferRowReasonCheck> list = new List<SelfOfferRowReasonCheck>();
                list.Add(new SelfOfferRowReasonCheck(reasonRow, checkerID));
                Add(suspectRow, list);
            }
        }

        /// <summary>
        /// Returns the earliest-added match, so a later duplicate for the same checker is never
        /// returned; gives null if the row or checker is absent.
        /// </summary>
        public SelfOfferRow GetReason(SelfOfferRow suspectRow, int checkerID)
        {
            if (ContainsKey(suspectRow))
            {
                for (int i = 0; i < this[suspectRow].Count; i++)
                {
                    if (this[suspectRow][i].CheckerConfigID == checkerID)
                    {
                        return this[suspectRow][i].ReasonRow;
                    }
                }
            }
            return null;
        }
    }
}
