using IXBERO.Core;
using IXBERO.Scheduling;

/// <summary>
/// Knows the sale that runs now, if any.
/// </summary>
public class CIGSaleManager : SingletonMonobehaviour<CIGSaleManager>
{
    public class Sale
    {
        /// <summary>
        /// The game time (Timing.time) at which the sale ends.
        /// </summary>
        public double EndTime;

        public bool HasSale
        {
            get { return Timing.time < EndTime; }
        }
    }

    public Sale CurrentSale = new Sale();
}
