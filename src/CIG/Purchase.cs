namespace CIG
{
    /// <summary>
    /// Represents an In-App purchase.
    /// </summary>
    public class Purchase<T> where T : StoreProduct
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Purchase{T}"/> class.
        /// </summary>
        /// <param name="product">Soft product.</param>
        /// <param name="transactionID">Transaction ID.</param>
        public Purchase(T product, string transactionID)
        {
            // Neither argument is checked, so a null product or transaction ID is stored as given;
            // the setters are private, so the pairing cannot change after construction.
            Product = product;
            TransactionID = transactionID;
        }

        /// <summary>
        /// Gets the soft product.
        /// </summary>
        /// <value>The soft product.</value>
        public T Product { get; private set; }

        /// <summary>
        /// Gets the transaction identifier.
        /// </summary>
        /// <value>The transaction identifier.</value>
        public string TransactionID { get; private set; }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the current Purchase.</returns>
        public override string ToString()
        {
            // Product is concatenated through its own ToString, and a null member becomes an empty
            // piece rather than throwing.
            return "[Purchase: TransactionID=" + TransactionID + ", Product=" + Product + "]";
        }
    }
}
