using System;
using System.Reflection;

namespace GingerCore
{
    //Обобщенный объект с ID и Name
    public abstract class GingerObject
    {
        private object _id;

        //Метод возвращает имя объекта
        protected abstract string GetName();

        protected virtual string GetID()
        {
            return ID.ToString();
        }

        //Полная инициализация объекта
        public GingerObject()
        {
        }

        //Полная инициализация объекта место ID использован контекст
        public GingerObject(IGingerValuesContext context)
        {
            foreach (string pname in context.Keys)
            {
                PropertyInfo pinfo = GetType().GetProperty(pname);
                if (pinfo != null)
                {
                    pinfo.SetValue(this, context[pname]);
                }
            }
        }

        //Обновить значения свойств объекта на основании контекста
        public void Update(IGingerValuesContext context)
        {
            ReflectionUtils.SetPropertiesFromContext(this, context);
        }

        //Имеются ли свойства с такими же именами со значенмем подобным контексту
        public bool IsMatch(IGingerValuesContext context)
        {
            return ReflectionUtils.PropertiesMatch(this, context);
        }

        //Вернуть контекст объета
        public IGingerValuesContext GetContext()
        {
            return ReflectionUtils.GetPropertiesContext(this);
        }

        //ID только для чтения, реадктирование только конуструктором
        public void SetID(object value)
        {
            if (value == null) throw new Exception("ID is null!");
            if (value.Equals(DBNull.Value)) throw new Exception("ID is DBNull");
            this._id = value;
        }

        public object ID { get { return this._id; } }

        //Вызов генерат ID и NAME
        public string ObjectID { get { return GetID(); } }

        public string ObjectName { get { return GetName(); } }

        //Получение свойства произвольного объекта по его имени
        //ПРИМЕЧАНИЕ : "." обработается как часть имени
        public object GetPropertyValue(string propertyName)
        {
            PropertyInfo pinfo = ReflectionUtils.FindProperty(this, propertyName);

            return pinfo.GetValue(this);
        }

    }
}
