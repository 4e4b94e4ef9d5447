using System;
using GingerCore;
using System.Xml;

namespace RaltaTec
{
    /// <summary>
    /// Хранит данные о пользователе, с которыми тот входит в систему, плюс id
    /// </summary>
    public class MobilePMSubsribe
    {
        /// <summary>
        /// идентификатор, он же id, uid, это всё одно и то же для всех аккаунтов
        /// </summary>
        public string SubscribeID { get; private set; } = null;
        /// <summary>
        /// собственно, логин, unic
        /// </summary>
        public string Login { get; private set; } = null;
        /// <summary>
        /// пароль. хранится вместе с остальными аккаунтами, так что возможно его неустановка - не ошибка
        /// </summary>
        public string Password { get; } = null;
        /// <summary>
        /// Выражает - до какой даты продлен доступ
        /// </summary>
        public string Expired { get; private set; } = null;
        /// <summary>
        /// Есть ли какие-либо заказы хотя бы в каких-либо документах
        /// </summary>
        public bool HaveOrder { get; private set; } = false;

        public MobilePMSubsribe()
        {

        }

        public MobilePMSubsribe(string id, string log, string pass)
        {
            SubscribeID = id;
            Login = log;
            Password = pass;
        }

        public bool IsEqual(object obj)
        {
            if (obj == null) return false;
            if (obj is MobilePMSubsribe)
            {
                MobilePMSubsribe s = (MobilePMSubsribe)obj;
                if (string.Equals(this.SubscribeID, s.SubscribeID)
                    && string.Equals(this.Login, s.Login, StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals(this.Password, s.Password))
                    return true;
            }
            return false;
        }

        public bool Parse(XmlNode node)
        {
            XmlNode n = XMLUtils.FindFirstChild(node, "uid");
            if (n != null) SubscribeID = n.InnerText;
            n = XMLUtils.FindFirstChild(node, "login");
            if (n != null) Login = n.InnerText;
            n = XMLUtils.FindFirstChild(node, "valid_till");
            if (n != null) Expired = n.InnerText;
            n = XMLUtils.FindFirstChild(node, "have_order");
            if (n != null)
            {
                if (n.InnerText == "1")
                {
                    HaveOrder = true;
                }
            }
            if (string.IsNullOrWhiteSpace(Login)) return false; 
            return true;
        }
        public void SetNoOrder()
        {
            HaveOrder = false;
        }
    }
}
