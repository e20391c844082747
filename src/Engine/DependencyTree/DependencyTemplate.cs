using System.Collections.Generic;

namespace Engine.DependencyTree
{
    /// <summary>
    /// A named class and property set from the tree XML, from which dependencies of one kind are
    /// made later through DependencyTree.CreateDependency.
    /// </summary>
    public class DependencyTemplate
    {
        public DependencyTemplate(string identifier, string className, Dictionary<string, string> properties)
        {
            Identifier = identifier;
            ClassName = className;
            Properties = properties;
        }

        public string Identifier { get; private set; }
        public string ClassName { get; private set; }
        public Dictionary<string, string> Properties { get; private set; }
    }
}
