using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// Сущность "предложение по товару" (строка прайс-листа по коду записи): менеджер сущности по командам конфигурации.
    /// Сервис предложений находит ее в конфигурации по типу, если OfferEntityID не задан
    /// </summary>
    public class OfferEntity : GingerEntityManager
    {
    }
}
