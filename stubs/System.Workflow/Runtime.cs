// Stand-in for System.Workflow.Runtime of Windows Workflow Foundation 3, which neither Mono nor a
// served package has: only the members that this program calls.
using System.Collections.Generic;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime
    {
        readonly List<object> services = new List<object>();
        readonly Dictionary<Guid, WorkflowInstance> instances = new Dictionary<Guid, WorkflowInstance>();

        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public void AddService(object service)
        {
            WorkflowRuntimeService runtimeService = service as WorkflowRuntimeService;
            if (runtimeService != null) runtimeService.Runtime = this;
            lock (services) services.Add(service);
        }

        public T GetService<T>()
        {
            lock (services)
                foreach (object service in services)
                    if (service is T) return (T)service;
            return default(T);
        }

        // Instances run on their caller's or the pool's threads: there is nothing to start.
        public void StartRuntime()
        {
        }

        // Drops the instances that have not ended.
        public void StopRuntime()
        {
            lock (instances) instances.Clear();
        }

        /// <summary>
        /// Creates the root activity, sets each parameter on its property of that name and raises
        /// Initialized; an exception there comes out of this call.
        /// </summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues, Guid instanceId)
        {
            SequentialWorkflowActivity root = (SequentialWorkflowActivity)Activator.CreateInstance(workflowType);
            foreach (KeyValuePair<string, object> argument in namedArgumentValues)
                workflowType.GetProperty(argument.Key).SetValue(root, argument.Value, null);
            root.OnInitialized();
            WorkflowInstance instance = new WorkflowInstance(this, instanceId, root);
            lock (instances) instances.Add(instanceId, instance);
            return instance;
        }

        internal WorkflowInstance Find(Guid instanceId)
        {
            WorkflowInstance instance;
            lock (instances) instances.TryGetValue(instanceId, out instance);
            return instance;
        }

        // With a ManualWorkflowSchedulerService an instance runs only in its RunWorkflow.
        internal void Schedule(WorkflowInstance instance)
        {
            if (GetService<ManualWorkflowSchedulerService>() == null)
                ThreadPool.QueueUserWorkItem(delegate { instance.Run(); });
        }

        // An event for an instance that has ended, or never was, goes nowhere.
        internal void Deliver(Guid instanceId, Type contract, string eventName, object sender, ExternalDataEventArgs e)
        {
            WorkflowInstance instance = Find(instanceId);
            if (instance == null) return;
            instance.Enqueue(Tuple.Create(contract, eventName, sender, e));
            Schedule(instance);
        }

        internal void Close(WorkflowInstance instance, Exception terminatedBy)
        {
            lock (instances) instances.Remove(instance.InstanceId);
            if (terminatedBy != null && WorkflowTerminated != null)
                WorkflowTerminated(this, new WorkflowTerminatedEventArgs(instance, terminatedBy));
        }
    }

    public sealed class WorkflowInstance
    {
        readonly SequentialWorkflowActivity root;
        readonly List<Activity> steps = new List<Activity>();
        readonly List<Tuple<Type, string, object, ExternalDataEventArgs>> events = new List<Tuple<Type, string, object, ExternalDataEventArgs>>();
        int next;
        bool closed;

        internal WorkflowInstance(WorkflowRuntime runtime, Guid instanceId, SequentialWorkflowActivity root)
        {
            Runtime = runtime;
            InstanceId = instanceId;
            this.root = root;
            AddSteps(root);
        }

        public Guid InstanceId { get; }
        internal WorkflowRuntime Runtime { get; }

        public void Start()
        {
            Runtime.Schedule(this);
        }

        // The steps in the order they run; fault and cancellation handlers are not steps.
        void AddSteps(CompositeActivity composite)
        {
            foreach (Activity child in composite.Activities)
            {
                child.Parent = composite;
                CompositeActivity inner = child as CompositeActivity;
                if (inner == null) steps.Add(child);
                else if (!(inner is FaultHandlersActivity || inner is CancellationHandlerActivity)) AddSteps(inner);
            }
        }

        internal void Enqueue(Tuple<Type, string, object, ExternalDataEventArgs> raised)
        {
            lock (events) events.Add(raised);
        }

        Tuple<Type, string, object, ExternalDataEventArgs> Take(HandleExternalEventActivity waiting)
        {
            lock (events)
            {
                int index = events.FindIndex(raised => raised.Item1 == waiting.InterfaceType && raised.Item2 == waiting.EventName);
                if (index < 0) return null;
                Tuple<Type, string, object, ExternalDataEventArgs> taken = events[index];
                events.RemoveAt(index);
                return taken;
            }
        }

        /// <summary>
        /// Runs the steps until one waits for an event not raised yet, or the last is done. An
        /// exception that no fault handler of the root takes terminates the instance.
        /// </summary>
        internal void Run()
        {
            lock (steps)
            {
                if (closed) return;
                try
                {
                    for (; next < steps.Count; next++)
                    {
                        HandleExternalEventActivity waiting = steps[next] as HandleExternalEventActivity;
                        if (waiting == null)
                        {
                            steps[next].Execute(this);
                            continue;
                        }
                        Tuple<Type, string, object, ExternalDataEventArgs> raised = Take(waiting);
                        if (raised == null) return;
                        waiting.Deliver(raised.Item3, raised.Item4);
                    }
                    closed = true;
                    root.OnCompleted();
                    Runtime.Close(this, null);
                }
                catch (Exception exception)
                {
                    closed = true;
                    Runtime.Close(this, Handled(exception) ? null : exception);
                }
            }
        }

        bool Handled(Exception exception)
        {
            foreach (Activity child in root.Activities)
                if (child is FaultHandlersActivity)
                    foreach (FaultHandlerActivity handler in ((FaultHandlersActivity)child).Activities)
                        if (handler.FaultType.IsInstanceOfType(exception)) return true;
            return false;
        }
    }

    public class WorkflowTerminatedEventArgs : EventArgs
    {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance, Exception exception)
        {
            WorkflowInstance = instance;
            Exception = exception;
        }

        public WorkflowInstance WorkflowInstance { get; }
        public Exception Exception { get; }
    }
}

namespace System.Workflow.Runtime.Hosting
{
    public abstract class WorkflowRuntimeService
    {
        internal WorkflowRuntime Runtime { get; set; }
    }

    public class ManualWorkflowSchedulerService : WorkflowRuntimeService
    {
        // Runs the instance on the caller's thread until it waits or ends; false when there is none.
        public bool RunWorkflow(Guid workflowInstanceId)
        {
            WorkflowInstance instance = Runtime.Find(workflowInstanceId);
            if (instance == null) return false;
            instance.Run();
            return true;
        }
    }
}
