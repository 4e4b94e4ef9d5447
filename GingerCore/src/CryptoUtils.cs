using System.Data;

namespace GingerCore
{
    public static class CryptoUtils
    {
        /// Формат зашифрованной конфигурации в этой сборке недоступен: расшифровка не выполняется
        public static bool DecryptDataSet(byte[] bytes, string user, string password, DataSet dataSet, out string error)
        {
            error = "Формат зашифрованной конфигурации недоступен в этой сборке. Используйте файл конфигурации без шифрования.";
            return false;
        }
    }
}
