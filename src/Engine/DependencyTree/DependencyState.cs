namespace Engine.DependencyTree
{
    /// <summary>
    /// Lifecycle of a Dependency, which follows the tree's: created while the tree is built,
    /// started with the tree's Start, destroyed with the tree.
    /// </summary>
    public enum DependencyState
    {
        Created,
        Started,
        Destroyed
    }
}
