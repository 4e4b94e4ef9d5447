namespace GingerCore.ZenlaTo
{
    /// <summary>
    /// Словарь привязки. механизмдопределѕотношений между записямиразныхдокументов (3 пример: сопоставление прайсов дл¤анализа корреспондировани¤)
    /// определитьпобарк коду, перебрать найденые...
    /// </summary>
    public interface IGingerDefineVocabulary
    {
        int VocID { get; }

        bool DefineOffer(IGingerOfferDocument doc);
        bool Update(IGingerOfferRow row, object newProductID);
    }
}
