/*
 * Shows an offers basket in the inherited list grid and adds two toolbar buttons: one passes the
 * basket's items to supplier orders, the other empties it. Both handlers read Basket when clicked,
 * so a basket must be assigned first.
 */
using GingerCore;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Корзина предложений: позиции корзины и передача их в заказы поставщикам
    /// </summary>
    public class BasketViewControl : ListObjectGridControl, IVisualGingerElement
    {
        protected override void InitializeCustom()
        {
            toolStrip1.Items.Add("В заказы", Properties.Resources.shoppingcart, (s, e) => Basket.SendToOrders()).ToolTipText = "Передать корзину в заказы поставщикам";
            toolStrip1.Items.Add("Очистить", Properties.Resources.delete2, (s, e) => Basket.Clear());
        }

        public OffersBasket Basket
        {
            get { return List as OffersBasket; }
            set
            {
                // value must not be null, since GetAppManager is called on it before List is
                // replaced.
                _appManager = value.GetAppManager();
                List = value;
            }
        }

        public bool Closeable { get { return true; } }

        public string Caption { get { return "Корзина"; } }

        public void Release()
        {
        }
    }
}
