using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using IXBERO.Core;
using IXBERO.Storage;
using IXBERO.Core.Utilities;


namespace Engine.DependencyTree
{
    #region Dependency Tree
    /// <summary>
    /// This singleton owns every Dependency, the identifier lookup, the templates and the saved
    /// state for each identifier. Structural changes must happen while the mutation counter is
    /// above zero.
    /// </summary>
    public sealed class DependencyTree : IXBERO.Core.SingletonMonobehaviour<DependencyTree>
    {
        /// <summary>
        /// Lifecycle of the storage.
        /// </summary>
        public StorageLifecycle storageLifecycle = StorageLifecycle.Game;
        /// <summary>
        /// Key to be used to store the state of the dependency tree.
        /// </summary>
        public string storageKey = "DependencyTree";

        /// <summary>
        /// The identifier to be used when creating the root dependency.
        /// </summary>
        public const string RootIdentifier = "root";

        // DATA
        /// <summary>
        /// XML definition of the DependencyTree.
        /// </summary>
        public TextAsset treeXML;

        // STATE
        private int _mutating;
        /// <summary>
        /// This cache exists only during the outermost mutation, from BeginMutating to the matching
        /// EndMutating. CreateDependency dereferences it, so EnsureMutating must pass first.
        /// </summary>
        private Dictionary<string, ConstructorInfo> _dependencyTypeCache;
        /// <summary>
        /// Each identified dependency gets its own sub-dictionary here, keyed by its identifier.
        /// </summary>
        private Dictionary<string, object> _persistentState;
        private DependencyState _treeState;
        private Communicator _communicator;
        private Dependency _root;
        private Dictionary<string, Dependency> _cache;
        private Dictionary<string, DependencyTemplate> _templates;
        public event Dependency.AchievedChangedEventHandler DependencyAchievedChangedEvent;
        public event Dependency.ActiveChangedEventHandler DependencyActiveChangedEvent;
        public event Dependency.RewardClaimedEventHandler DependencyRewardClaimedEvent;

        protected override void Awake()
        {
            base.Awake();
            // A duplicate instance stops here and never builds a tree.
            if (!_isValidNewInstance) { return; }

            _mutating = 0;
            _persistentState = Storage.Get(storageLifecycle).GetDictionary(storageKey);
            _communicator = new CommunicatorInstance(this);
            _cache = new Dictionary<string, Dependency>();
            _templates = new Dictionary<string, DependencyTemplate>();
            _treeState = DependencyState.Created;

            // CreateDependency needs an open mutation and the type cache that only BeginMutating
            // creates, so the root must be built inside this block.
            BeginMutating();
            try
            {
                _root = CreateDependency(RootIdentifier, null);
                // The root is never attached to a parent, so it gets no attach notification and is
                // cached here by hand.
                _cache[_root.Identifier] = _root;

                if (treeXML != null)
                {
                    ParseTreeXML(treeXML.text);
                }
            }
            finally
            {
                // This sits in finally so that a FormatException from the XML still closes the
                // mutation and clears the type cache.
                EndMutating();
            }
        }
        private void Start()
        {
            // The state is set before traversing so that any subtree attached from now on starts
            // as it attaches.
            _treeState = DependencyState.Started;
            Traverse(delegate (Dependency dependency) {
                // Only Created dependencies are started, so ones already started through an attach
                // are not started twice.
                if (dependency.State == DependencyState.Created)
                {
                    dependency.OnStart();
                }
            });
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Any subtree attached after this point is destroyed as soon as it attaches.
            _treeState = DependencyState.Destroyed;

            Traverse(delegate (Dependency dependency) {
                if (dependency.State != DependencyState.Destroyed)
                {
                    dependency.OnDestroy();
                }
            });
        }

        /// <summary>
        /// Root dependency in the dependency tree.
        /// </summary>
        public Dependency Root
        {
            get { return _root; }
        }
        /// <summary>
        /// Gets a Dependency instance in the tree by identifier.
        /// </summary>
        /// <param name="identifier">The Dependency's identifier.</param>
        /// <returns>The Dependency instance represented by identifier, if it exists in the tree.</returns>
        public Dependency this[string identifier]
        {
            get
            {
                if (identifier == null) { throw new ArgumentNullException("identifier"); }

                Dependency dependency;
                if (_cache.TryGetValue(identifier, out dependency))
                {
                    return dependency;
                }
                else
                {
                    // Unlike TryGetDependency, this throws when the identifier is missing.
                    // Anonymous dependencies are never cached, so they cannot be found here.
                    throw new KeyNotFoundException("No dependency with identifier " + identifier + " exists.");
                }
            }
        }
        /// <summary>
        /// Is the dependency tree currently able to be mutated? If not, mutating methods may throw exceptions when called.
        /// </summary>
        public bool IsMutating
        {
            get { return _mutating > 0; }
        }

