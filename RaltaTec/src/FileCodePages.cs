namespace RaltaTec
{
    /// <summary>
    /// Кодовые страницы файлов источников
    /// </summary>
    public static class FileCodePages
    {
        public const int WINDOWS_1251 = 1251;
    }
}
