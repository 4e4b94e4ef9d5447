using System;
using System.Collections.Generic;
using GingerCore;

namespace RaltaTec
{
    /// <summary>
    /// Описание аромата с сайта
    /// </summary>
    public class PMAromatInfo
    {
        /// <summary>
        /// Наименование
        /// </summary>
        [PropertyDisplayName ("Название аромата")]
        public string name { get; set; }

        /// <summary>
        /// Гендерная принадлежность
        /// </summary>
        [PropertyDisplayName ("Гендерная принадлежность")]
        public string sex { get; set; }

        /// <summary>
        /// Год выпуска
        /// </summary>
        [PropertyDisplayName ("Год выпуска")]
        public string year { get; set; }

        /// <summary>
        /// Ссылка на страницу фрагрантика
        /// </summary>
        [PropertyDisplayName ("Ссылка на Фрагрантику")]
        public string linkToPage { get; set; }

        /// <summary>
        /// Большое изображение
        /// </summary>
        [PropertyDisplayName ("Изображение большое")]
        public string linkToimage { get; set; }

        /// <summary>
        /// Маленькое изображение
        /// </summary>
        [PropertyDisplayName("Изображение маленькое")]
        public string linkToimageSmall { get; set; }

        /// <summary>
        /// Среднее изображение
        /// </summary>
        [PropertyDisplayName("Изображение среднее")]
        public string linkToimageMedium { get; set; }

        /// <summary>
        /// Дизайнер
        /// </summary>
        [PropertyDisplayName("Дизайнер")]
        public string designer { get; set; }

        /// <summary>
        /// Страна производства
        /// </summary>
        [PropertyDisplayName ("Страна")]
        public string country { get; set; }       

        /// <summary>
        /// Ноты начала
        /// </summary>
        [PropertyDisplayName("Начальные ноты")]
        public string notesStart { get; set; }

        /// <summary>
        /// Ноты середины
        /// </summary>
        [PropertyDisplayName("Средние ноты")]
        public string notesMid { get; set; }

        /// <summary>
        /// Ноты конца
        /// </summary>
        [PropertyDisplayName("Шлейф")]
        public string notesEnd { get; set; }

        /// <summary>
        /// Изображение с Фрагрантики
        /// </summary>
        [PropertyDisplayName("Изображение Фрагрантики")]
        public string fraLinkToimage { get; set; }

        /// <summary>
        /// Указатель ID
        /// </summary>
        public void SetID(int value)
        {
            _id = value;
        }

        /// <summary>
        /// Получение указателя ID
        /// </summary>
        public int GetID()
        {
            return _id;
        }
        private int _id = 0;

        /// <summary>
        /// Доп. изображение
        /// </summary>
        [PropertyDisplayName("Дополнительные изображения")]
        public List<string> addImage = new List<string>();
        
    }

    public class PMLineObject
    {
        [DBReflected]
        public int id { get; set; }

        [DBReflected]
        public string line { get; set; }

        [DBReflected]
        public string year { get; set; }


        [DBReflected]
        public string sex { get; set; }


        public bool ParseDataRow(System.Data.DataRow row)
        {            
            if (row.Table.Columns.IndexOf("id") < 0) return false;
            id = row["id"].ValueAsInteger(0);
            if (id == 0) return false;

            if (row.Table.Columns.IndexOf("line") < 0) return false;
            line = row["line"].ValueToString();
            if (string.IsNullOrWhiteSpace(line)) return false;


            if (row.Table.Columns.IndexOf("year") >= 0) year = row["year"].ValueToString();            
            if (row.Table.Columns.IndexOf("sex") >= 0) sex = row["sex"].ValueToString();

            return
                true;
        }
    }
}
