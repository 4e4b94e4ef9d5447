/*
 * Pairs a reflected method with the object it is invoked on, and caches a display name and
 * description read from the method's attributes. A caller can therefore list methods by readable
 * name and invoke one later.
 */
using System.Reflection;

namespace GingerCore
{
	/// <summary>
	///    Контейнер для метода с данными его описания.
	/// </summary>
	public class MethodInvokeHelper
	{
		private MethodInfo _minfo;
		private object _instance;

		/// <summary>
		///    Параметр. Отображаемое имя метода.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		///    Параметр. Описание метода.
		/// </summary>
		public string Description { get; }

		public MethodInvokeHelper(MethodInfo info, object inst)
		{
			_minfo = info;
			_instance = inst;
			// Inherited attributes are included, and the first MethodDisplayNameAttribute wins;
			// without one the method's own name is shown.
			object[] a = _minfo.GetCustomAttributes(typeof(MethodDisplayNameAttribute), true);
			if (a.Length != 0)
			{
				DisplayName = ((MethodDisplayNameAttribute)(a[0])).DisplayName;
			} 
			else
			{
				DisplayName = _minfo.Name;
			}

			// A missing description attribute leaves an empty string rather than null.
			object[] b = _minfo.GetCustomAttributes(typeof(MethodDescriptionAttribute), true);
			if (b.Length != 0)
			{
				Description = ((MethodDescriptionAttribute)(b[0])).Description;
			}
			else
			{
				Description = string.Empty;
			}

		}
		/// <summary>
		///    Исполняет метод без параметров.
		/// </summary>
		/// <returns>
		///    Результат метода.
		/// </returns>
		public object ExecuteInvoke()
		{
			// Passing null as the argument list fits only parameterless methods; exceptions thrown
			// inside the method arrive wrapped in TargetInvocationException.
			return _minfo.Invoke(_instance, null);
		}
		/// <summary>
		///    Исполняет метод с параметрами.
		/// </summary>
		/// <param name="parameters">
		///    Перечень параметров для метода.
		/// </param>
		/// <returns>
		///    Результат метода.
		/// </returns>
		public object ExecuteInvoke(params object[] parameters)
		{
			// The arguments must match the method's parameters in number and type, or reflection
			// throws TargetParameterCountException or ArgumentException.
			return _minfo.Invoke(_instance, parameters);
		}
	}
}
