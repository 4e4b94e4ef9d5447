namespace GingerCore
{
    //Значение из контекста, согласно спецификации поля. Для инициализации объекта
    public class GingerObjectProperty<T> where T : new()
    {
        public GingerObjectProperty(DataField field)
        {
            this.Field = field;
        }

        public DataField Field { get; private set; }

        public T Value { get; set; }
    }
}
