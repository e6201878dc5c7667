/*
 * Builds a tree of path components matched by name regardless of case, where each node counts how
 * often it was added and may hold a payload. Adding a sequence walks down from a node. At each
 * step it reuses a matching child and bumps its count, or creates and links a new one. The payload
 * is stored on the last node. PathComponents follows parent links up to the root to rebuild the
 * path, skipping nodes whose name is null or empty.
 */
using static WelmeVio.Traverser.Path;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace WelmeVio.Restore.HyperV {
    internal class ComponentTreeNode<T> {
        private ComponentTreeNode<T> _parent;
        private Component _component;
        private int _refCount;
        private T _payload;
        private List<ComponentTreeNode<T>> _children;
        private ReadOnlyCollection<ComponentTreeNode<T>> _readOnlyChildren;

        /// <summary>
        /// A default node has an empty-named component and a count of zero, so it can act as a root
        /// that PathComponents leaves out of the path.
        /// </summary>
        public ComponentTreeNode() {
            _children = new List<ComponentTreeNode<T>>();

            // The read-only wrapper is a view over _children, so children added later show through
            // Children.
            _readOnlyChildren = _children.AsReadOnly();
            _component = new Component(string.Empty);
            _refCount = 0;
        }

        public ComponentTreeNode(Component component) : this() {
            _component = component;
            // A node built for a real component starts at one reference, since creating it is its
            // first use.
            _refCount = (_component == null) ? 0 : 1;
        }

        public ComponentTreeNode(IEnumerable<Component> components, T payload) : this() {
            // do not put check for null on Component see usage of _component field in ComponentTreeNode class

            _component = components.FirstOrDefault();
            // The payload stays on this node only when the rest yields no child: for ["a"] it
            // lands here, while for ["a","b"] it goes to child "b".
            if (Add(components.Skip(1), payload) == null) {
                _payload = payload;
            }
        }

        public ComponentTreeNode<T> Parent {
            get { return _parent; }
        }

        public Component Component {
            get { return _component; }

            set { _component = value; }
        }

        public int RefCount {
            get { return _refCount; }
        }

        public T Payload {
            get { return _payload; }
            set { _payload = value; }
        }

        public IEnumerable<Component> PathComponents {
            get {
                List<Component> components = new List<Component>();

                for (ComponentTreeNode<T> node = this; node != null; node = node.Parent) {
                    if (!WelmeVio.Text.StringHelper.IsNullOrEmpty(node.Component.Name)) {
                        components.Insert(0, node.Component);
                    }
                }

                return components;
            }
        }

        public IEnumerable<ComponentTreeNode<T>> Children { get { return _readOnlyChildren; } }

        public ComponentTreeNode<T> Add(Component component) {
            // The match uses the current culture and ignores case, so "Disk" and "disk" share one
            // node.
            ComponentTreeNode<T> child = _children.FirstOrDefault(node => string.Equals(node.Component.Name, component.Name, StringComparison.CurrentCultureIgnoreCase));

            if (child != null) {
                child.AddRef();
            } else {
                child = new ComponentTreeNode<T>(component);

                _children.Add(child);
                child._parent = this;
            }

            return child;
        }

        public ComponentTreeNode<T> Add(IEnumerable<Component> components, T payload) {
            Component component = components.FirstOrDefault();

            ComponentTreeNode<T> child = null;

            // Only the first component's name is checked, so a null or empty first name adds
            // nothing and returns null.
            if (component != null && !WelmeVio.Text.StringHelper.IsNullOrEmpty(component.Name)) {
                child = Add(component);

                ComponentTreeNode<T> node = child;

                foreach (Component subComponent in components.Skip(1)) {
                    node = node.Add(subComponent);
                }

                if (node != null) {
                    node._payload = payload;
                }
            }

            return child;
        }

        public int AddRef() {
            // The increment is atomic and returns the new count.
            return Interlocked.Increment(ref _refCount);
        }
    }
}
