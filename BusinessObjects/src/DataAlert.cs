/*
 * Defines a base alert carrying a symbol, direction, price level and retirement flag. It also
 * defines a data alert that keys itself by symbol and id and retires itself when unsubscribed.
 */
namespace BusinessObjects
{
    public abstract class AbstractAlert : BusinessObjects.Idable
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Reports the runtime type name, so a DataAlert prints its class as DataAlert.
        /// </summary>
        public string Class => GetType().Name;
        public AlertType Typ { get; set; }
        public string Symbol { get; set; }
        public short Dir { get; set; }
        public decimal Price { get; set; }
        public string Data { get; set; }
        public bool Retired { get; set; }
        public decimal CurrentPrice { get; set; }

        public abstract string Key { get; }
        public abstract bool IsSubscribed { get; }
        public abstract void Unsubscribe();
    }

    public class DataAlert : AbstractAlert
    {
        public override string Key => $"{Symbol}_{Id}";
        public override bool IsSubscribed => false;

        public override void Unsubscribe()
        {
            Retired = true;
        }

        public override string ToString()
        {
            // Dir 0 reads as BUY and any other value reads as SELL; for example, Dir 1 with symbol
            // X and id 7 yields text containing X_7_SELL.
            string direction = Dir == 0 ? "BUY" : "SELL";
            return $"{Class}_{Typ}_{Symbol}_{Id}_{direction}." +
                   $" Price({Price})";
        }
    }
}
