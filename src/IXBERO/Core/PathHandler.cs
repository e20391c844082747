using System.IO;

namespace IXBERO.Core {
    /// <summary>
    /// Paths Handler Class 
    /// </summary>
    public static class PathHandler {
        /// <summary>
        /// Combine 
        /// </summary>
        /// <param name="basePath">Base Path</param>
        /// <param name="subPath">Sub Path</param>
        /// <returns>Combined Path</returns>
        public static string Combine (string basePath, string subPath) {
            // Path.Combine drops basePath when subPath is rooted, so one leading slash is removed
            // and "data" with "/a.txt" gives "data/a.txt". Only one slash is removed, so "//a.txt"
            // stays rooted.
            if (subPath.StartsWith ("/"))
                subPath = subPath.Substring (1);
            // Backslashes from either input also become '/', so results look the same on every
            // platform.
            return Path.Combine (basePath, subPath).Replace ("\\", "/");
        }
    }

    /// <summary>
    /// Tuple with 1 item 
    /// </summary>
    /// <typeparam name="T1">Item Type</typeparam>
    public class Tuple<T1> {
        /// <summary>
        /// Item One
        /// </summary>
        public T1 Item1 { get => _item1; }
        /// <summary>
        /// Equals is not overridden, so two tuples holding the same items compare unequal.
        /// </summary>
        private readonly T1 _item1;

        /// <summary>
        /// Tuple with 1 item 
        /// </summary>
        /// <param name="item1">Item Value</param>
        public Tuple (T1 item1) {
            this._item1 = item1;
        }
    }

    /// <summary>
    /// Tuple with 2 items
    /// </summary>
    /// <typeparam name="T1">First Item Type</typeparam>
    /// <typeparam name="T2">Second Item Type</typeparam>
    public class Tuple<T1, T2> {
        /// <summary>
        /// First Item
        /// </summary>
        public T1 Item1 { get => _item1; }
        /// <summary>
        /// Second Item
        /// </summary>
        public T2 Item2 { get => _item2; }
        private readonly T1 _item1;
        private readonly T2 _item2;
        /// <summary>
        /// Tuple with 2 items
        /// </summary>
        /// <param name="item1">First Item Value</param>
        /// <param name="item2">Second Item Value</param>
        public Tuple (T1 item1, T2 item2) {
            this._item1 = item1;
            this._item2 = item2;
        }
    }

}
