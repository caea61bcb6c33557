// Stand-in for System.Workflow.Activities of Windows Workflow Foundation 3, which neither Mono nor
// a served package has: only the members that this program calls.
using System.Collections.Generic;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity
    {
    }

    public class SequentialWorkflowActivity : SequenceActivity
    {
        public event EventHandler Initialized;
        public event EventHandler Completed;

        internal void OnInitialized()
        {
            if (Initialized != null) Initialized(this, EventArgs.Empty);
        }

        internal void OnCompleted()
        {
            if (Completed != null) Completed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raises ExecuteCode, then the handlers of the event that ExecuteCodeEvent is bound to.
    /// </summary>
    public sealed class CodeActivity : Activity
    {
        public static readonly DependencyProperty ExecuteCodeEvent = DependencyProperty.Register("ExecuteCode", typeof(EventHandler), typeof(CodeActivity));

        public event EventHandler ExecuteCode;

        internal override void Execute(WorkflowInstance instance)
        {
            if (ExecuteCode != null) ExecuteCode(this, EventArgs.Empty);
            ActivityBind bind = GetBinding(ExecuteCodeEvent);
            EventHandler bound = bind == null ? null : bind.GetHandlers(this) as EventHandler;
            if (bound != null) bound(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Waits for EventName of InterfaceType raised for its instance; the runtime hands the event in.
    /// </summary>
    public class HandleExternalEventActivity : Activity
    {
        public string EventName { get; set; }
        public Type InterfaceType { get; set; }
        public List<WorkflowParameterBinding> ParameterBindings { get; } = new List<WorkflowParameterBinding>();

        public event EventHandler<ExternalDataEventArgs> Invoked;

        internal void Deliver(object sender, ExternalDataEventArgs e)
        {
            foreach (WorkflowParameterBinding binding in ParameterBindings)
                binding.GetBinding(WorkflowParameterBinding.ValueProperty).SetRuntimeValue(this, binding.ParameterName == "sender" ? sender : e);
            if (Invoked != null) Invoked(this, e);
        }
    }

    /// <summary>
    /// Calls MethodName on the local service that implements InterfaceType, each argument read from
    /// the binding named like its parameter.
    /// </summary>
    public class CallExternalMethodActivity : Activity
    {
        public Type InterfaceType { get; set; }
        public string MethodName { get; set; }
        public List<WorkflowParameterBinding> ParameterBindings { get; } = new List<WorkflowParameterBinding>();

        public event EventHandler MethodInvoking;

        internal override void Execute(WorkflowInstance instance)
        {
            if (MethodInvoking != null) MethodInvoking(this, EventArgs.Empty);
            MethodInfo method = InterfaceType.GetMethod(MethodName);
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                arguments[i] = WorkflowParameterBinding.Find(ParameterBindings, parameters[i].Name).GetRuntimeValue(this);
            method.Invoke(instance.Runtime.GetService<ExternalDataExchangeService>().GetService(InterfaceType), arguments);
        }
    }

    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId)
        {
            InstanceId = instanceId;
        }

        public Guid InstanceId { get; }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }

    /// <summary>
    /// Holds the local services; an event of one of their [ExternalDataExchange] interfaces goes to
    /// the instance that its ExternalDataEventArgs names.
    /// </summary>
    public class ExternalDataExchangeService : WorkflowRuntimeService
    {
        readonly List<object> services = new List<object>();

        public void AddService(object service)
        {
            lock (services) services.Add(service);
            MethodInfo raise = typeof(EventSink).GetMethod("Raise");
            foreach (Type contract in service.GetType().GetInterfaces())
                if (contract.IsDefined(typeof(ExternalDataExchangeAttribute), false))
                    foreach (EventInfo info in contract.GetEvents())
                        info.AddEventHandler(service, Delegate.CreateDelegate(info.EventHandlerType, new EventSink(this, contract, info.Name), raise));
        }

        public object GetService(Type serviceType)
        {
            lock (services)
                foreach (object service in services)
                    if (serviceType.IsInstanceOfType(service)) return service;
            return null;
        }

        sealed class EventSink
        {
            readonly ExternalDataExchangeService owner;
            readonly Type contract;
            readonly string eventName;

            public EventSink(ExternalDataExchangeService owner, Type contract, string eventName)
            {
                this.owner = owner;
                this.contract = contract;
                this.eventName = eventName;
            }

            public void Raise(object sender, ExternalDataEventArgs e)
            {
                owner.Runtime.Deliver(e.InstanceId, contract, eventName, sender, e);
            }
        }
    }
}

namespace System.Workflow.Activities.Rules
{
    // Imported by the workflows' using directives; none of its types is used.
    internal static class Imported
    {
    }
}
