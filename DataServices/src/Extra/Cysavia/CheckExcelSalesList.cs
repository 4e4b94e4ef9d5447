/*
 * Lets the user pick an .xlsx workbook and passes it to ExcelExportUtils.ShrinkExcelList together
 * with two cell validators, writing the result back over the same file and then opening it. One
 * validator checks a configured column against a set of IDs, and the other checks a second column
 * against MaxAverageValue. InitInstanceProperties must run before Execute: it fills the shared ID
 * set from the first column of the configured query, and Execute hands that same set to the
 * existence validator.
 */
using System.Collections.Generic;
using System.Data;
using GingerCore;
using GingerCore.Config;

namespace DataServices.Extra.Cysavia
{
    public class CheckExcelSalesList : GingerComponentBase, IGingerExecutableComponent
    {
        /// <summary>
        /// Filled by InitInstanceProperties and passed by reference to CellValueExistValidator in
        /// Execute. Nothing in this class clears it, so each further InitInstanceProperties call
        /// only adds IDs.
        /// </summary>
        private HashSet<string> _validatedID = new HashSet<string>();
        private GingerContext _executeContext = new GingerContext();


        /// <summary>
        /// Query command whose first result column supplies the IDs in _validatedID.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Query)]
        public int CheckIDSelectCommand { get; set; }

        /// <summary>
        /// Column whose cell values are looked up in _validatedID.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(7)]
        public int CheckColumnIndex { get; set; }

        /// <summary>
        /// Column that CellValueNotMoreInt checks against MaxAverageValue.
        /// </summary>
        [Configurable]                
        [PropertyDefaultValue(19)]
        public int CheckMaxAverageColumnIndex { get; set; }

        [Configurable]
        [PropertyDescription("Величина макимальной скидки (не включая ее)")]
        [PropertyDefaultValue(20)]
        public int MaxAverageValue { get; set; }

        [Configurable]
        [PropertyDefaultValue(0)]
        public int CheckWorksheetIndex { get; set; }
        
        /// <summary>
        /// Passed to ShrinkExcelList as its final argument.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(1)]
        public int CheckRowsSkip { get; set; }

        public GingerContext ExecuteContext { get { return _executeContext; } }

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            // Reset first, so a cancelled file dialog leaves the result false.
            ExecuteResult = false;

            string selectedFile;
            if (AppManager.SelectFile("Excel|*.xlsx", out selectedFile)){

                var validatorList = new List<ExcelExportUtils.ICellValueValidator>();
                validatorList.Add(new ExcelExportUtils.CellValueExistValidator(_validatedID, CheckColumnIndex));
                validatorList.Add(new ExcelExportUtils.CellValueNotMoreInt(MaxAverageValue, CheckMaxAverageColumnIndex));

                // Source and target are the same path, so the chosen workbook is replaced by the
                // output.
                ExcelExportUtils.ShrinkExcelList(
                    selectedFile, selectedFile,
                    CheckWorksheetIndex, validatorList.ToArray(), CheckRowsSkip
                );
                ExecuteResult = true;
                ShellUtils.OpenFile(selectedFile);
            }
        }


        protected override bool InitInstanceProperties()
        {
            IDataReader reader;
            // Runs the query with a new, empty context rather than _executeContext. Returns false
            // when no reader is obtained, leaving the ID set unchanged.
            if (AppManager.ExecuteReader(out reader, CheckIDSelectCommand, new GingerContext())){
                while (reader.Read()) {
                    // Values are stored in their string form, and repeated IDs collapse into one
                    // entry because the set ignores duplicates.
                    _validatedID.Add(ValueUtils.ValueToString(reader[0]));
                }
                reader.Close();
                reader.Dispose();

                return true;
            }
            return false;
        }
    }
}