        /// <summary>
        /// Checks to see if the tree contains a Dependency instance with the given identifier.
        /// </summary>
        /// <param name="identifier">The Dependency identifier.</param>
        /// <returns>True if the tree contains a Dependency with the given identifier, false otherwise.</returns>
        public bool ContainsDependency(string identifier)
        {
            if (identifier == null) { throw new ArgumentNullException("identifier"); }
            return _cache.ContainsKey(identifier);
        }
        /// <summary>
        /// Attempts to retrieve a Dependency instance from the tree by its identifier.
        /// </summary>
        /// <param name="identifier">The Dependency identifier.</param>
        /// <param name="dependency">The variable to be set to the Dependency instance represented by identifier.</param>
        /// <returns>True if the dependency was retrieved, false otherwise.</returns>
        public bool TryGetDependency(string identifier, out Dependency dependency)
        {
            if (identifier == null) { throw new ArgumentNullException("identifier"); }
            return _cache.TryGetValue(identifier, out dependency);
        }

        /// <summary>
        /// Checks to see if the tree contains a dependency template with the given identifier.
        /// </summary>
        /// <param name="identifier">The template identifier.</param>
        /// <returns>True if the tree contains a template with the given identifier, false otherwise.</returns>
        public bool ContainsTemplate(string identifier)
        {
            if (identifier == null) { throw new ArgumentNullException("identifier"); }
            return _templates.ContainsKey(identifier);
        }
        /// <summary>
        /// Gets the dependency template by the given identifier.
        /// </summary>
        /// <param name="identifier">The template identifier.</param>
        /// <returns>The template</returns>
        public DependencyTemplate GetTemplate(string identifier)
        {
            if (identifier == null) { throw new ArgumentNullException("identifier"); }
            // The dictionary throws KeyNotFoundException when the identifier is unknown.
            return _templates[identifier];
        }
        /// <summary>
        /// Attempts to retrieve a template from the tree by its identifier.
        /// </summary>
        /// <param name="identifier">The template identifier.</param>
        /// <param name="template">The variable to be set to the template represented by identifier.</param>
        /// <returns>True if the template was retrieved, false otherwise.</returns>
        public bool TryGetTemplate(string identifier, out DependencyTemplate template)
        {
            if (identifier == null) { throw new ArgumentNullException("identifier"); }
            return _templates.TryGetValue(identifier, out template);
        }

        /// <summary>
        /// Begins the act of mutating the dependency tree. Mutations must occur between calls to BeginMutate() and EndMutate().
        /// </summary>
        public void BeginMutating()
        {
            ++_mutating;
            // Calls nest as a counter, and only the outermost one does work. Here the first Begin
            // builds the type cache and notifies every dependency. For example, Awake takes the
            // counter to 1 and ParseTreeXML takes it to 2, so ParseTreeXML's End only drops it
            // back to 1.
            if (_mutating == 1)
            {
                _dependencyTypeCache = new Dictionary<string, ConstructorInfo>();
                Traverse(delegate (Dependency dependency) {
                    dependency.OnBeginMutating();
                });
            }
        }
        /// <summary>
        /// Ends the act of mutating the dependency tree.
        /// </summary>
        public void EndMutating()
        {
            // The check comes before the decrement, so a value of 1 means this call closes the
            // outermost mutation. OnEndMutating runs while the counter is still 1, and the type
            // cache is dropped afterwards.
            if (_mutating == 1)
            {
                Traverse(delegate (Dependency dependency) {
                    dependency.OnEndMutating();
                });
                _dependencyTypeCache = null;
            }
            --_mutating;
        }

