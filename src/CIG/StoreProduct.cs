namespace CIG
{
    /// <summary>
    /// A product of the store, known by its identifier.
    /// </summary>
    public class StoreProduct
    {
        public StoreProduct(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }

        public override string ToString()
        {
            return Identifier;
        }
    }
}
