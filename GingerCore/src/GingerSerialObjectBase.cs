/*
 * Reflection-driven base for settings objects: every public property of the runtime type is read
 * or written by reflection to build a context, an XML string, a display string or a set of edit
 * controllers. GetSerializeString writes one child element per property under a "Properties" root.
 * SetSerializeString reads such XML back through ReflectionUtils, or resets to defaults when the
 * text is blank. The protected _changed flag is the shared state: SetPropertyValue sets it on each
 * successful write and SetSerializeString clears it after loading, so Changed reports edits made
 * since the last load.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Text;

namespace GingerCore
{
	/// <summary>
	///    Базовый класс для сериализуемых объектов.
	/// </summary>
	public class GingerSerialObjectBase : IGingerSerialObject
	{
		/// <summary>
		///    Признак изменения свойств объекта.
		/// </summary>
		protected bool _changed;
		/// <summary>
		///    Принудительно сбрасывает свойства объекта к значениям по умолчанию.
		/// </summary>
		protected virtual void ResetToDefaults()
		{
			// Walks the public properties of the runtime type, so properties a derived class adds
			// are reset too; read-only properties such as Changed are skipped by the CanWrite
			// check.
			foreach (PropertyInfo p in GetType().GetProperties())
			{
				if (p.CanWrite)
				{
					// A property marked with PropertyDefaultValueAttribute takes the attribute's
					// Value; any other writable property gets ValueUtils.DefaultValue for its
					// declared type.
					if (ReflectionUtils.AttributeExists(p, typeof(PropertyDefaultValueAttribute)))
					{
						PropertyDefaultValueAttribute a = p.GetCustomAttribute(typeof(PropertyDefaultValueAttribute)) as PropertyDefaultValueAttribute;
						p.SetValue(this, a.Value);
					}
					else
					{
						p.SetValue(this, ValueUtils.DefaultValue(p.PropertyType));
					}
				}
			}
		}

  [PropertyVisible(false)]
		public bool Changed
		{
			get { return _changed; }
		}
		/// <summary>
		///    Возвращает контекст пользовательских данных объекта.
		/// </summary>
		/// <returns>
		///    Контекст объекта.
		/// </returns>
		public virtual GingerContext GetContext()
		{
			GingerContext result = new GingerContext();
			// Every public property goes into the context under its own name, read-only ones such
			// as Changed included.
			foreach (PropertyInfo p in GetType().GetProperties())
			{
				result.Add(p.Name, p.GetValue(this));
			}
			return result;
		}
		/// <summary>
		///    Возвращает значение свойства по его имени.
		/// </summary>
		/// <param name="propertyName">Имя свойства, значение которого необходимо получить</param>
		/// <returns>
		///    Значение объекта <c cref="System.Object">Object</c>.
		/// </returns>
		public object GetPropertyValue(string propertyName)
		{
			PropertyInfo pi = GetType().GetProperty(propertyName);
			if (pi == null)
			{
				return null;
			}
			return pi.GetValue(this);
		}
		/// <summary>
		///    Возвращает сериализованные данные объекта для сохранения.
		/// </summary>
		/// <returns>
		///    Строка с сериализованными данными объекта.
		/// </returns>
		/// <remarks>
		///    <para>
		///       Объект, полученный в результате метода <c cref="GingerCore.GingerSerialObjectBase.SetSerializeString(System.String)">SetSerializeString</c> должен
		///       идентичен.
		///    </para>
		/// </remarks>
		public virtual string GetSerializeString()
		{
			PropertyInfo[] pis = GetType().GetProperties();
			XmlDocument result = new XmlDocument();
			XmlElement xml = result.CreateElement("Properties");
			result.AppendChild(xml);
			foreach (PropertyInfo p in pis)
			{
				// Each property becomes an element named after it, holding its ToString() text;
				// for example, a property Port with value 8080 gives <Port>8080</Port> inside
				// <Properties>. Read-only properties are written as well; a null value gives an empty element.
				XmlNode x = result.CreateNode(XmlNodeType.Element, p.Name, string.Empty);
				object v = p.GetValue(this);
				x.InnerText = v == null ? string.Empty : v.ToString();
				xml.AppendChild(x);
			}
			return result.OuterXml;
		}
	 /// <summary>
		///    Задает значение свойства по его имени.
		/// </summary>
		/// <param name="propertyName">Имя свойства, значение которого необходимо задать</param>
		/// <param name="propertyValue">Значение, которое необходимо задать</param>
		public bool SetPropertyValue(string propertyName, object propertyValue)
		{
			// _changed is set only when ReflectionUtils reports that the write succeeded, so an
			// unknown name or a rejected value leaves the flag as it was.
			bool result = ReflectionUtils.TrySetPropertyValue(this, propertyName, propertyValue);
			if (result)
			{
				_changed = true;
			}
			return result;
		}

		public virtual bool SetSerializeString(string value)
		{
			// Null, empty or whitespace-only input resets every writable property through
			// ResetToDefaults instead of parsing XML, and still counts as success.
			if (string.IsNullOrWhiteSpace(value))
			{
				ResetToDefaults();
				_changed = false;
				return true;
			}
			XmlDocument xml = new XmlDocument();
			// LoadXml throws XmlException on malformed text; nothing here catches it, so the
			// exception reaches the caller before any property or _changed is touched.
			xml.LoadXml(value);
			ReflectionUtils.SetPropertiesFromXML(this, xml, null);
			// A completed load counts as the clean state, so the flag is cleared even though
			// properties were just written.
			_changed = false;
			return true;
		}
		/// <summary>
		///    Возвращает отформатированную отображаемую строку объекта.
		/// </summary>
		/// <remarks>
		///    <para>
		///       Строка содержит только отображаемые в этом месте свойства.
		///    </para>
		/// </remarks>
		/// <returns>
		///    Строка объекта.
		/// </returns>
		public virtual string ToDisplayString()
		{
			PropertyInfo[] pis = GetType().GetProperties();
			StringBuilder result = new StringBuilder();
			foreach (PropertyInfo p in pis)
			{
				if (ReflectionUtils.PropertyIsVisible(p, true))
				{
					// The separator goes before every entry but the first; two visible properties
					// give Name: "A", Port: "80", with the labels taken from PropertyDisplayName.
					if (result.Length > 0)
					{
						result.Append(", ");
					}
					result.Append(ReflectionUtils.PropertyDisplayName(p));
					result.Append(": ");
					result.Append("\"");
					result.Append(p.GetValue(this));
					result.Append("\"");
				}
			}
			return result.ToString();
		}
		/// <summary>
		///    Определяет, корректно ли состояние ввода (введеный объект) для объекта.
		/// </summary>
		/// <returns>
		///    <value>
		///       <c>true</c>
		///    </value>
		///    , если состояние ввода корректно.
		/// </returns>
		public virtual bool Validate()
		{
			return true;
		}

		/// <summary>
		///    Создает контроллер значений для ввода объектов.
		/// </summary>
		/// <param name="appManager">
		///    Диспетчер Ginger.
		/// </param>
		/// <returns>
		///    Контроллер значений.
		/// </returns>
		public ValueControllerSet CreateEditController(GingerAppManager appManager)
		{
			ValueControllerSet result = new ValueControllerSet(appManager);
			// One controller is built per public property, and the current value is copied into it
			// after it joins the set.
			foreach (PropertyInfo p in GetType().GetProperties())
			{
				DataField df = GingerAppManager.CreateDataField(p);
				ValueController vc = new ValueController(df);
				result.Add(vc);
				vc.Value = p.GetValue(this);
			}
			return result;
		}

		/// <summary>
		/// Writes each controller's KeyValue back under its DataPropertyName through
		/// SetPropertyValue, so every accepted value marks the object as changed; the per-property
		/// result is discarded.
		/// </summary>
		public void SetValues(ValueControllerSet vcs)
		{
			foreach (ValueController vc in vcs)
			{
				SetPropertyValue(vc.DataPropertyName, vc.KeyValue);
			}
		}

		/// <summary>
		/// Delegates to ToDisplayString, so an override of that method changes this result as well.
		/// </summary>
		public virtual string GetFormattedValue()
		{
			return ToDisplayString();
		}
	}
}