        /// <summary>
        /// Creates a dependency belonging to the tree.
        /// </summary>
        /// <param name="identifier">The identifier of the dependency, if any.</param>
        /// <param name="properties">A dictionary set of properties, if any, to provide to the Dependency.</param>
        /// <returns>A new Dependency instance.</returns>
        /// <remarks>
        /// <para>This constructor assumes the class type Engine.DependencyTree.Dependency.</para>
        /// <para>The class given by className must be a subclass of Dependency, and must implement a constructor
        /// of the signature (string identifier, Dictionary<string, object> persistentState, Dictionary<string, string> properties, Communicator communicator).</para>
        /// </remarks>
        public Dependency CreateDependency(string identifier, Dictionary<string, string> properties)
        {
            return CreateDependency(identifier, properties, null);
        }
        /// <summary>
        /// Creates a dependency belonging to the tree.
        /// </summary>
        /// <param name="identifier">The identifier of the dependency, if any.</param>
        /// <param name="properties">A dictionary set of properties, if any, to provide to the Dependency.</param>
        /// <param name="className">The full class name of the type of dependency to be constructed, including namespace. If null, will default to type Engine.DependencyTree.Dependency.</param>
        /// <returns>A new Dependency instance.</returns>
        /// <remarks>
        /// <para>The class given by className must be a subclass of Dependency, and must implement a constructor
        /// of the signature (string identifier, Dictionary<string, object> persistentState, Dictionary<string, string> properties, Communicator communicator).</para>
        /// </remarks>
        public Dependency CreateDependency(string identifier, Dictionary<string, string> properties, string className)
        {
            // This throws outside a mutation. It also guarantees that _dependencyTypeCache is not
            // null below.
            EnsureMutating();

            if (className == null)
            {
                className = typeof(Dependency).FullName;
            }

            ConstructorInfo constructor;
            if (!_dependencyTypeCache.TryGetValue(className, out constructor))
            {
                System.Type dependencyType = null;
                try
                {
                    // A name without an assembly qualifier resolves only from the calling assembly
                    // or mscorlib.
                    dependencyType = System.Type.GetType(className);
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogError("Exception while trying to resolve type from string '" + className + "': " + e);
                }

                if (dependencyType == null)
                {
                    UnityEngine.Debug.LogError("Could not resolve type from string '" + className + "'. This is probably a big error.");
                    // Failed lookups are not cached, so every later request for the same name is
                    // tried and logged again. Callers must handle null.
                    return null;
                }
                if (!typeof(Dependency).GetCompatibleTypeInfo().IsAssignableFrom(dependencyType.GetCompatibleTypeInfo()))
                {
                    UnityEngine.Debug.LogError("Type '" + className + "' is not a subclass of Dependency. This is probably a big error.");
                    return null;
                }
                var constructorParams = new System.Type[] { typeof(string), typeof(Dictionary<string, object>), typeof(Dictionary<string, string>), typeof(Communicator) };
                constructor = dependencyType.GetConstructor(constructorParams);
                if (constructor == null)
                {
                    UnityEngine.Debug.LogError("Dependency type '" + className + "' does not have a constructor in the form (string, Dictionary<string, object>, Dictionary<string, string>, DependencyTree.Communicator). Defaulting to type Dependency, but this is probably a big error.");
                    // The fallback constructor is cached under className. Later requests for that
                    // name get a plain Dependency without another log.
                    constructor = typeof(Dependency).GetConstructor(constructorParams);
                }

                _dependencyTypeCache[className] = constructor;
            }

            // Arguments follow the order of constructorParams. An anonymous dependency gets null
            // persistent state.
            var constructorArgs = new object[] { identifier, GetDependencyPersistentState(identifier), properties, _communicator };
            return (Dependency)constructor.Invoke(constructorArgs);
        }

        /// <summary>
        /// Traverse all the dependencies in the tree and call the given method for each.
        /// </summary>
        /// <param name="traverser">The delegated method to be called on each dependency.</param>
        public void Traverse(Dependency.Traverser traverser)
        {
            // Before Awake has built the root, this does nothing.
            if (_root != null)
            {
                _root.Traverse(traverser);
            }
        }

