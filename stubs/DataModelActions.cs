// Stand-in for the host's data model actions (torneTec.HostCoreServer.DataModelActions): the event
// arguments a consistent value raises, each for one action target.
using System;

namespace torneTec.HostCoreServer.DataModelActions
{
    public enum ActionTarget
    {
        Value,
        ConversionRule,
        ReadOnly,
        MonitoringValue
    }

    /// <summary>
    /// Names a target that a handler of IConsistentValue.ActionEvent is raised for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(ActionTarget target)
        {
            Target = target;
        }

        public ActionTarget Target { get; private set; }
    }

    public abstract class ActionEventArgs : EventArgs
    {
        public abstract ActionTarget Target { get; }
    }

    public class ValueChangedActionEventArgs : ActionEventArgs
    {
        public ValueChangedActionEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public override ActionTarget Target
        {
            get { return ActionTarget.Value; }
        }
    }

    public class RangeChangedActionEventArgs : ActionEventArgs
    {
        public override ActionTarget Target
        {
            get { return ActionTarget.ConversionRule; }
        }
    }

    public class ReadOnlyWriteActionEventArgs : ActionEventArgs
    {
        public ReadOnlyWriteActionEventArgs(bool readOnly)
        {
            ReadOnly = readOnly;
        }

        public bool ReadOnly { get; private set; }

        public override ActionTarget Target
        {
            get { return ActionTarget.ReadOnly; }
        }
    }

    public class ValueSetActionEventArgs : ActionEventArgs
    {
        public ValueSetActionEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public override ActionTarget Target
        {
            get { return ActionTarget.MonitoringValue; }
        }
    }
}
