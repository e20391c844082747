namespace IXBERO.Storage
{
    using System.Collections.Generic;

    /// <summary>
    /// An object that Storage keeps as the dictionary ToStorage gives, and restores by its type
    /// name (or a StorableAlias) through a parameterless constructor and FromStorage.
    /// </summary>
    public interface IStorable
    {
        void FromStorage(IDictionary<string, object> dict);

        IDictionary<string, object> ToStorage();
    }
}