        private void OnSubTreeAttached(Dependency parent, Dependency child)
        {
            EnsureMutating();
            // This throws if any identifier in the attached subtree is already in the cache.
            AddToCache(child);

            // This brings the new subtree to the tree's own lifecycle state. It is destroyed if
            // the tree is destroyed, started if the tree has started, and left Created before
            // Start.
            if (_treeState == DependencyState.Destroyed)
            {
                child.Traverse(delegate (Dependency dependency) {
                    if (dependency.State != DependencyState.Destroyed)
                    {
                        dependency.OnDestroy();
                    }
                });
            }
            else if (_treeState == DependencyState.Started)
            {
                child.Traverse(delegate (Dependency dependency) {
                    if (dependency.State == DependencyState.Created)
                    {
                        dependency.OnStart();
                    }
                });
            }
        }
        private void OnSubTreeDetached(Dependency parent, Dependency child)
        {
            EnsureMutating();
            // This frees the identifiers of the whole detached subtree so they can be used again.
            RemoveFromCache(child);
        }
        private void OnSubTreeAchievedChanged(Dependency subTree, bool achieved)
        {
            FireDependencyAchievedChangedEvent(subTree, achieved);
        }
        private void OnDependencyActiveChanged(Dependency dependency, bool active)
        {
            FireDependencyActiveChangedEvent(dependency, active);
        }
        private void OnDependencyRewardClaimed(Dependency dependency, bool claimed)
        {
            FireDependencyRewardClaimedEvent(dependency, claimed);
        }

        private void FireDependencyAchievedChangedEvent(Dependency dependency, bool achieved)
        {
            // The null check is needed because invoking an event with no subscribers would throw.
            if (DependencyAchievedChangedEvent != null)
            {
                DependencyAchievedChangedEvent(dependency, achieved);
            }
        }
        private void FireDependencyActiveChangedEvent(Dependency dependency, bool active)
        {
            if (DependencyActiveChangedEvent != null)
            {
                DependencyActiveChangedEvent(dependency, active);
            }
        }
        private void FireDependencyRewardClaimedEvent(Dependency dependency, bool claimed)
        {
            if (DependencyRewardClaimedEvent != null)
            {
                DependencyRewardClaimedEvent(dependency, claimed);
            }
        }

        private Dictionary<string, object> GetDependencyPersistentState(string identifier)
        {
            // Anonymous dependencies get no saved state.
            if (identifier == null) { return null; }
            object state;
            // A stored value that is not a dictionary is replaced below by a fresh, empty one.
            if (_persistentState.TryGetValue(identifier, out state) && state is Dictionary<string, object>)
            {
                return (Dictionary<string, object>)state;
            }
            else
            {
                Dictionary<string, object> dependencyState = new Dictionary<string, object>();
                // The new dictionary is stored in the shared one, so what the dependency writes
                // into it ends up in the storage dictionary for storageKey.
                _persistentState[identifier] = dependencyState;
                return dependencyState;
            }
        }
        private void EnsureMutating()
        {
            if (_mutating <= 0) { throw new System.InvalidOperationException("Can't mutate DependencyTree outside of calls to BeginMutate() and EndMutate()."); }
        }

