/*
 * Adds journal settings to the row view by forwarding each property to the attached controller
 * cast to IJournal. The constructor accepts only a JournalTableControllerCommands, which the base
 * attaches through SetController. Every property reads the controller on each call, so the values
 * reflect its current state, and the cast throws if the controller does not implement IJournal.
 */
namespace GingerCore
{
    using Data;

    public class JournalGingerDataRowsView: GingerDataRowsView, IJournal
    {
        public JournalGingerDataRowsView(JournalTableControllerCommands controller) : base(controller)
        {

        }


        public string FieldDocumentID
        {
            get
            {
                return ((IJournal)_controller).FieldDocumentID;
            }
        }

        public string FieldDocumentTypeID 
        {
            get
            {
                return ((IJournal)_controller).FieldDocumentTypeID;
            }
        }

        public int DocumentTypeID 
        {
            get
            {
                return ((IJournal)_controller).DocumentTypeID;
            }
        }

        public bool AllowCreateDocument
        {
            get
            {
                return ((IJournal)_controller).AllowCreateDocument;
            }
        }


        public bool AllowDeleteDocument 
        {
            get
            {
                return ((IJournal)_controller).AllowDeleteDocument;
            }
        }

        public bool AllowRegisterDocument 
        {
            get
            {
                return ((IJournal)_controller).AllowRegisterDocument;
            }
        }

        public bool UseCommands
        { get { return ((IJournal)_controller).UseCommands; } }
    }
}
