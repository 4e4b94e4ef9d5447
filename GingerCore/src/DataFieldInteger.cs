/*
 * Defines an integer field that stores int, or long when IsLong is set, and checks values against
 * NotZero and AllowNegative. A formatter can be picked by type name; it is created by reflection
 * and then drives both IsFormatable and GetDisplayValue. The field can also act as a jump link: a
 * document is found either from a type code in a context field or from DocumentLink, and
 * ExecuteJump opens it with the field's value. Auto-increment, totals, helper suggestions and
 * application-context publishing are reported to the base class through its Get overrides.
 */
using System;
using System.Collections.Generic;
using System.Data;

using GingerCore.Config;
using GingerCore.Data;

namespace GingerCore
{
	/// <summary>
	/// <para>
	/// Поле для целочисленны значений. Может быть предложен перход в другой документ по выбранному значению 
	/// (должно быть настроено в конфигурте).
	/// </para>
	/// </summary>
	[ConfigDisplayName("Число целое")]
	[ConfigDescription("Для целочисленных значений")]
    public class DataFieldInteger : DataField
	{
		/// <summary>
		/// Applies the same rules as ValidateLongValue to int values. For example, -5 with
		/// AllowNegative false fails with the negative message, and 0 with NotZero fails with the
		/// zero message.
		/// </summary>
		private bool ValidateIntegerValue(int val, out string error)
		{
			if (val == 0 && NotZero)
			{
				error = "Zero value not allowed";
				return false;
			}
			if (!AllowNegative && val < 0)
			{
				error = "Negative values not allowed";
				return false;
			}
			error = string.Empty;
			return true;
		}

		private bool ValidateLongValue(long val, out string error)
		{
			if (val == 0 && NotZero)
			{
				error = "Zero value not allowed";
				return false;
			}
			if (!AllowNegative && val < 0)
			{
				error = "Negative values not allowed";
				return false;
			}
			error = string.Empty;
			return true;
		}

		/// <summary>
		/// All three fields are written only by SetFormatterType, which runs whenever FormatterType
		/// is assigned.
		/// </summary>
		string _formatterType;
		IGingerFormatter _formatter;
		bool _isFormattable;

		#region Condition Data Field functions
		
		#region Only for IsConditionField = true
		protected override bool GetIsNumeric() { return true; }

		protected override IdentificatorType GetIdentType() { return IdentType; }

		#endregion

		#region Others
		/// <summary>
		/// Either autoincrement identifier type makes the field incrementing, whatever the
		/// AutoIncreament flag says.
		/// </summary>
		protected override bool GetIsIncreament()
		{
			if (IdentType == IdentificatorType.internalAutoincreament)
				return true;
			if (IdentType == IdentificatorType.externalAutoincreament)
				return true;
			return AutoIncreament;
		}

		/// <summary>
		/// A component ID of 0 means no suggestion component is configured.
		/// </summary>
		protected override bool GetIsHelperSuggestAcceptable()
		{
			if (HelperSuggestComponentID == 0)
				return false;
			return true;
		}

		protected override bool GetIsTotal() { return TotalSum; }

	   
		#endregion
		#endregion

		/// <summary>
		/// Разрешаются ли отрицательные значения в поле
		/// </summary>
		[Configurable, PropertyDisplayName("Отрицательные значения"), PropertyDescription("Допускаются отрицательные значения в поле")]
        public virtual bool AllowNegative
        { 
			get; 
			set; 
		}

		/// <summary>
		/// Не разрешаются ли нулевые занчения в поле
		/// </summary>
		[Configurable, PropertyDescription("Не допускаются нулевые значения в поле")]
		public bool NotZero
		{
			get;
			set;
		}

		/// <summary>
		/// Значения в поле всегда увеличиваются
		/// </summary>
		[Configurable, PropertyDescription("Значение в поле всегда увеличиваются")]
		public bool AutoIncreament
		{
			get;
			set;
		}

		/// <summary>
		/// Определяет формировать или нет идентификатор для нового значения
		/// </summary>
		[Configurable, PropertyDisplayName("Идентификатор"), PropertyDescription("Генерирует идентификатор для новых значений или нет")]
		public IdentificatorType IdentType
		{ get; set; }

		/// <summary>
		/// Показывает что поле значения будет загружено в контекст приложения
		/// как входное значение для работы программъ
		/// </summary>
		[Configurable, PropertyDisplayName("Обновление контекста"), PropertyDescription("Значение используется в текущем контексте приложения")]
		public bool AppContextSender
		{ get; set; }

		/// <summary>
		/// Расчитывать общие суммы по полю 
		/// </summary>
		[Configurable, PropertyDisplayName("Итоговое"), PropertyDescription("Рассчитываются итоги или нет")]
		public bool TotalSum
		{
			get;
			set;
		}

		/// <summary>
		/// Используется формат long для данного поля
		/// </summary>
		protected internal bool _isLong;

		/// <summary>
		/// These virtual accessors sit behind IsLong, so a subclass can fix the storage width by
		/// overriding them; DataFieldLong does this.
		/// </summary>
		protected virtual bool GetIsLong() { return _isLong; }