        private void ParseTreeXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // Prevents resolution of external DTDs during XML parsing.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            // The root element must be the document's last node. Anything after it, such as a
            // trailing comment, fails the name check.
            XmlNode rootNode = doc.LastChild;
            if (rootNode.Name != "dependency-tree")
            {
                throw new FormatException("Missing root <dependency-tree> node.");
            }
            // This runs inside Awake's mutation, so this Begin/End pair only moves the counter
            // between 1 and 2.
            BeginMutating();
            try
            {
                // Shortcuts are read in the same single pass. A shortcut therefore applies only to
                // dependency and template nodes that come after it, and redefining a name
                // overrides it from that point on.
                var classShortcuts = new Dictionary<string, string>();
                // Nodes with any other name are ignored.
                foreach (XmlNode node in rootNode)
                {
                    if (node.Name == "class-shortcut")
                    {
                        string name = null;
                        var nameAtt = node.Attributes["name"];
                        if (nameAtt != null)
                        {
                            name = nameAtt.Value;
                            if (name.Length == 0) { name = null; }
                        }
                        if (name == null)
                        {
                            throw new FormatException("Class-shortcut node is missing a 'name' attribute.");
                        }

                        string className = node.InnerText;
                        if (string.IsNullOrEmpty(className))
                        {
                            throw new FormatException("Class-shortcut node is missing a class name as its InnerText.");
                        }

                        classShortcuts[name] = className;
                    }
                    else if (node.Name == "dependency")
                    {
                        ParseDependencyXmlNode(_root, node, classShortcuts);
                    }
                    else if (node.Name == "template")
                    {
                        ParseTemplateXmlNode(_root, node, classShortcuts);
                    }
                }
            }
            finally
            {
                EndMutating();
            }
        }
        private void ParseDependencyXmlNode(Dependency parent, XmlNode node, Dictionary<string, string> classShortcuts)
        {
            XmlAttribute att;
            string id = null;
            att = node.Attributes["id"];
            if (att != null)
            {
                id = att.Value;
                // An empty or missing id gives an anonymous dependency. It is not cached, has no
                // saved state and cannot be looked up by identifier.
                if (id.Length == 0) { id = null; }
            }

            string className = null;
            att = node.Attributes["class"];
            if (att != null)
            {
                className = att.Value;
                if (className.Length == 0) { className = null; }
            }
            // A class name that is not a shortcut is used as a full type name.
            if (className != null && classShortcuts.ContainsKey(className))
            {
                className = classShortcuts[className];
            }
            

            Dictionary<string, string> properties = null;
            List<XmlNode> childNodes = null;
            List<XmlNode> templateNodes = null;
            // Child nodes are only collected here. They are parsed after this dependency exists,
            // because they need it as their parent.
            foreach (XmlNode child in node)
            {
                if (child.Name == "property")
                {
                    // This stays null when there are no property nodes, so a dependency can
                    // receive null properties.
                    if (properties == null) { properties = new Dictionary<string, string>(); }
                    KeyValuePair<string, string> property = ParsePropertyXmlNode(child);
                    if (properties.ContainsKey(property.Key))
                    {
                        throw new FormatException("Dependency '" + id + "' contains a duplicate property '" + property.Key + "'.");
                    }
                    properties[property.Key] = property.Value;
                }
                else if (child.Name == "dependency")
                {
                    if (childNodes == null) { childNodes = new List<XmlNode>(); }
                    childNodes.Add(child);
                }
                else if (child.Name == "template")
                {
                    if (templateNodes == null) { templateNodes = new List<XmlNode>(); }
                    templateNodes.Add(child);
                }
            }
            Dependency dependency = CreateDependency(id, properties, className);
            // If the type could not be created, the node's whole subtree, including its children
            // and templates, is skipped.
            if (dependency != null)
            {
                parent.AddChild(dependency);
                if (childNodes != null)
                {
                    foreach (XmlNode childNode in childNodes)
                    {
                        ParseDependencyXmlNode(dependency, childNode, classShortcuts);
                    }
                }
                if (templateNodes != null)
                {
                    foreach (XmlNode templateNode in templateNodes)
                    {
                        ParseTemplateXmlNode(dependency, templateNode, classShortcuts);
                    }
                }
            }
        }
        private void ParseTemplateXmlNode(Dependency parent, XmlNode node, Dictionary<string, string> classShortcuts)
        {
            XmlAttribute att;
            string id = null;
            att = node.Attributes["id"];
            if (att != null)
            {
                id = att.Value;
                if (id.Length == 0) { id = null; }
            }
            if (id == null)
            {
                throw new FormatException("Template node is missing an 'id' attribute.");
            }
            // Template identifiers are global. A template nested under any dependency clashes with
            // a template of the same id anywhere else in the tree.
            if (_templates.ContainsKey(id))
            {
                throw new FormatException("A template with identifier '" + id + "' already exists.");
            }

            string className = null;
            att = node.Attributes["class"];
            if (att != null)
            {
                className = att.Value;
                if (className.Length == 0) { className = null; }
            }
            if (className != null && classShortcuts.ContainsKey(className))
            {
                className = classShortcuts[className];
            }


            // Unlike a dependency, a template always gets a non-null dictionary, which may be
            // empty.
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (XmlNode child in node)
            {
                if (child.Name == "property")
                {
                    KeyValuePair<string, string> property = ParsePropertyXmlNode(child);
                    if (properties.ContainsKey(property.Key))
                    {
                        throw new FormatException("Template '" + id + "' contains a duplicate property '" + property.Key + "'.");
                    }
                    properties[property.Key] = property.Value;
                }
                else if (child.Name == "dependency" || child.Name == "template")
                {
                    throw new FormatException("Dependencies and templates cannot be nested within a template.");
                }
            }
            DependencyTemplate template = new DependencyTemplate(id, className, properties);
            _templates[template.Identifier] = template;
        }
        private KeyValuePair<string, string> ParsePropertyXmlNode(XmlNode node)
        {
            string name = null;
            XmlAttribute nameAtt = node.Attributes["name"];
            if (nameAtt != null)
            {
                name = nameAtt.Value;
                if (name.Length == 0) { name = null; }
            }
            if (name == null)
            {
                throw new FormatException("Property node is missing a 'name' attribute.");
            }
            // The value is the node's InnerText, which may be empty. Only the name is required.
            return new KeyValuePair<string, string>(name, node.InnerText);
        }

