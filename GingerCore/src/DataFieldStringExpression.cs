/*
 * Defines a computed string field. Its Expression and a GingerContext are handed to an
 * IValueCalculator, created by reflection from a configured class name. The calculator is created
 * lazily on first access and cached. Both value getters return an empty string when there is no
 * expression or no usable calculator.
 */
using System;
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDisplayName("Вычисляемое")]
    [ConfigDescription("Поле с вычисляемым значением из текущего контекста с помощью IValueCalculator")]
    public class DataFieldStringExpression : DataField
    {
        private IValueCalculator _builder;

        [Configurable]
        public string Expression { get; set; }

        /// <summary>
        /// Класс для вычисления выражения, должен поддерживать интерфейс IValueCalculator
        /// </summary>
        [Configurable]
        [SelectType(typeof(IValueCalculator))]
        public string ValueBuilderClassName { get; set; }

        private IValueCalculator GetBuilder()
        {
            // Only a successful creation is cached. An empty or unresolvable name, or a type that
            // does not implement IValueCalculator, returns null and is tried again on the next
            // call.
            if(_builder == null)
            {
                if (string.IsNullOrEmpty(this.ValueBuilderClassName))
                    return null;
                Type builderType = Type.GetType(this.ValueBuilderClassName);
                if (builderType == null)
                    return null;
                if (ReflectionUtils.InterfaceImplemented(builderType, typeof(IValueCalculator)))
                {
                    // Uses the type's parameterless constructor, so a calculator class must
                    // provide one.
                    _builder = (IValueCalculator)builderType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
                }
            }
            return _builder;
        }

        public IValueCalculator ExpressionBuilder { get { return GetBuilder(); } }

        public string GetStringValue(GingerContext context)
        {
            if (string.IsNullOrEmpty(this.Expression)) return string.Empty;
            if (this.ExpressionBuilder == null) return string.Empty;
            // Unlike GetCalculatedValue, converts the calculator's result to text before returning
            // it.
            return this.ExpressionBuilder.Calculate(this.Expression, context).ToString();
        }

        protected override Type GetDataType()
        {
            return typeof(string);
        }

        protected override GingerValueType GetValueType()
        {
            return GingerValueType.gString;
        }

        /// <summary>
        /// Marks the field as custom-calculated, which pairs with the GetCalculatedValue override
        /// below.
        /// </summary>
        protected override bool GetIsCustomCalculated()
        {
            return true;
        }

        public override object GetCalculatedValue(GingerContext context)
        {
            if (string.IsNullOrEmpty(this.Expression)) return string.Empty;
            if (this.ExpressionBuilder == null) return string.Empty;
            return this.ExpressionBuilder.Calculate(this.Expression, context);
        }
    }
}
