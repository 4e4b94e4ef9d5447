/*
 * Defines a grid column whose cells are offer define cells. It holds the offer rows, a color and
 * add, dismiss and parse flags, and maps a grid row index to that row's native name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public class DataGridViewOfferDefineColumn : DataGridViewColumn
    {

        public DataGridViewOfferDefineColumn()
            : base()
        {
            this.CellTemplate = new DataGridViewOfferDefineCell();
           
        }

        public List<RaltaTec.IOfferRow> Rows { get; set; }

        /// <summary>
        /// With no rows set, it returns a notice naming the index. An index outside 0..Count-1
        /// gives empty text, for example 5 when there are 5 rows.
        /// </summary>
        public string GetSourceString(int RowIndex)
        {
            if (Rows == null)
            {
                return "Запись " + RowIndex.ToString() + ". Источник не пределен";
            }
            if ((RowIndex < 0) || (RowIndex >= Rows.Count))
            {
                return string.Empty;
            }
            return Rows[RowIndex].NativeName;
        }

        /// <summary>
        /// Dark gray until set.
        /// </summary>
        public Color DefineColor
        {
            get;
            set;
        } = Color.DarkGray;

        public bool AllowAdd
        { get; set; }

        public bool AllowDismiss
        { get; set; }

        public bool AllowParse
        { get; set; }
    }
}
