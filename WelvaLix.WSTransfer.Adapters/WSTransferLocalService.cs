/*
 * Carries requests from the adapter into workflows and responses back out. RaiseRequestEvent wraps
 * a descriptor and resource in RequestEventArgs addressed to one instance and raises Request. The
 * workflow later calls RaiseResponseEvent, whose ResponseEventArgs reach every Response
 * subscriber, and each subscriber filters on the instance id. When the runtime has a manual
 * scheduler, the request is driven through the workflow on the calling thread.
 */
using System;
using System.Workflow.Activities;
using System.Workflow.Runtime.Hosting;
using System.Workflow.Runtime;

namespace WelvaLix.WSTransfer.Adapters
{
    /// <summary>
    /// This service is used for handling communication to/ from the WSTransferAdapter. It is added to the 
    /// WorkflowRuntime's ExternalDataExchange Service and acts as the interface between the Adapter and
    /// the Workflow.
    /// The request is send via Request EventHandler and a response is fired with the RaiseResponseEvent 
    /// method.
    /// </summary>
    public class WSTransferLocalService : IWSTransferLocalServiceIn, IWSTransferLocalServiceOut
    {
        private WorkflowRuntime _workflowRuntime;
        /// <summary>
        /// Null when the runtime has no ManualWorkflowSchedulerService. In that case the runtime's
        /// own scheduler runs workflows on other threads.
        /// </summary>
        private ManualWorkflowSchedulerService _scheduler;
        public WorkflowRuntime WorkflowRuntime
        {
            get { return _workflowRuntime; }
        }
        public ManualWorkflowSchedulerService Scheduler
        {
            get { return _scheduler; }
        }
        public WSTransferLocalService(WorkflowRuntime  workflowRuntime)
        {
            if (workflowRuntime == null)
                throw new ArgumentNullException("workflowRuntime");
            _workflowRuntime = workflowRuntime;
            _scheduler = _workflowRuntime.GetService<ManualWorkflowSchedulerService>();
        }

        #region "Request"
        /// <summary>
        /// Passes a request to the Workflow:
        ///     * Set the RequestEvent EventArgs to the Request Data
        ///     * Raise the Event
        /// </summary>
        public event EventHandler<RequestEventArgs> Request;
        public void RaiseRequestEvent(Guid workflowInstanceId, ResourceDescriptor rd)
        {
            RaiseRequestEvent(workflowInstanceId, rd, null);
        }
        /// <summary>
        /// With no subscriber, for example before the service is added to the data exchange
        /// service, the call does nothing.
        /// </summary>
        public void RaiseRequestEvent(Guid workflowInstanceId, ResourceDescriptor rd, Object resource)
        {
            RequestEventArgs e = new RequestEventArgs(workflowInstanceId, rd, resource);

            if (Request != null)
            {
                if (Scheduler == null)
                {
                    Request(null, e);
                }
                else
                {
                    // The first run brings the instance to where it waits for Request. Raising the
                    // event queues the data, and the second run lets the workflow consume it on
                    // this thread.
                    Scheduler.RunWorkflow(workflowInstanceId);
                    Request(null, e);
                    Scheduler.RunWorkflow(workflowInstanceId);
                }
            }
        }
        #endregion
        #region "Response"
        public event EventHandler<ResponseEventArgs> Response;
        /// <summary>
        /// Sender is null, so subscribers can match the response to their request only by
        /// InstanceId.
        /// </summary>
        public void RaiseResponseEvent(Guid workflowInstanceId, ResourceDescriptor rd, Object resource)
        {
            ResponseEventArgs e = new ResponseEventArgs(workflowInstanceId, rd, resource);
            if (Response != null)
            {
                Response(null, e);
            }

        }
        #endregion
    }


    /// <summary>
    /// Data exchange event args must be serializable to be queued to a workflow, so the values put
    /// in Resource and ResourceDescriptor must be serializable too.
    /// </summary>
    [Serializable]
    public class RequestEventArgs : ExternalDataEventArgs
    {
        private ResourceDescriptor _rd;
        private Object _resource;

        /// <summary>
        /// The base instance id decides which workflow instance receives the event.
        /// </summary>
        public RequestEventArgs(Guid InstanceId, ResourceDescriptor rd, Object resource)
            : base(InstanceId)
        {
            // set properties
            _resource=resource;
            _rd  = rd;
        }
        public Object Resource
        {
            get { return _resource; }
            set { _resource= value; }
        }
        public ResourceDescriptor ResourceDescriptor
        {
            get { return  _rd ; }
            set {  _rd = value; }
        }
    }

    [Serializable]
    public class ResponseEventArgs : ExternalDataEventArgs
    {
        private ResourceDescriptor _rd;
        private Object _resource;

        /// <summary>
        /// The base instance id is what each waiting adapter compares with its own workflow
        /// instance.
        /// </summary>
        public ResponseEventArgs(Guid InstanceId, ResourceDescriptor rd, Object  resource)
            : base(InstanceId)
        {
            // set properties
            _resource = resource;
            _rd = rd;
        }

        public Object Resource
        {
            get { return _resource; }
            set { _resource = value; }
        }
        public ResourceDescriptor ResourceDescriptor
        {
            get { return _rd; }
            set { _rd = value; }
        }
    }
}
