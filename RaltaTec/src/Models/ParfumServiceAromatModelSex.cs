namespace RaltaTec.Models
{
    /// <summary>
    /// Типизация моделей товаров
    /// </summary>
    public enum ParfumServiceAromatModelSex
    {
        /// <summary>
        /// Неопределенно
        /// </summary>
        uni,
        /// <summary>
        /// Женская
        /// </summary>
        female,
        /// <summary>
        /// Мужская
        /// </summary>
        male
    }
}
