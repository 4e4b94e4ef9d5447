/*
 * Extends OfferServiceDB so that offer rows are selected for a single customer. At initialization,
 * the runtime login and password are passed to a configured scalar command to look up the
 * customer's ID, and stored documents are read only when that lookup succeeds. The ID is later
 * added to the row-selection context under the configured field name.
 */
using System;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{
    public class OfferServiceDBWithCustomers : OfferServiceDB
    {
        #region CustomerID
        /// <summary>
        /// Идентификатор клиента
        /// </summary>
        public int CustomerID { get; set; }
        #endregion

        #region GetCustomerCommandID
        /// <summary>
        /// Scalar command run by DetectCustomerID; its parameter names come from
        /// FieldNameCustomerName and FieldNameCustomerPass.
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        public int GetCustomerCommandID { get; set; }

        #region FieldNameCustomerName
        [Configurable]
        public string FieldNameCustomerName { get; set; } = "CustomerName";
        #endregion

        #region FieldNameCustomerPass
        [Configurable]
        public string FieldNameCustomerPass { get; set; } = "CustomerPass";
        #endregion
        #endregion

        #region FieldNameCustomerID
        /// <summary>
        /// Has no default, unlike the other field names; it is the parameter name under which
        /// CustomerID is passed when rows are selected.
        /// </summary>
        [Configurable]
        public string FieldNameCustomerID { get; set; }
        #endregion
        
        protected override GingerContext GetContextForSelectOfferRows(IOfferDocument doc)
        {
            GingerContext result = base.GetContextForSelectOfferRows(doc);
            result.Add(FieldNameCustomerID, CustomerID);
            return result;
        }
        
        private void RaiseWrongUserRunTimeError()
        {                                                            
            string s = "No customers found with login {0}";
            AppManager.SendMessage(string.Format(s, AppManager.ConfigManager.RunTimeUser), GetDisplayName(), MessageLevel.error, false, false);            
        }

        /// <summary>
        /// Returns false when the command yields null or DBNull, or when the result is not a boxed
        /// int. The unboxing cast needs an exact int, so a long or decimal result throws, is
        /// reported, and leaves CustomerID unchanged.
        /// </summary>
        private bool DetectCustomerID()
        {
            GingerContext con = new GingerContext();
            con.Add(FieldNameCustomerName, AppManager.ConfigManager.RunTimeUser);
            con.Add(FieldNameCustomerPass, AppManager.ConfigManager.RunTimePass);
            object result = AppManager.ExecuteScalar(GetCustomerCommandID, con);
            if (result == null)
                return false;
            if (result.Equals(DBNull.Value))
                return false;
            try
            {
                CustomerID = (int)result;                
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.error);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// When the customer cannot be found, the error is reported and ReadStoredDocuments is
        /// skipped, so no documents are loaded.
        /// </summary>
        protected override void InitializeRequied()
        {
            if (!DetectCustomerID())
            {
                RaiseWrongUserRunTimeError();
                return;
            }
            ReadStoredDocuments();
            GC.Collect();
        }
    }
}
