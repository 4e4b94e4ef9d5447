using System;

namespace GingerCore
{
    public static class GinUtils
    {
        /// <summary>
        /// Сравнивает две строки как целые числа
        /// </summary>
        /// <param name="s1">Первая строка</param>
        /// <param name="s2">Вторая строка</param>
        /// <returns>1 - первая больше второй, -1 - первая меньше второй, 0 - равны</returns>
        public static int CompareStringsAsInteger(string s1, string s2)
        {
            int i1;
            if (!int.TryParse(s1, out i1))
            {
                i1 = 0;
            }
            int i2;
            if (!int.TryParse(s2, out i2))
            {
                i2 = 0;
            }
            return i1.CompareTo(i2);
        }

        /// <summary>
        /// Сравнивает две строки как номера версий
        /// </summary>
        /// <param name="version1">Первая строка</param>
        /// <param name="version2">Вторая строка</param>
        /// <returns>1 - первая больше второй, -1 - первая меньше второй, 0 - равны</returns>
        public static int CompareVersions(string version1, string version2)
        {
            if (string.IsNullOrEmpty(version1))
            {
                return 0;
            }
            if (string.IsNullOrEmpty(version2))
            {
                return 0;
            }

            string[] vt1 = version1.Split('.');
            if (vt1.Length != 4)
            {
                return 0;
            }
            string[] vt2 = version2.Split('.');
            if (vt2.Length != 4)
            {
                return 0;
            }

            int i = CompareStringsAsInteger(vt1[0], vt2[0]);
            if (i != 0) return i;
            i = CompareStringsAsInteger(vt1[1], vt2[1]);
            if (i != 0) return i;
            i = CompareStringsAsInteger(vt1[2], vt2[2]);
            if (i != 0) return i;
            return CompareStringsAsInteger(vt1[3], vt2[3]);
        }

        /// <summary>
        /// Проверяет, что первая строка (версия) больше второй строки
        /// </summary>
        /// <param name="version">Первая строка (версия)</param>
        /// <param name="comparedVersion">Вторая строка (сравниваемая версия)</param>
        /// <returns>true - первая больше второй, false - иначе</returns>
        public static bool IsVersionMore(string version, string comparedVersion)
        {
            if (CompareVersions(version, comparedVersion) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
