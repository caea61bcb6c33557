// Stand-in for System.Workflow.ComponentModel of Windows Workflow Foundation 3, which neither Mono
// nor a served package has: only the members that this program calls.
using System.Collections.Generic;
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    public sealed class DependencyProperty
    {
        static readonly List<DependencyProperty> registered = new List<DependencyProperty>();

        DependencyProperty(string name, Type propertyType, Type ownerType)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
        }

        internal string Name { get; }
        internal Type PropertyType { get; }
        internal Type OwnerType { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            DependencyProperty property = new DependencyProperty(name, propertyType, ownerType);
            lock (registered) registered.Add(property);
            return property;
        }

        // The property of that name registered by the type or one of its bases.
        internal static DependencyProperty Find(string name, Type type)
        {
            lock (registered)
                foreach (DependencyProperty property in registered)
                    if (property.Name == name && property.OwnerType.IsAssignableFrom(type)) return property;
            return null;
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        readonly Dictionary<DependencyProperty, ActivityBind> bindings = new Dictionary<DependencyProperty, ActivityBind>();

        public object GetValue(DependencyProperty property)
        {
            object value;
            if (values.TryGetValue(property, out value)) return value;
            return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
        }

        public void SetValue(DependencyProperty property, object value)
        {
            values[property] = value;
        }

        protected void AddHandler(DependencyProperty dependencyEvent, object value)
        {
            values[dependencyEvent] = Delegate.Combine(GetValue(dependencyEvent) as Delegate, (Delegate)value);
        }

        protected void RemoveHandler(DependencyProperty dependencyEvent, object value)
        {
            values[dependencyEvent] = Delegate.Remove(GetValue(dependencyEvent) as Delegate, (Delegate)value);
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            bindings[dependencyProperty] = bind;
        }

        internal ActivityBind GetBinding(DependencyProperty dependencyProperty)
        {
            ActivityBind bind;
            bindings.TryGetValue(dependencyProperty, out bind);
            return bind;
        }
    }

    public class Activity : DependencyObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        internal CompositeActivity Parent { get; set; }

        internal virtual void Execute(WorkflowInstance instance)
        {
        }
    }

    public class CompositeActivity : Activity
    {
        public List<Activity> Activities { get; } = new List<Activity>();
        /// <summary>
        /// In this stub the flag is only stored, and Activities accepts changes either way. In
        /// Workflow Foundation, changing Activities while the flag is false throws.
        /// </summary>
        protected bool CanModifyActivities { get; set; }
    }

    public sealed class FaultHandlersActivity : CompositeActivity
    {
    }

    public sealed class FaultHandlerActivity : CompositeActivity
    {
        public Type FaultType { get; set; }
    }

    public sealed class CancellationHandlerActivity : CompositeActivity
    {
    }

    /// <summary>
    /// Binds to the property or event Path of the activity called Name: the activity that holds
    /// the binding or one of its parents.
    /// </summary>
    public sealed class ActivityBind
    {
        public string Name { get; set; }
        public string Path { get; set; }

        Activity Target(Activity context)
        {
            while (context.Name != Name) context = context.Parent;
            return context;
        }

        internal object GetRuntimeValue(Activity context)
        {
            Activity target = Target(context);
            return target.GetType().GetProperty(Path).GetValue(target, null);
        }

        internal void SetRuntimeValue(Activity context, object value)
        {
            Activity target = Target(context);
            target.GetType().GetProperty(Path).SetValue(target, value, null);
        }

        internal Delegate GetHandlers(Activity context)
        {
            Activity target = Target(context);
            return target.GetValue(DependencyProperty.Find(Path, target.GetType())) as Delegate;
        }
    }

    public sealed class WorkflowParameterBinding : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));

        public string ParameterName { get; set; }

        internal static ActivityBind Find(List<WorkflowParameterBinding> bindings, string parameterName)
        {
            return bindings.Find(binding => binding.ParameterName == parameterName).GetBinding(ValueProperty);
        }
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    /// <summary>
    /// This stub has only two members. The library's enum also has None, so the numeric values
    /// differ.
    /// </summary>
    public enum ValidationOption
    {
        Optional,
        Required
    }

    public sealed class ValidationOptionAttribute : Attribute
    {
        /// <summary>
        /// The option is discarded in this stub. The library's attribute keeps it in a
        /// ValidationOption property.
        /// </summary>
        public ValidationOptionAttribute(ValidationOption validationOption)
        {
        }
    }
}

namespace System.Workflow.ComponentModel.Serialization
{
    // Imported by the workflows' using directives; none of its types is used.
    internal static class Imported
    {
    }
}

namespace System.Workflow.ComponentModel.Design
{
    // Imported by the workflows' using directives; none of its types is used.
    internal static class Imported
    {
    }
}
