/*
 * Matches rows by name against the table held by a configured data table controller, accepting a
 * match only when exactly one record has that name. InitInstanceProperties obtains the controller,
 * checks that the name field is among its fields, and turns off case sensitivity so that Select
 * compares names without regard to case. DefineOffer reads the controller's table directly and
 * does no loading of its own, so it requires _controller to have been set by
 * InitInstanceProperties. ReleaseData clears that reference.
 */
using GingerCore;
using System;
using System.Data;
using GingerCore.Config;
using System.Linq;
namespace RaltaTec
{
    /// <summary>
    /// Компонент, выполняющий определение по названию имеющемуся в справочнике. Допускается только 100% определение, 
    /// если запись не найдена или определено более одного наименования, то вызывается определение неверно
    /// </summary>
    [ConfigDisplayName("Определитель по названию номенклатуры")]
    [ConfigDescription("Поиск в таблице номенклатуры по названию. Успех в случае однозначного нахождения")]
    public class AutoDefineProductNameComponent : GingerComponentBase,  IAutoDefineComponent
    {
        /// <summary>
        /// КОнтроллер таблицы хранения
        /// </summary>
        [Configurable(typeof(ConfigDataTableController))]
        public int ProductTableController { get; set; }
        /// <summary>
        /// Поле по которому выполняется сопоставление
        /// </summary>
        [Configurable]
        public string FieldNameProductName { get; set; } = null;
        /// <summary>
        /// Never set to true in this class, so Stop stays false.
        /// </summary>
        bool _stop = false;
        public bool Stop { get => _stop; }
     
        public bool DefineOffer(IOfferRow row, AutoDefineList outputList)
        {
            _stop = false;
            string pName = row.NativeName;
            // Names that are empty or contain an apostrophe are rejected outright and never match.
            if (string.IsNullOrEmpty(pName) || pName.Contains("'"))
            {
                return false;
            }
            // The field name is joined in as configured, and the name goes in as a quoted literal.
            var res = _controller.Table.Select(FieldNameProductName + " = '" + pName + "'");
            // Zero matches or several matches both fail; for example, two records with the same
            // name give a length of 2.
            if (res.Length != 1)
            {
                return false;
            }
            // The product code is taken from the controller's key field.
            outputList.Add(new AutoDefineItem(row, res[0][_controller.KeyFieldName], ConfigID));
            return true;
        }

        public void ReleaseData()
        {
            if(_controller != null)
            {
                _controller = null;
            }
        }
        IDataTableController _controller;


        /// <summary>
        /// Each failure returns false without sending a message here.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ConfigManager.DataTableControllers.Exists(ProductTableController))
            {
                return false;
            }
            _controller = AppManager.GetDataController(ProductTableController) as IDataTableController;
            if (_controller == null)
            {
                return false;
            }
            if (!_controller.DataFields.Contains(FieldNameProductName))
            {
                return false;
            }
            // The setting is made on the controller's own table, so it also affects other users of
            // that table.
            _controller.Table.CaseSensitive = false;
            return true;
        }
    }
}
