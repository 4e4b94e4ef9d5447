/*
 * Adds offer summary columns to a copy of a product table and shows the result as a read-only
 * grid. SetService disposes any previous table, fetches the product table controller through the
 * service's manager, and passes a copy of its table and its data fields to SetTable. SetTable
 * appends eight computed columns and fills them per product from the service's offer matrix. It
 * then binds the grid, restores saved column layout and switches off editing. Both methods share
 * _service and _table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;

using GingerCore.Config;
using GingerWinForms;
using RaltaTec;
using GingerCore;
using GingerCore.Data;


namespace PMLibWinForms
{
    /// <summary>
    /// Выводим таблицу, в которой отображается заказ общей номенклатуры, количество предложений, цена всех предложений и цены топ3 предложений
    /// </summary>
    public class ProductMatrixViewControl : TableBrowserDataView
    {
        /// <summary>
        /// Сервис расчетов предложений
        /// </summary> 
        private IOfferService _service;


        /// <summary>
        /// Working copy of the controller's table with the offer columns added; SetService empties
        /// and disposes it before building the next one.
        /// </summary>
        private DataTable _table;


        /// <summary>
        /// Идентификатор контроллера таблицы номенклатуры
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int ProductDataControllerID
        {
            get;
            set;
        }


        /// <summary>
        /// Учитывать только отмеченные предложения
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Только активные")]
        [PropertyDefaultValue(false)]
        [PropertyDescription("Учитывать только отмеченные предложения")]
        [UserProperty(true)]
        public bool ActiveOnly
        {
            get;
            set;
        }


        /// <summary>
        /// Поле в таблице, которая вывалится в этот компонент, в котором находится код номенклатуры
        /// По которому будет навешаться матрица из матриц
        /// </summary>
        [Configurable]
        [PropertyDisplayName("Поле - код товара")]
        [PropertyDefaultValue("ProductID")]
        [PropertyDescription("Поле в таблице источнике со значением кода товара")]
        public string ProductIDFieldName
        {
            get;
            set;
        }




        /// <summary>
        /// Throws when dfs is null, but returns false when the table or the service is missing,
        /// leaving the grid unbound. The added column names are fixed, so each call needs a table
        /// without them; SetService passes a fresh copy every time.
        /// </summary>
        protected bool SetTable(DataTable tbl, DataFieldSet dfs)
        {
            if (dfs == null)
            {
                throw new Exception("Не задан набор полей источника");
            }

            _table = tbl;

            if (_table == null)
            {
                return false;
            }



            if (GetService() == null)
            {
                return false;
            }


            // Сиртуальные поля, которые нужно вывести
            DataColumn colOrdered = _table.Columns.Add("Ordered", typeof(decimal));
            // For products without offers only Ordered and OfferTotals are written, so their
            // range, price and partner columns stay DBNull.
            colOrdered.Caption = "Заказ";
            colOrdered.DefaultValue = 0;

            DataColumn colTotalOffer = _table.Columns.Add("OfferTotals", typeof(int));
            colTotalOffer.Caption = "Всего предложений";

            DataColumn colRangesOffer = _table.Columns.Add("AverPrice", typeof(string));
            colRangesOffer.Caption = "Мин. - макс. цена";

            DataColumn colPrice1 = _table.Columns.Add("OfferPrice1", typeof(decimal));
            colPrice1.Caption = "Лучшая цена";

            DataColumn colPrice1Part = _table.Columns.Add("OfferPart1", typeof(string));
            colPrice1Part.Caption = "Лучший поставщик";


            DataColumn colPrice2 = _table.Columns.Add("OfferPrice2", typeof(decimal));
            colPrice2.Caption = "2-я цена";

            DataColumn colPrice2Part = _table.Columns.Add("OfferPart2", typeof(string));
            colPrice2Part.Caption = "2-й поставщик";


            DataColumn colPrice3 = _table.Columns.Add("OfferPrice3", typeof(decimal));
            colPrice3.Caption = "3-я цена";

            DataColumn colPrice3Part = _table.Columns.Add("OfferPart3", typeof(string));
            colPrice3Part.Caption = "3-й поставщик";
                      



            // Интеграция
            OffersMatrix matrix = GetService().GetMatrix(this.ActiveOnly);

            for (int i = 0; i < _table.Rows.Count; i++)
            {
                // The matrix is built once using the ActiveOnly flag. Each row looks up its offers
                // by the text of its ProductIDFieldName column.
                List<IOfferRow> productOffers = matrix.Select(_table.Rows[i][ProductIDFieldName].ToString());

                if (productOffers.Count == 0)
                {
                    _table.Rows[i][colOrdered] = 0;
                    _table.Rows[i][colTotalOffer] = 0;
                }
                else
                {
                    decimal ordered = 0.00M;
                    foreach (IOfferRow row in productOffers)
                    {
                        // Ordered is the sum of OrderQuantaty over all offers of the product, e.g.
                        // orders of 2 and 3.5 give 5.5.
                        ordered += row.OrderQuantaty;
                    }

                    _table.Rows[i][colOrdered] = ordered;
                    _table.Rows[i][colTotalOffer] = productOffers.Count;
                    // Joins the prices of the first and last offers in list order with two
                    // decimals, e.g. 12.5 and 30 give "12.50 - 30.00". With a single offer both
                    // ends show the same price.
                    _table.Rows[i][colRangesOffer] = productOffers[0].Price.ToString("0.00") + " - " + productOffers[productOffers.Count - 1].Price.ToString("0.00");


                    // Only list positions 0 to 2 fill the three price and partner pairs. With two
                    // offers the third pair stays DBNull; offers past the third count only toward
                    // OfferTotals and Ordered.
                    for (int j = 0; j < productOffers.Count; j++)
                    {
                        if (j == 0)
                        {
                            _table.Rows[i][colPrice1] = productOffers[j].Price;
                            _table.Rows[i][colPrice1Part] = productOffers[j].Document.PartnerName;
                        }
                        else if (j == 1)
                        {
                            _table.Rows[i][colPrice2] = productOffers[j].Price;
                            _table.Rows[i][colPrice2Part] = productOffers[j].Document.PartnerName;
                        }
                        else if (j == 2)
                        {
                            _table.Rows[i][colPrice3] = productOffers[j].Price;
                            _table.Rows[i][colPrice3Part] = productOffers[j].Document.PartnerName;
                        }

                    }
                }


            }

            // Marks the computed values as unchanged so the filled table carries no pending row
            // edits.
            _table.AcceptChanges();   


            // Построим набор данных из таблицы
            dfs.UpdateFromTable(_table);
            GridView.SetDataFields(dfs);


            // Заполняем DataGrid
            GridView.SetDataView(new DataView(_table));
            
            // Восстанавливаем настрйоки комопнента
            SettingFieldsSet sfs = new SettingFieldsSet(GetOwnerConfigID());
            // Layout is looked up by GetOwnerConfigID and restored onto the columns created by the
            // binding above.
            dfs.AppManager.Settings.SettingFieldsRestore(sfs);            
            GridUtils.ColumnsLayoutRestore(Grid, sfs);


            // Это только неизменная таблица
            GridView.TotalVisible = false;

            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                Grid.Columns[i].ReadOnly = true;
            }

            Grid.GetColumnByDataProperty("AverPrice").DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            this.AllowAdd = false;
            this.AllowEdit = false;
            this.AllowDelete = false;
            this.DelayedSave = false;


            // Построим фильтры по данным
            DataFieldsFilterBuilder dffb = new DataFieldsFilterBuilder();
            dffb.SetDataFields(dfs);
            SetFilterBuilder(dffb);

            // Применяем настройки
            ApplyAppVisualStyles(dfs.AppManager);


            return true;
        }


        /// <summary>
        /// The old table is emptied and disposed first, even when the new one cannot be built.
        /// Returns false if the service, the controller or the table build is missing or fails.
        /// </summary>
        protected virtual bool SetService(IOfferService value)
        {
            if (_table != null)
            {
                DataUtils.EmptyDataTable(_table);
                _table.Dispose();
            }

            _service = value;


            if (_service == null)
            {
                return false;
            }

            // A controller that is not an IDataTableController counts as missing.
            IDataTableController tableController = this._service.AppManager.GetDataController(this.ProductDataControllerID, null) as IDataTableController;

            if (tableController == null)
            {
                return false;
            }


            // Table.Copy gives the control its own rows, so the added columns do not change the
            // controller's table.
            if (!SetTable(tableController.Table.Copy(),  tableController.DataFields.Clone()))
            {
                return false;
            }


            return true;
        }


        protected virtual IOfferService GetService()
        {
            return _service;
        }

    }


   
}
