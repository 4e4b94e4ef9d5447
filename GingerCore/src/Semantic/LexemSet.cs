using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerCore.Semantic
{
    /// <summary>
    /// представляет собой набор слов относяшихся к одной категории...
    /// например
    /// 1. Слесарь
    /// 2. Старший слесарь
    /// 3. Ведущий слесарь - сервиса
    /// Упорядочен внутри в алфавитном порядке
    /// </summary>
    public class LexemSet : SortedSet<string>
    {
        public LexemSet()
            : base(StringComparer.CurrentCultureIgnoreCase)
        {
        }

        public LexemSet(IEnumerable<string> collection)
            : base(collection, StringComparer.CurrentCultureIgnoreCase)
        {
        }

        /// <summary>
        /// Проверяет какие из входящих лексем есть в данном наборе - возвращает их коллличество
        /// Интересный момент - даже если несколько входящих лексем будут иметь одно значение (!hot) - отчитает каждую из входящих
        /// !hot + !hot = 2
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public int Check(IEnumerable<string> collection)
        {
            int count = 0;
            foreach (string s in collection)
            {
                if (this.Contains(s))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Проверяет присутствует ли хотябы одно слов
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public bool ContainsAny(IEnumerable<string> collection)
        {
            foreach (string s in collection)
            {
                if (this.Contains(s)) { return true; }
            }
            return false;
        }

        public LexemSetState State { get; set; }

    }
}
