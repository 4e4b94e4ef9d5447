/*
 * Configures a data transformer component that points at a target single-record controller, whose
 * type name is kept in TargetConfigTypeName, and at a collection of data fields. It has no
 * extended properties, and Validate always succeeds, so every item of this type passes validation.
 */
using System.Data.OleDb;

using GingerCore;

namespace GingerCore.Config
{
    public class ConfigDataTransformer : ConfigGingerComponent
    {
        [Configurable]
        [ConfigNotEditable]
        public string TargetConfigTypeName { get; set; }


        [Configurable(typeof(ConfigDataSingleController))]
        [TypeNameStore("TargetConfigTypeName")]
        public int TargetConfigID { get; set; }

        [Configurable(typeof(ConfigDataField))]
        public string DataFieldsID { get; set; }

        public override ConfigComponentPropertiesSet GetExtendedConfigProperties()
        {
            // This class is not extended. Not additional configuration required.
            return new ConfigComponentPropertiesSet(this, string.Empty);
        }
        
        public override bool Validate()
        {
            return true;
        }
    }
}
