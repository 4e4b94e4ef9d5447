using System;

namespace GingerCore.Config
{
    /// <summary>
    /// Атрибут для пометки свойств, по изменению значениия которых 
    /// необходимо вызвать метод (для Input-класса с тем же именем что и у класса-объекта)
    /// Если метода не существует - ничего не происходит
    /// </summary>
    public class InvokeMethodOnEditAttribute : Attribute
    {
        /// <summary>
        /// Конструктор для создания пометы
        /// </summary>
        /// <param name="methodName">Имя метода, который сработает при выполнении условия</param>
        public InvokeMethodOnEditAttribute(string methodName)
        {
            MethodName = methodName;
        }

        /// <summary>
        /// Имя метода, который сработает при выполнении условия
        /// </summary>
        public string MethodName { get; }
    }
}
