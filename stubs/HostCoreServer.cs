// Stand-in for the Host Core Server's data model (torneTec.HostCoreServer): consistent nodes and
// values, their working copies, range checks, commit, proxy managers and the assembly loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using torneTec.Common.MessageHandler;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.HostCoreServer.DataModelActions;

namespace torneTec.HostCoreServer
{
    public enum CheckResultCode
    {
        Ok,
        OkWithWarnings,
        Failed
    }

    public class CheckResult
    {
        public CheckResult(CheckResultCode code, IMessage message)
        {
            Code = code;
            Message = message;
        }

        public CheckResultCode Code { get; private set; }
        public IMessage Message { get; private set; }
    }

    /// <summary>
    /// The check message of a value outside its range (or a warning the data model gives).
    /// </summary>
    public class CheckMessage : BaseMessage
    {
        public CheckMessage(Severity severity, int code, string path, object value, object detail)
            : base(severity)
        {
            ModuleName = "Data Model";
            MainModuleNumber = 100;
            SubModuleNumber = 1;
            MessageCode = code;
            AddParameter(path);
            AddParameter(value);
            AddParameter(detail);
        }
    }

    /// <summary>Tells whether a value lies in the range.</summary>
    public interface IRange
    {
        bool Contains(object value);
    }

    public interface IWorkingElement
    {
        string Name { get; }
        bool Enabled { get; }
        CheckResultCode Check();
        CheckResultCode ForcedCheck();
        IEnumerable<CheckResult> LastCheckResult { get; }
        void SimpleCommit();
        void MetaCommit();
    }

    public interface IWorkingNode : IWorkingElement, IEnumerable<IWorkingElement>
    {
        int Count { get; }
        IEnumerable<string> Names { get; }
        bool TryGetElement(string path, out IWorkingElement element);
        bool TryGetNode(string name, out IWorkingNode node);
        bool TryGetValue(string name, out IWorkingValue value);
        IWorkingValue GetValue(string name);
    }

    public interface IWorkingValue : IWorkingElement
    {
        object Value { get; set; }
        string Unit { get; }
        bool ReadOnly { get; }
        IRange Range { get; }
        IDictionary<string, object> Tags { get; }
        IWorkingElement Parent { get; }
        IConsistentElement ConsistentElement { get; }
        string GetPath(object relativeTo);
    }

    public interface IConsistentElement
    {
        IWorkingElement CreateWorking();
    }

    public interface IConsistentValue : IConsistentElement
    {
        event EventHandler<ActionEventArgs> ActionEvent;
    }

    /// <summary>
    /// A node or value of the consistent data model: the state the host holds.
    /// </summary>
    public abstract class ConsistentElement : IConsistentElement
    {
        protected ConsistentElement(string name)
        {
            Name = name;
            Enabled = true;
        }

        public string Name { get; private set; }
        public bool Enabled { get; set; }
        public ConsistentNode Parent { get; internal set; }

        /// <summary>A working copy of this element and everything below it.</summary>
        public IWorkingElement CreateWorking()
        {
            return CreateWorking(null, new WorkingTree());
        }

        internal abstract WorkingElement CreateWorking(WorkingNode parent, WorkingTree tree);

        public override string ToString()
        {
            return Name;
        }
    }

    public class ConsistentNode : ConsistentElement
    {
        private readonly List<ConsistentElement> children = new List<ConsistentElement>();

        public ConsistentNode(string name)
            : base(name)
        {
        }

        public IList<ConsistentElement> Children
        {
            get { return children.AsReadOnly(); }
        }

        public void Add(ConsistentElement child)
        {
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>Finds an element by a backslash path relative to this node.</summary>
        public ConsistentElement Find(string path)
        {
            return DataModelPath.Follow<ConsistentElement>(this, path, delegate(ConsistentElement element, string name)
            {
                ConsistentNode node = element as ConsistentNode;
                return node == null ? null : node.children.Find(delegate(ConsistentElement c) { return c.Name == name; });
            });
        }

        internal override WorkingElement CreateWorking(WorkingNode parent, WorkingTree tree)
        {
            WorkingNode node = new WorkingNode(this, parent, tree);
            foreach (ConsistentElement child in children)
            {
                node.Children.Add(child.CreateWorking(node, tree));
            }
            return node;
        }
    }

    public class ConsistentValue : ConsistentElement, IConsistentValue
    {
        private readonly List<EventHandler<ActionEventArgs>> handlers = new List<EventHandler<ActionEventArgs>>();
        private readonly List<WorkingValue> workingCopies = new List<WorkingValue>();
        private object value;
        private bool readOnly;
        private IRange range;
        private object monitoringValue;

        public ConsistentValue(string name, object value)
            : base(name)
        {
            this.value = value;
        }