        private void AddToCache(Dependency dep)
        {
            if (dep.Identifier != null)
            {
                // The check runs before inserting so an existing entry is never overwritten.
                // Anonymous nodes are skipped, but their children are still cached.
                if (_cache.ContainsKey(dep.Identifier))
                {
                    throw new System.ArgumentException("A dependency with identifier '" + dep.Identifier + "' already exists.", "dep");
                }
                _cache[dep.Identifier] = dep;
            }
            foreach (Dependency child in dep.Children)
            {
                AddToCache(child);
            }
        }
        private void RemoveFromCache(Dependency dep)
        {
            if (dep.Identifier != null)
            {
                _cache.Remove(dep.Identifier);
            }
            foreach (Dependency child in dep.Children)
            {
                RemoveFromCache(child);
            }
        }

        /// <summary>
        /// Simple wrapper object exposing "friend-like" methods that are only to be used
        /// from Dependency objects. Given that we can't friend classes in C# just declare
        /// it private to the DependencyTree and implement the interface privately.
        /// </summary>
        public interface Communicator
        {
            DependencyTree Tree { get; }

            void NotifySubTreeAttached(Dependency parent, Dependency child);
            void NotifySubTreeDetached(Dependency parent, Dependency child);
            void NotifySubTreeAchievedChanged(Dependency subTree, bool achieved);
            void NotifyActiveChanged(Dependency dependency, bool active);
            void NotifyRewardClaimed(Dependency dependency, bool claimed);
        }
        private class CommunicatorInstance : Communicator
        {
            private DependencyTree _tree;
            public CommunicatorInstance(DependencyTree tree)
            {
                // Awake assigns _communicator only after this constructor returns. The first
                // instance passes this check, and any second one for the same tree throws.
                if (tree._communicator != null)
                {
                    throw new InvalidOperationException("The specified tree already has a communicator.");
                }
                _tree = tree;
            }

            public DependencyTree Tree
            {
                get { return _tree; }
            }

            public void NotifySubTreeAttached(Dependency parent, Dependency child)
            {
                _tree.OnSubTreeAttached(parent, child);
            }
            public void NotifySubTreeDetached(Dependency parent, Dependency child)
            {
                _tree.OnSubTreeDetached(parent, child);
            }
            public void NotifySubTreeAchievedChanged(Dependency subTree, bool achieved)
            {
                _tree.OnSubTreeAchievedChanged(subTree, achieved);
            }
            public void NotifyActiveChanged(Dependency dependency, bool active)
            {
                _tree.OnDependencyActiveChanged(dependency, active);
            }
            public void NotifyRewardClaimed(Dependency dependency, bool claimed)
            {
                _tree.OnDependencyRewardClaimed(dependency, claimed);
            }
        }
    }
    #endregion

    #region Game State Dependencies
    public class GameStateDependency : AbstractStateDependency<CIGGameState>
    {
        /// <summary>
        /// CreateDependency looks up exactly this constructor signature by reflection. If the
        /// signature changes, this class falls back to a plain Dependency.
        /// </summary>
        public GameStateDependency(string identifier, Dictionary<string, object> persistentState, Dictionary<string, string> properties, DependencyTree.Communicator communicator)
            : base(identifier, persistentState, properties, communicator)
        {
        }

        protected override CIGGameState GetState()
        {
            return CIGGameState.InstanceIfAvailable;
        }
    }
    public class GameStatsDependency : AbstractStateDependency<CIGGameStats>
    {
        /// <summary>
        /// This constructor has the same reflection requirement as GameStateDependency.
        /// </summary>
        public GameStatsDependency(string identifier, Dictionary<string, object> persistentState, Dictionary<string, string> properties, DependencyTree.Communicator communicator)
            : base(identifier, persistentState, properties, communicator)
        {
        }

        protected override CIGGameStats GetState()
        {
            return CIGGameStats.InstanceIfAvailable;
        }
    }
    #endregion

}