		protected virtual void SetIsLong(bool value) { _isLong = value; }

		[Configurable, PropertyDescription("Использовать значение типа long вместо int")]
		public bool IsLong
		{
			get
			{
				return GetIsLong();
			}
			set
			{
				SetIsLong(value);
			}
		}

		/// <summary>
		/// Указывает документ для перехода по значениям в поле
		/// если не указан, то переход не выполняется
		/// </summary>
		[Configurable(typeof(ConfigDocument)), ConfigDisposable(0), PropertyDescription("Тип документа для перехода по значению")]
		public int DocumentLink { get; set; }

		/// <summary>
		/// Имя поля в текущем контексте содержащее код типа документа в системе G4
		/// Если не указано то действует аргумент DocumentLink
		/// </summary>
		[Configurable, PropertyDisplayName("Поле с кодом G4"), PropertyDescription("Поле с типом документа G4 в текущем контексте"), ConfigOptional, ConfigDisposable("")]
		public string DocTypeG4FieldName { get; set; }

		/// <summary>
		/// Выбранный GingerFormatter для данного поля
		/// </summary>
		[Configurable, SelectType(typeof(IGingerFormatter)), PropertyDisplayName("Форматирование"), ConfigDisplayName(""), ConfigOptional]
		public string FormatterType
		{
			get { return _formatterType; }
			set { SetFormatterType(value); }
		}

		/// <summary>
		/// Выбранный HelperSuggest для данного поля
		/// </summary>
		[Configurable(typeof(ConfigGingerComponent)), SelectType(typeof(IHelperSuggestable))]
		[PropertyDisplayName("Подсказка со значениями"), PropertyDescription("Компонент подсказки с набором значений для записи")]
		[ConfigOptional, ConfigDisposable(0)]
		public int HelperSuggestComponentID
		{
			get;
			set;
		}

		/// <summary>
		/// A blank name clears the formatter. Any other name is resolved with Type.GetType, which
		/// finds types outside the calling assembly and mscorlib only by assembly-qualified name;
		/// an unknown name also clears the formatter.
		/// </summary>
		void SetFormatterType(string value)
		{
			_formatterType = value;
			if (string.IsNullOrWhiteSpace(_formatterType))
			{
				_formatter = null;
				_isFormattable = false;
				return;
			}

			Type t = Type.GetType(_formatterType);
			if(t == null)
			{
				_formatter = null;
				_isFormattable = false;
				return;
			}

			// If the type has no public parameterless constructor, GetConstructor returns null and
			// the null-conditional call leaves _formatter null.
			_formatter = (t.GetConstructor(new Type[] { })?.Invoke(null) as IGingerFormatter);
			if (_formatter != null)
				_isFormattable = true;
		}

		protected override TotalType GetTotal()
		{
			if (TotalSum)
				return TotalType.sum;
			return base.GetTotal();
		}

		/// <summary>
		/// Empty or non-numeric default text yields 0. For example, "12" gives 12 and "abc" gives
		/// 0; any other definition type also gives 0.
		/// </summary>
		public override object GetDefaultValue(GingerAppManager appManager)
		{
			switch(DefinitionType)
			{
				case DataFieldDefineType.byConfigDataField: 
					{
						if (string.IsNullOrEmpty(Config.DefaultValue))
							return 0;
						int resValue;
						if (int.TryParse(Config.DefaultValue, out resValue))
							return resValue;
					} break;

				case DataFieldDefineType.byConfigParameter:
					{
						if (string.IsNullOrEmpty(ParameterConfig.DefaultValue))
							return 0;
						int resValue;
						if (int.TryParse(ParameterConfig.DefaultValue, out resValue))
							return resValue;
					} break;
			}
			return 0;
		}

		/// <summary>
		/// The column type follows IsLong.
		/// </summary>
		protected override Type GetDataType() 
		{ 
			if(IsLong)
				return typeof(long);
			return typeof(int);
		}

		/// <summary>
		/// The value type stays gInt even when values are stored as long.
		/// </summary>
		protected override GingerValueType GetValueType() { return GingerValueType.gInt; }

		/// <summary>
		/// The field publishes to the application context only when AppContextSender is on and
		/// GetContextEntityID resolves a non-zero entity.
		/// </summary>
		protected override bool GetIsContextSender()
		{
			if (AppContextSender == false)
				return false;
			if(GetContextEntityID() == 0)
				return false;

			return AppContextSender;
		}


		/// <summary>
		/// When the base returns 0 and the field is a context sender, this looks up the configured
		/// entity whose key field has this field's name and returns that entity's ID. Otherwise the
		/// base result stands, including 0.
		/// </summary>
		public override int GetContextEntityID()
		{
			int res = base.GetContextEntityID();
			if (AppContextSender && res == 0)
			{
				if (Config != null && Config.ConfigManager != null)
				{
					ConfigEntityInfo entity = Config.ConfigManager.FindEntityInfoByKeyField(FieldName);
					if (entity != null)
						return entity.ID;
				}
			}
			return res;
		}

		protected override bool GetIsConditionField() { return true; }

