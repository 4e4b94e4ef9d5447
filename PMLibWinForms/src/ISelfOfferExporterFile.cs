using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Выгрузка прайс-листа, которая умеет записать его в заданный файл
    /// </summary>
    public interface ISelfOfferExporterFile : ISelfOfferExporter
    {
        bool SaveFile(SelfOfferRowList lst, string fileName);
    }
}
