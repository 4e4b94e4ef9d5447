/*
 * Holds a value for one config data field together with an edit mode, where an assigned in-place
 * edit command overrides the stored mode.
 */
using System.Web;
using System.Xml.Serialization;
using GingerCore.Config;

namespace GingerCore
{
	public class Requisite
	{
		ConfigDataField _columnInfo;
		ConfigCommand _inEditCommandInfo;
		RequisiteEditMode _editMode;

		void SetIneditCommand(ConfigCommand commandInfo)
		{
			_inEditCommandInfo = commandInfo;
		}
		/// <summary>
		/// Returns inedit while any command is assigned, and assigning null brings back the mode
		/// last set through EditMode.
		/// </summary>
		RequisiteEditMode GetEditMode()
		{
			if (_inEditCommandInfo != null)
				return RequisiteEditMode.inedit;
			return _editMode;
		}
		public Requisite(ConfigDataField info)
		{
			_columnInfo = info;
		}


		public object Value { get; set; }
		public ConfigDataField Info
		{
			get
			{
				return _columnInfo;
			}
		}
		public ConfigCommand InplaceEditCommandInfo
		{
			get
			{
				return _inEditCommandInfo;
			}
			set
			{
				SetIneditCommand(value);
			}
		}
		public RequisiteEditMode EditMode
		{
			get
			{
				return GetEditMode();
			}
			set
			{
				_editMode = value;
			}
		}
	}
}
