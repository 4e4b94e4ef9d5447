using System;

namespace GingerCore.Data
{
	public abstract class TokenBase
	{
		#region Fields & Properties
		public DataFieldsFilterBuilder Builder
		{
			get;
			set;
		}

		/// <summary>
		/// Проверяемое поле данных
		/// </summary>
		protected DataField _df;

		/// <summary>
		/// Индекс выбранного метода
		/// </summary>
		int _selectedMethodIndex;

		/// <summary>
		/// Массив методов для текущего типа условия
		/// </summary>
		protected internal FilteringMethod[] _availableMethods;

		/// <summary>
		/// Условие на поиск
		/// </summary>
		protected object _checkValue;

		/// <summary>
		/// Выбранный метод
		/// </summary>
		public FilteringMethod SelectedMethod
		{
			set { SetSelectedMethod(value); }
			get { return GetSelectedMethod(); }
		}

		/// <summary>
		/// Доступные методы
		/// </summary>
		public FilteringMethod[] AvailableMethods
		{
			get { return GetAvailableMethods(); }
		}

		/// <summary>
		/// Значение условия
		/// </summary>
		public object ConditionValue
		{
			get { return _checkValue; }
		}

		public DataField Field
		{
			get
			{
				return _df;
			}
		}

		public string DisplayText
		{
			get { return GetDisplayString(); }
		}
		#endregion

		#region Abstracts

		/// <summary>
		/// Заполнить доступные методы для выбранного типа условия.
		/// </summary>
		internal abstract void FillAvailableMethods();

		/// <summary>
		/// Проверить условие
		/// </summary>
		/// <param name="checkedValue">Проверяемое выражение</param>
		/// <returns>true - если проверяемое выражение удовлетворяет условию</returns>
		public abstract bool CheckValue(object checkedValue);

		/// <summary>
		/// Разобрать значение для установки считывая из строки
		/// </summary>
		/// <param name="stringValue">Значение строкой</param>
		/// <returns>true - если значение приготовленное для установки считано без ошибок</returns>
		public abstract bool Parse(string stringValue);

		/// <summary>
		/// Можно ли устанавливать значения без вызова методов считывающих их с формы.
		/// </summary>
		public abstract bool CanParseString();

		/// <summary>
		/// Попытаться установить текущее значение на основании объекта
		/// </summary>
		public abstract bool TryToSetConditionValue(object value);

		#endregion
		/// <summary>
		/// Получить доступные методы для данного типа условия
		/// </summary>
		FilteringMethod[] GetAvailableMethods()
		{
			if (_availableMethods == null)
			{
				FillAvailableMethods();
			}
			return _availableMethods;
		}

		string GetDisplayString()
		{
			string conditionFormat = "Значение в {0} {1} {2}";

			if (SelectedMethod == null)
			{
				return String.Format(conditionFormat, Field.Caption, "<метод не  выбран>", GetStringConditionValue());
			}

			return String.Format(conditionFormat, Field.Caption, SelectedMethod.DisplayText, GetStringConditionValue());
		}

		internal void SetSelectedMethod(FilteringMethod method)
		{
			for (int methodIndex = 0; methodIndex < AvailableMethods.Length; ++methodIndex)
			{
				if (AvailableMethods[methodIndex].Equals(method))
				{
					_selectedMethodIndex = methodIndex;
					return;
				}
			}
			_selectedMethodIndex = -1;
		}

		/// <summary>
		/// Установить метод по типу
		/// </summary>
		internal void SetSelectedMethod(FilteringMethodType mt)
		{
			for (int methodIndex = 0; methodIndex < AvailableMethods.Length; ++methodIndex)
			{
				if (AvailableMethods[methodIndex].Type.Equals(mt))
				{
					_selectedMethodIndex = methodIndex;
					return;
				}
			}
			_selectedMethodIndex = -1;
		}

		/// <summary>
		/// Установить метод по имени
		/// </summary>
		internal void SetSelectedMethod(string methodName)
		{
			FilteringMethodType mt;
			if (Enum.TryParse(methodName, out mt))
			{ SetSelectedMethod(mt); }
			else
			{ _selectedMethodIndex = -1; }
			if (Builder != null) Builder.InvokeFilterChanged();
		}

