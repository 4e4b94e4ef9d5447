/*
 * Defines a boolean data field that can show configurable strings for true, false and unset
 * instead of a checkbox. Each of the three string setters stores its value and also copies it into
 * one shared BoolFormatter, so the formatter and GetDisplayValue read the same text. Formatting is
 * offered only when UseFormatter is on and both the true and false strings are non-blank. The
 * default value is parsed from whichever configuration defines the field, and rows compare with
 * unset values counted as false.
 */
using System;
using System.Data;
using System.Collections.Generic;

using GingerCore.Data;
using GingerCore.Config;

namespace GingerCore
{
	[ConfigDisplayName("Логическое")]
	[ConfigDescription("Принимает значение true или false")]
	[ConfigGetIgnoreConfigMethod("GetIgnoreConfigProperties")]
    public class DataFieldBool : DataField
	{
		/// <summary>
		/// One formatter per field; the string setters keep it in step with the properties, and
		/// GetFormatter hands out this same instance.
		/// </summary>
		private BoolFormatter _formatter = new BoolFormatter();
		private string _yes;
		private string _no;
		private string _unkown;

		/// <summary>
		/// Строковое выражение значения true
		/// </summary>
		[Configurable, PropertyDisplayName("Строка - ИСТИНА"), PropertyDescription("Строкое выражение для true"), PropertyDefaultValue("Да")]
		public string StringValueYes
		{
			get { return _yes; }
			set
			{
				_yes = value;
				// Writing through to the formatter keeps formatted table output in line with the
				// configured text; setting only _yes would leave the formatter showing the old
				// string.
				_formatter.StringTrue = value;
			}
		}

		/// <summary>
		/// Строковое выражение значения false
		/// </summary>
		[Configurable, PropertyDisplayName("Строка - ЛОЖЬ"), PropertyDescription("Строкое выражение для false"), PropertyDefaultValue("Нет")]
		public string StringValueNo
		{
			get { return _no; }
			set
			{
				_no = value;
				_formatter.StringFalse = value;
			}
		}

		/// <summary>
		/// Строковое выражения значения NULL
		/// </summary>
		[Configurable, PropertyDisplayName("Строка - НЕОПРЕДЕЛЕНО"), PropertyDescription("Строкое выражение для NULL"), PropertyDefaultValue("?")]
		public string StringValueUnkown
		{
			get { return _unkown; }
			set
			{
				_unkown = value;
				_formatter.StringNotSet = value;
			}
		} 

		/// <summary>
		/// Форматировать значения в таблице
		/// </summary>
		[Configurable, PropertyDisplayName("Форматировать"), PropertyDescription("Если ДА, то  вместо чекбокса строковое значение (если оно определено)"), PropertyDefaultValue(true)]
		public bool UseFormatter
		{ get; set; }


		/// <summary>
		/// Использовать чекбокс
		/// </summary>
		[Configurable, PropertyDisplayName("Чекбокс"), PropertyDescription("Использовать чекбокс в таблице даже в защищенном режиме")]
		public bool UseCheckBox
		{ get; set; }

		public override bool IsCheckBox { get { return UseCheckBox; } }

		protected override Type GetDataType() { return typeof(bool); }

		protected override GingerValueType GetValueType() { return GingerValueType.gBool; }

		protected override object GetDismissValue() { return false; }

		protected override bool GetIsConditionField() { return true; }

		/// <summary>
		/// bool.TryParse accepts only "true" or "false" in any letter case, so a default such as
		/// "1" or "yes" fails, leaves the switch and yields false. Empty text, or any other
		/// definition type, also gives false.
		/// </summary>
		public override object GetDefaultValue(GingerAppManager appManager)
		{
			switch(DefinitionType)
			{
				case DataFieldDefineType.byConfigDataField:
					{
						if (string.IsNullOrEmpty(Config.DefaultValue))
							return false;
						bool def;
						if (bool.TryParse(Config.DefaultValue, out def))
							return def;
					} break;

				case DataFieldDefineType.byConfigParameter:
					{
						if (string.IsNullOrEmpty(ParameterConfig.DefaultValue))
							return false;
						bool def;
						if (bool.TryParse(ParameterConfig.DefaultValue, out def))
							return def;
					} break;				
			}
			return false;
		}

		protected override bool GetAllowDBNull()
		{
			return false;
		}


		/// <summary>
		/// Both the true and false strings must be non-blank. The unset string is optional, because
		/// a blank one just gives an empty display.
		/// </summary>
		protected override bool GetIsFormatable()
		{
			if(UseFormatter)
			{
				if (string.IsNullOrWhiteSpace(StringValueYes))
					return false;
				if (string.IsNullOrWhiteSpace(StringValueNo))
					return false;
				return true;
			}
			return false;
		}

		protected override IGingerFormatter GetFormatter()
		{
			return _formatter;
		}

		
		public static string [] GetIgnoreConfigProperties() 
		{
			return new List<string>() { "AllowDBNull", "AllowDismiss", "ConfigEntityID", "ConfigReferenceID", "IdentType", "Calculated", "AutoIncreament", "ValueCalculatorClassName", "ValueExpression", "SelectValueComponentID" }.ToArray();
		}

		/// <summary>
		/// Null or DBNull shows the unset string, or empty text. A real bool picks its matching
		/// string. Other values go through Convert.ToBoolean, so the int 1 maps to StringValueYes
		/// and 0 maps to StringValueNo. A value that cannot be cast, or a matching string that is
		/// blank, falls back to the base display.
		/// </summary>
		public override string GetDisplayValue(object val)
		{
			if(ValueUtils.IsNullOrDBNull(val))
			{
				if (!string.IsNullOrWhiteSpace(StringValueUnkown))
					return StringValueUnkown;
				return string.Empty;
			}
			if (val is bool)
			{
				if (((bool)val).Equals(true))
				{
					if (!string.IsNullOrWhiteSpace(StringValueYes))
						return StringValueYes;
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(StringValueNo))
						return StringValueNo;
				}
			}

			// A bool whose matching string is blank also reaches this point; it converts to itself
			// and ends at the base display.
			bool bval;
			try
			{
				bval = Convert.ToBoolean(val);
			}
			catch (InvalidCastException)
			{
				return base.GetDisplayValue(val);
			}

			if (bval.Equals(true))
			{
				if (!string.IsNullOrWhiteSpace(StringValueYes))
					return StringValueYes;
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(StringValueNo))
					return StringValueNo;
			}
			return base.GetDisplayValue(val);
		}

		public override int Compare(DataRow x, DataRow y)
		{
			// Unset or unconvertible values count as false, so they sort together with false, and
			// false sorts before true.
			bool xval = ValueUtils.ValueAsBool(GetValue(x), false);
			bool yval = ValueUtils.ValueAsBool(GetValue(y), false);
			return xval.CompareTo(yval);
		}
	}
}
