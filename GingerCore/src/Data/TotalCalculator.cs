namespace GingerCore.Data
{
    public enum TotalType { sum, avg, min, max, none, OffersCount = sum, AveragePrice = avg, MinPrice = min, MaxPrice = max };

    public enum ParameterSourceType
    {
        defaultValue,      //Фиксированное значение параметра
        dataColumn,        //Данные для параметра попадают из определенного поля актуальной строки (Таблицы)
        inputValue         //Пользователь должен ввести значения для данного параметра

    }

}
