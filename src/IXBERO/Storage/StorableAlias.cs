/*
 * Declares a class attribute that holds one full-name string, set through the constructor and
 * readable or replaceable through FullName.
 */
namespace IXBERO.Storage
{
    using System;

    /// <summary>
    /// AllowMultiple lets one class carry several aliases, and Inherited=false keeps them from
    /// applying to derived classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=true)]
    public class StorableAlias : Attribute
    {
        private string _fullName;

        public StorableAlias(string fullName)
        {
            this._fullName = fullName;
        }

        public string FullName
        {
            get
            {
                return this._fullName;
            }
            set
            {
                this._fullName = value;
            }
        }
    }
}
