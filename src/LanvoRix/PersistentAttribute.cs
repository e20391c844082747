using System;

namespace LanvoRix
{
    /// <summary>
    /// Marks a field of a state component whose value is copied into storage on each sync and
    /// back into the field on load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PersistentAttribute : Attribute
    {
    }
}