        /// <summary>
        /// Raised for value, read-only, range and monitoring changes, each only to the handlers
        /// whose ActionAttribute names the target of the change.
        /// </summary>
        public event EventHandler<ActionEventArgs> ActionEvent
        {
            add { lock (handlers) { handlers.Add(value); } }
            remove { lock (handlers) { handlers.Remove(value); } }
        }

        public int HandlerCount
        {
            get { lock (handlers) { return handlers.Count; } }
        }

        public string Unit { get; set; }

        /// <summary>
        /// The value. Set by the host, it also reaches the working copies that hold the old value
        /// (those without a pending edit) and raises ActionEvent with this value as sender.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                object old = this.value;
                this.value = value;
                foreach (WorkingValue copy in workingCopies.ToArray())
                {
                    if (Equals(copy.Value, old))
                    {
                        copy.SetValueSilently(WorkingValue.Copy(value));
                    }
                }
                Raise(this, new ValueChangedActionEventArgs(old, value));
            }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                Raise(this, new ReadOnlyWriteActionEventArgs(value));
            }
        }

        public IRange Range
        {
            get { return range; }
            set
            {
                range = value;
                Raise(this, new RangeChangedActionEventArgs());
            }
        }

        /// <summary>The live value a running application reports for this value.</summary>
        public object MonitoringValue
        {
            get { return monitoringValue; }
            set
            {
                object old = monitoringValue;
                monitoringValue = value;
                Raise(this, new ValueSetActionEventArgs(old, value));
            }
        }

        /// <summary>True while a commit writes a working copy's value into this value.</summary>
        public bool Committing { get; private set; }

        internal void Commit(object newValue)
        {
            object old = value;
            value = newValue;
            Committing = true;
            try
            {
                Raise(this, new ValueChangedActionEventArgs(old, newValue));
            }
            finally
            {
                Committing = false;
            }
        }

        internal void Raise(object sender, ActionEventArgs args)
        {
            EventHandler<ActionEventArgs>[] current;
            lock (handlers)
            {
                current = handlers.ToArray();
            }
            foreach (EventHandler<ActionEventArgs> handler in current)
            {
                foreach (Delegate single in handler.GetInvocationList())
                {
                    foreach (ActionAttribute attribute in single.Method.GetCustomAttributes(typeof(ActionAttribute), true))
                    {
                        if (attribute.Target == args.Target)
                        {
                            ((EventHandler<ActionEventArgs>)single)(sender, args);
                            break;
                        }
                    }
                }
            }
        }

        internal override WorkingElement CreateWorking(WorkingNode parent, WorkingTree tree)
        {
            WorkingValue copy = new WorkingValue(this, parent, tree);
            workingCopies.Add(copy);
            return copy;
        }
    }

    internal static class DataModelPath
    {
        /// <summary>Follows a backslash path from an element, child by child; "." stays.</summary>
        public static T Follow<T>(T start, string path, Func<T, string, T> child) where T : class
        {
            T current = start;
            foreach (string name in path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (name != "." && current != null)
                {
                    current = child(current, name);
                }
            }
            return current;
        }
    }

    internal class WorkingTree
    {
        public readonly Guid Guid = Guid.NewGuid();
        public WorkingElement Root;
    }

    /// <summary>
    /// The base of a working copy: what a configuration edits before it is committed.
    /// </summary>
    public abstract class WorkingElement : IWorkingElement
    {
        private readonly ConsistentElement consistent;
        private readonly WorkingTree tree;
        private readonly WorkingNode parent;
        private List<CheckResult> lastCheckResult = new List<CheckResult>();

        internal WorkingElement(ConsistentElement consistent, WorkingNode parent, WorkingTree tree)
        {
            this.consistent = consistent;
            this.parent = parent;
            this.tree = tree;
            if (tree.Root == null)
            {
                tree.Root = this;
            }
        }

        public string Name
        {
            get { return consistent.Name; }
        }

        /// <summary>Enabled when the element and all its parents are.</summary>
        public bool Enabled
        {
            get { return consistent.Enabled && (parent == null || parent.Enabled); }
        }

        public IWorkingElement Parent
        {
            get { return parent; }
        }

        public IConsistentElement ConsistentElement
        {
            get { return consistent; }
        }

        /// <summary>The root of this working copy, which manages it.</summary>
        public object Manager
        {
            get { return tree.Root; }
        }

        public Guid Guid
        {
            get { return tree.Guid; }
        }

        public IEnumerable<CheckResult> LastCheckResult
        {
            get { return lastCheckResult; }
        }

        /// <summary>
        /// The backslash path from the copy's root (its name included), or relative to the given
        /// element.
        /// </summary>
        public string GetPath(object relativeTo)
        {
            if (relativeTo == this)
            {
                return string.Empty;
            }
            if (parent == null || parent == relativeTo)
            {
                return parent == null && relativeTo != null ? null : Name;
            }
            string parentPath = parent.GetPath(relativeTo);
            return parentPath == null ? null : parentPath + "\\" + Name;
        }

        public CheckResultCode Check()
        {
            return RunCheck(false);
        }

        /// <summary>Checks disabled elements as strictly as enabled ones.</summary>
        public CheckResultCode ForcedCheck()
        {
            return RunCheck(true);
        }

        private CheckResultCode RunCheck(bool forced)
        {
            lastCheckResult = new List<CheckResult>();
            CollectCheckResults(lastCheckResult, forced);
            CheckResultCode code = CheckResultCode.Ok;
            foreach (CheckResult result in lastCheckResult)
            {
                code = result.Code > code ? result.Code : code;
            }
            return code;
        }

        internal abstract void CollectCheckResults(List<CheckResult> results, bool forced);

        public abstract void SimpleCommit();

        public void MetaCommit()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class WorkingNode : WorkingElement, IWorkingNode
    {
        private readonly List<WorkingElement> children = new List<WorkingElement>();

        internal WorkingNode(ConsistentNode consistent, WorkingNode parent, WorkingTree tree)
            : base(consistent, parent, tree)
        {
        }

        internal List<WorkingElement> Children
        {
            get { return children; }
        }

        public int Count
        {
            get { return children.Count; }
        }

        public IEnumerable<string> Names
        {
            get { return children.ConvertAll(delegate(WorkingElement c) { return c.Name; }); }
        }

        /// <summary>Finds an element by a backslash path relative to this node.</summary>
        public bool TryGetElement(string path, out IWorkingElement element)
        {
            element = DataModelPath.Follow<WorkingElement>(this, path, delegate(WorkingElement current, string name)
            {
                WorkingNode node = current as WorkingNode;
                return node == null ? null : node.children.Find(delegate(WorkingElement c) { return c.Name == name; });
            });
            return element != null;
        }

        public bool TryGetNode(string name, out IWorkingNode node)
        {
            node = children.Find(delegate(WorkingElement c) { return c.Name == name; }) as IWorkingNode;
            return node != null;
        }

        public bool TryGetValue(string name, out IWorkingValue value)
        {
            value = children.Find(delegate(WorkingElement c) { return c.Name == name; }) as IWorkingValue;
            return value != null;
        }

        public IWorkingValue GetValue(string name)
        {
            IWorkingValue value;
            if (!TryGetValue(name, out value))
            {
                throw new KeyNotFoundException("No value '" + name + "' in " + GetPath(null));
            }
            return value;
        }

        public IEnumerator<IWorkingElement> GetEnumerator()
        {
            foreach (WorkingElement child in children)
            {
                yield return child;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void CollectCheckResults(List<CheckResult> results, bool forced)
        {
            foreach (WorkingElement child in children)
            {
                child.CollectCheckResults(results, forced);
            }
        }

        public override void SimpleCommit()
        {
            foreach (WorkingElement child in children)
            {
                child.SimpleCommit();
            }
        }
    }

    public class WorkingValue : WorkingElement, IWorkingValue
    {
        private readonly ConsistentValue consistent;
        private readonly Dictionary<string, object> tags = new Dictionary<string, object>();
        private object value;

        internal WorkingValue(ConsistentValue consistent, WorkingNode parent, WorkingTree tree)
            : base(consistent, parent, tree)
        {
            this.consistent = consistent;
            value = Copy(consistent.Value);
        }

        /// <summary>
        /// The edited value; a text is converted to the value's type where it can be. Setting it
        /// raises the consistent value's ActionEvent with this working value as sender.
        /// </summary>
        public object Value
        {
            get { return value; }
            set
            {
                object old = this.value;
                this.value = ConvertText(value, consistent.Value);
                consistent.Raise(this, new ValueChangedActionEventArgs(old, this.value));
            }
        }

        public string Unit
        {
            get { return consistent.Unit; }
        }

        public bool ReadOnly
        {
            get { return consistent.ReadOnly; }
        }

        public IRange Range
        {
            get { return consistent.Range; }
        }

        public IDictionary<string, object> Tags
        {
            get { return tags; }
        }

        internal void SetValueSilently(object newValue)
        {
            value = newValue;
        }

        /// <summary>
        /// A value of another type than the consistent one, or outside its range, fails; a
        /// disabled value only gives a warning unless the check is forced.
        /// </summary>
        internal override void CollectCheckResults(List<CheckResult> results, bool forced)
        {
            object detail = null;
            if (value != null && consistent.Value != null && value.GetType() != consistent.Value.GetType())
            {
                detail = "not a " + consistent.Value.GetType().Name;
            }
            else if (Range != null && !Range.Contains(value))
            {
                detail = Range;
            }
            if (detail != null)
            {
                bool failed = Enabled || forced;
                results.Add(new CheckResult(failed ? CheckResultCode.Failed : CheckResultCode.OkWithWarnings,
                    new CheckMessage(failed ? Severity.Error : Severity.Warning, failed ? 1 : 2, GetPath(null), Text(value), detail)));
            }
        }

        private static object ConvertText(object newValue, object current)
        {
            string text = newValue as string;
            if (text == null || current == null || current is string)
            {
                return newValue;
            }
            try
            {
                if (current is Enum)
                {
                    return Enum.Parse(current.GetType(), text);
                }
                if (current is IConvertible)
                {
                    return System.Convert.ChangeType(text, current.GetType(), CultureInfo.CurrentCulture);
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentException)
            {
            }
            return newValue;
        }

        public override void SimpleCommit()
        {
            if (!Equals(consistent.Value, value))
            {
                consistent.Commit(Copy(value));
            }
        }

        /// <summary>A copy of an array or list value, so a working copy never shares it.</summary>
        internal static object Copy(object original)
        {
            Array array = original as Array;
            if (array != null)
            {
                return array.Clone();
            }
            if (original is IEnumerable && !(original is string) && original.GetType().IsGenericType)
            {
                return Activator.CreateInstance(original.GetType(), original);
            }
            return original;
        }

        /// <summary>A value as text; a collection as "[a; b]".</summary>
        public static string Text(object value)
        {
            if (value is IEnumerable && !(value is string))
            {
                List<string> texts = new List<string>();
                foreach (object item in (IEnumerable)value)
                {
                    texts.Add(Convert.ToString(item));
                }
                return "[" + string.Join("; ", texts.ToArray()) + "]";
            }
            return Convert.ToString(value);
        }
    }

    public interface IProxyManager
    {
        IWorkingElement CreateWorking();
        void SetWorkingManager(object workingManager, Guid guid);
        event EventHandler WorkingUpdated;
        void UpdateConsistent();
    }

    /// <summary>
    /// Finds the proxy manager attached to a consistent context or to a working copy it made.
    /// </summary>
    public class ProxyManagerBase
    {
        private static readonly Dictionary<object, IProxyManager> proxies = new Dictionary<object, IProxyManager>();

        public static IProxyManager GetProxy(object element)
        {
            IProxyManager proxy;
            lock (proxies)
            {
                return element != null && proxies.TryGetValue(element, out proxy) ? proxy : null;
            }
        }

        protected static void Register(object element, IProxyManager proxy)
        {
            lock (proxies)
            {
                proxies[element] = proxy;
            }
        }
    }

    /// <summary>
    /// A proxy attached to a consistent context: it makes the working copy, follows host-side
    /// changes of the context into it (raising WorkingUpdated) and writes it back on
    /// UpdateConsistent.
    /// </summary>
    public class ProxyManager : ProxyManagerBase, IProxyManager
    {
        private readonly ConsistentNode context;
        private WorkingNode working;

        public ProxyManager(ConsistentNode context)
        {
            this.context = context;
            Register(context, this);
            Subscribe(context);
        }

        public event EventHandler WorkingUpdated;

        public object WorkingManager { get; private set; }
        public Guid WorkingGuid { get; private set; }

        public IWorkingElement CreateWorking()
        {
            working = (WorkingNode)context.CreateWorking();
            Register(working, this);
            return working;
        }

        public void SetWorkingManager(object workingManager, Guid guid)
        {
            WorkingManager = workingManager;
            WorkingGuid = guid;
        }

        public void UpdateConsistent()
        {
            if (working != null)
            {
                working.SimpleCommit();
            }
        }

        private void Subscribe(ConsistentElement element)
        {
            ConsistentValue value = element as ConsistentValue;
            if (value != null)
            {
                value.ActionEvent += OnConsistentChanged;
            }
            ConsistentNode node = element as ConsistentNode;
            if (node != null)
            {
                foreach (ConsistentElement child in node.Children)
                {
                    Subscribe(child);
                }
            }
        }

        [Action(ActionTarget.Value)]
        private void OnConsistentChanged(object sender, ActionEventArgs args)
        {
            ConsistentValue value = sender as ConsistentValue;
            if (value != null && !value.Committing && working != null && WorkingUpdated != null)
            {
                WorkingUpdated(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Finds types by name in the loaded assemblies.</summary>
    public static class AssemblyLoader
    {
        public static Type GetType(string typeName)
        {
            Type type = Type.GetType(typeName, false);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }

    public class PropertyValueChangedEventArgs : EventArgs
    {
        public PropertyValueChangedEventArgs(IPropertyValue property)
        {
            Property = property;
        }

        public IPropertyValue Property { get; private set; }
    }
}