		/// <summary>
		/// Null or DBNull passes only when AllowDBNull is set. A value already of the chosen width
		/// is checked directly; any other value is parsed from its ToString text. For example, the
		/// string "42" validates as 42, and an int given to a long field is parsed from its text.
		/// Unparsable or out-of-range text goes to the base validation.
		/// </summary>
		public override bool ValidateValue(object val, out string errorMessage)
		{
			if(ValueUtils.IsNullOrDBNull(val))
			{
				if (AllowDBNull)
				{
					errorMessage = string.Empty;
					return true;
				}
				errorMessage = "Null values not allowed in " + Caption;
				return false;
			}

			if(IsLong)
			{
				if(val is long)
					return ValidateLongValue((long)val, out errorMessage);
				long chkval;
				if(long.TryParse(val.ToString(), out chkval))
					return ValidateLongValue(chkval, out errorMessage);
			}
			else
			{
				if(val is int)
					return ValidateIntegerValue((int)val, out errorMessage);
				int chkval;
				if(int.TryParse(val.ToString(), out chkval))
					return ValidateIntegerValue(chkval, out errorMessage);
			}
			return base.ValidateValue(val, out errorMessage);
		}

		/// <summary>
		/// On failure parsedValue is a boxed int 0, even for long fields.
		/// </summary>
		public override bool ParseStringValue(string inputValue, out object parsedValue)
		{
			if (IsLong)
			{
				long lval;
				if (ValueUtils.ParseLong(inputValue, out lval))
				{
					parsedValue = lval;
					return true;
				}
			}
			else
			{
				int iVal;
				if (ValueUtils.ParseInteger(inputValue, out iVal))
				{
					parsedValue = iVal;
					return true;
				}
			}
			parsedValue = 0;
			return false;
		}

		/// <summary>
		/// Either a context field name or a non-zero DocumentLink is enough to count as a link.
		/// </summary>
		protected override bool GetIsDocumentLink()
		{
			if (!string.IsNullOrWhiteSpace(DocTypeG4FieldName)&& DocumentLink == 0)
				return true;
			return DocumentLink != 0;
		}


		protected override bool GetCanJump() 
		{
			return GetIsDocumentLink();
		}

		/// <summary>
		/// First reads a positive type code from the context field named by DocTypeG4FieldName and
		/// opens the first configured document with that DocTypeG4. If there is none, it opens
		/// DocumentLink if that document exists. Otherwise nothing opens and the method returns
		/// false.
		/// </summary>
		public override bool ExecuteJump(GingerAppManager appManager, object val, IGingerValuesContext context)
		{
			if (!string.IsNullOrWhiteSpace(DocTypeG4FieldName) && context.Contains(DocTypeG4FieldName))
			{
				int g4 = ValueUtils.ValueAsInteger(context[DocTypeG4FieldName], 0);
				if (g4 > 0)
				{
					foreach (ConfigDocument doc in appManager.ConfigManager.Documents)
					{
						if (doc.DocTypeG4 == g4)
						{
							appManager.OpenDocument(doc.ID, val);
							return true;
						}
					}
				}
			}

			if (appManager.ConfigManager.Documents.Exists(DocumentLink))
			{
				appManager.OpenDocument(DocumentLink, val);
				return true;
			}
			return false;
		}

        protected override bool GetIsFormatable()
        {
			return _isFormattable;
        }

        protected override IGingerFormatter GetFormatter()
        {
            return _formatter;
        }

        /// <summary>
        /// A selected formatter renders the value; without one the base display is used.
        /// </summary>
        public override string GetDisplayValue(object val)
        {
            if (GetIsFormatable())
                return GetFormatter().GetDisplayValue(val);
            return base.GetDisplayValue(val);
        }

		/// <summary>
		/// The typed read must match the column's actual type, which is why IsLong picks long? or
		/// int?. Nullable.Compare places null before any value, so empty cells sort first.
		/// </summary>
		public override int Compare(DataRow x, DataRow y)
		{
			if(IsLong)
				return Nullable.Compare(x.Field<long?>(FieldName), y.Field<long?>(FieldName));
			return Nullable.Compare(x.Field<int?>(FieldName), y.Field<int?>(FieldName));
		}

		/// <summary>
		/// Unlike the DataRow overload, null or unconvertible values map to 0 here, so they sort
		/// together with zero.
		/// </summary>
		public override int Compare(IGingerData x, IGingerData y)
		{
            if (IsLong)
                return ValueUtils.ValueAsLong(x.GetValue(this), 0).CompareTo(ValueUtils.ValueAsLong(y.GetValue(this), 0));
            return ValueUtils.ValueAsInteger(x.GetValue(this), 0).CompareTo(ValueUtils.ValueAsInteger(y.GetValue(this), 0));
		}

		protected override object GetDismissValue() { return 0; }

		/// <summary>
		/// Adds no checks of its own; it returns the base results copied into a new array.
		/// </summary>
		public override ConfigTestingResult[] TestConfig(GingerAppManager appManager)
		{
			List<ConfigTestingResult> res = new List<ConfigTestingResult>();
			res.AddRange(base.TestConfig(appManager));
			return res.ToArray();
		}
    }
}