		internal void SetConditionValue(object val)
		{
			_checkValue = val;
			if (Builder != null) Builder.InvokeFilterChanged();
		}

		internal FilteringMethod GetSelectedMethod()
		{
			if (_selectedMethodIndex < 0 || _selectedMethodIndex >= AvailableMethods.Length)
			{ return null; }

			return AvailableMethods[_selectedMethodIndex];
		}

		internal virtual string GetStringConditionValue()
		{
			if (_checkValue == null)
			{ return "NULL"; }
			return _checkValue.ToString();
		}

		public TokenBase(DataField df)
		{
			_df = df;
			FillAvailableMethods();
			_selectedMethodIndex = 0;
		}

		public string GetFilterString()
		{
			if (SelectedMethod == null)
			{ return string.Empty; }
			if (ValueUtils.IsNullOrDBNull(ConditionValue))
			{
				if (SelectedMethod.Type == FilteringMethodType.equal)
				{
					return _df.FieldName + " IS NULL";
				}
				else
				{
					return _df.FieldName + " IS NOT NULL";
				}
			}
			string conditionString = GetStringConditionValue();
			if (conditionString != null)
			{ conditionString = conditionString.Replace("'", "''"); }
			return _df.FieldName + String.Format(SelectedMethod.Text, conditionString);
		}

		string getFieldDisplayCondition()
		{
			if (Field.IsEntity)
				return String.Format("{0} ({1})", Field.GetDisplayValue(ConditionValue), ConditionValue);
			else
				return Field.GetDisplayValue(ConditionValue);
		}

		public string GetConditionDisplayText(bool shortStr = false)
		{
			if (SelectedMethod == null)
			{ return string.Empty; }
			if (ValueUtils.IsNullOrDBNull(ConditionValue))
			{
				if (SelectedMethod.Type == FilteringMethodType.equal)
				{
					return " пусто";
				}
				else
				{
					return _df.FieldName + " не пусто";
				}
			}

			if (shortStr)
				return String.Format("{0} {1}", SelectedMethod.ShortDisplayText, getFieldDisplayCondition());
			else
				return String.Format("{0} {1}", SelectedMethod.DisplayText, getFieldDisplayCondition());
		}

		/// <summary>
		/// Создание правильного типа фильтра по связанному с ним полю.
		/// </summary>
		public static TokenBase Create(DataField df)
		{
			if (df.ValueType == GingerValueType.gBool)
			{ return new TokenBoolean(df); }
			else if (df.ValueType == GingerValueType.gString)
			{ return new TokenString(df); }
			else if (df.ValueType == GingerValueType.gInt)
			{ return new TokenNumeric(df); }
			else if (df.ValueType == GingerValueType.gDecimal)
			{ return new TokenNumeric(df); }
			else if (df.ValueType == GingerValueType.gDateTime)
			{ return new TokenDateTime(df); }
			else if (df.ValueType == GingerValueType.gEntity)
			{ return new TokenEntity(df); }
			else if (df.ValueType == GingerValueType.gCompaund)
			{ return new TokenEntity(df); }
			else if (df.ValueType == GingerValueType.gLink)
			{ return new TokenString(df); }
			else
			{ return null; }
		}

		public static TokenBase Clone(TokenBase token)
		{
			TokenBase res = Create(token.Field);
			FilteringMethod selected = token.GetSelectedMethod();
			if (selected != null)
			{ res.SetSelectedMethod(selected.Type); }
			else
			{ res._selectedMethodIndex = -1; }
			res._checkValue = token._checkValue;
			return res;
		}

		/// <summary>
		/// Сравнить токен только по полю и типу. Если - типы подходят
		/// то значения вполне могут также совпадать.
		/// </summary>
		public bool Similar(TokenBase token)
		{
			if (Field.Equals(token.Field) &&
				SelectedMethod.Type == token.SelectedMethod.Type)
			{ return true; }
			return false;
		}

	}
}
