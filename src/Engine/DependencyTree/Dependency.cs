using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Engine.DependencyTree
{
    /// <summary>
    /// A node of the DependencyTree. It is achieved when its own condition holds and all its
    /// children are achieved; a plain Dependency has no condition of its own. The achieved flag
    /// is kept in the node's persistent state, so a change is reported to the tree once and not
    /// again after a restart.
    /// </summary>
    public class Dependency
    {
        public delegate void Traverser(Dependency dependency);
        public delegate void AchievedChangedEventHandler(Dependency dependency, bool achieved);
        public delegate void ActiveChangedEventHandler(Dependency dependency, bool active);
        public delegate void RewardClaimedEventHandler(Dependency dependency, bool claimed);

        /// <summary>
        /// A target no count reaches; the state dependencies use it to mark an unset max or eq.
        /// </summary>
        public const int AllChildrenAchieved = int.MaxValue;
        public const string ValueModifierPropertyName = "value-modifier";
        private const string AchievedKey = "achieved";

        private readonly string _identifier;
        private readonly Dictionary<string, object> _persistentState;
        private readonly Dictionary<string, string> _properties;
        private readonly DependencyTree.Communicator _communicator;
        private readonly List<Dependency> _children = new List<Dependency>();
        private Dependency _parent;
        private bool _internallyAchieved = true;
        private bool _hasOwnCondition;
        private bool _achieved;

        public event Action<Dependency, int> ProgressValueChangedEvent;

        public Dependency(string identifier, Dictionary<string, object> persistentState, Dictionary<string, string> properties, DependencyTree.Communicator communicator)
        {
            _identifier = identifier;
            _persistentState = persistentState;
            _properties = properties;
            _communicator = communicator;
            State = DependencyState.Created;

            object achieved;
            _achieved = persistentState != null && persistentState.TryGetValue(AchievedKey, out achieved) && achieved is bool && (bool)achieved;
        }

        public string Identifier
        {
            get { return _identifier; }
        }

        public DependencyState State { get; private set; }

        public Dependency Parent
        {
            get { return _parent; }
        }

        public ReadOnlyCollection<Dependency> Children
        {
            get { return _children.AsReadOnly(); }
        }

        public bool Achieved
        {
            get { return _achieved; }
        }

        public virtual string[] TitleArguments
        {
            get { return new string[0]; }
        }

        /// <summary>
        /// For a plain Dependency, the number of its achieved children out of all of them.
        /// </summary>
        public virtual int ProgressValue
        {
            get { return _children.Count(child => child.Achieved); }
        }

        public virtual int ProgressMaximumValue
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// Divides the targets shown in titles, e.g. 1000 to show thousands; 1 when not set.
        /// </summary>
        protected float ValueModifier
        {
            get
            {
                string modifier = GetProperty(ValueModifierPropertyName);
                return modifier.Length > 0 ? float.Parse(modifier, CultureInfo.InvariantCulture) : 1f;
            }
        }

        /// <summary>
        /// Returns the property's text, or an empty string when it is not set.
        /// </summary>
        public string GetProperty(string name)
        {
            string value;
            return _properties != null && _properties.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>
        /// The tree is told first, so a child whose identifier is taken is not attached; the
        /// tree then brings the child to its own lifecycle state.
        /// </summary>
        public void AddChild(Dependency child)
        {
            if (child._parent != null)
            {
                throw new InvalidOperationException("Dependency '" + child.Identifier + "' already has a parent.");
            }
            _communicator.NotifySubTreeAttached(this, child);
            _children.Add(child);
            child._parent = this;
            UpdateAchieved();
        }

        /// <summary>
        /// Calls the traverser on this dependency, then on its children's subtrees in order.
        /// </summary>
        public void Traverse(Traverser traverser)
        {
            traverser(this);
            foreach (Dependency child in _children.ToList())
            {
                child.Traverse(traverser);
            }
        }

        /// <summary>
        /// A dependency with a condition of its own (one that sets it) is evaluated when its
        /// subclass has checked the condition; until then it keeps the flag it was saved with.
        /// </summary>
        public virtual void OnStart()
        {
            State = DependencyState.Started;
            if (!_hasOwnCondition)
            {
                UpdateAchieved();
            }
        }

        public virtual void OnDestroy()
        {
            State = DependencyState.Destroyed;
        }

        public virtual void OnBeginMutating()
        {
        }

        public virtual void OnEndMutating()
        {
        }

        protected virtual void OnReset()
        {
        }

        protected void SetInternallyAchieved(bool achieved)
        {
            _internallyAchieved = achieved;
            _hasOwnCondition = true;
            UpdateAchieved();
        }

        protected void FireProgressValueChangedEvent(int progress)
        {
            if (ProgressValueChangedEvent != null)
            {
                ProgressValueChangedEvent(this, progress);
            }
        }

        /// <summary>
        /// Only a started dependency evaluates. A change is stored, reported to the tree and passed
        /// up to the parent.
        /// </summary>
        private void UpdateAchieved()
        {
            if (State != DependencyState.Started)
            {
                return;
            }
            bool achieved = _internallyAchieved && _children.All(child => child.Achieved);
            if (achieved == _achieved)
            {
                return;
            }
            _achieved = achieved;
            if (_persistentState != null)
            {
                _persistentState[AchievedKey] = achieved;
            }
            _communicator.NotifySubTreeAchievedChanged(this, achieved);
            if (_parent != null)
            {
                _parent.UpdateAchieved();
            }
        }
    }
}
