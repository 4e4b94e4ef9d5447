/*
 * Runs another executable component chosen at run time. The component ID is read from a named
 * value in the attached document, the application manager creates the component, and it executes
 * against the same document. SetDocument must be called before Execute, and ExecuteResult copies
 * the inner component's result.
 */
using GingerCore.Config;
using System;
using System.Linq;

namespace GingerCore
{
    [ConfigDescription("Вызывает исполняемый компонент документа по значению в указанном поле")]
    public class ExecuteOtherByFieldDocumentComponent : GingerComponentBase, IGingerDocumentExecutableComponent
    {

        public IGingerDocument Document { get; private set; }

        [Configurable]
        [PropertyDisplayName("Поле компонента")]
        [PropertyDescription("Поле с ID в конфигурации вызываемого компонента")]
        public string FieldComponentID { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }


        public GingerContext ExecuteContext
        {
            get
            {
                return _execContext;
            }
        }

        public bool ExecuteResult
        { get; private set; }


        public void Execute()
        {
            // Reset first so that every early return reports failure.
            ExecuteResult = false;
            if (!Document.ValuesController.Contains(FieldComponentID))
            {
                AppManager.SendConfigurationError("Поле с ID исполняемого компонента не задано");
                return;
            }
            // The value is read as an integer ID; a created object that does not implement
            // IGingerDocumentExecutableComponent is treated like a failed creation.
            IGingerDocumentExecutableComponent otherComponent = AppManager.CreateComponent(Document.ValuesController[FieldComponentID].ValueAsInteger())
                                                        as IGingerDocumentExecutableComponent;

            if (otherComponent == null) 
            {
                AppManager.SendMessage("Не удалось создать компонент ID #" + Document.ValuesController[FieldComponentID].ValueAsString(),
                    GetDisplayName(), MessageLevel.critical);
                return;
            }
            otherComponent.SetDocument(Document);
            otherComponent.Execute();
            ExecuteResult = otherComponent.ExecuteResult;
        }

        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }

        /// <summary>
        /// A blank field name is reported as a configuration error, but initialization still
        /// returns true; Execute reports again when the name is not found among the document's
        /// values.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (string.IsNullOrWhiteSpace(FieldComponentID))
            {
                AppManager.SendConfigurationError("Не задано поле со значением ID вызываемого компонента");
            }
            return true;
        }

        private GingerContext _execContext = new GingerContext();

    }
}
