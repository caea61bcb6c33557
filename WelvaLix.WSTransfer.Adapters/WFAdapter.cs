/*
 * Serves WS-Transfer Create, Get, Put and Delete by running one workflow per call and blocking the
 * caller until that workflow answers. Each operation stores a dependent clone of the ambient
 * transaction in the configuration dictionary and starts a workflow whose type is read from that
 * dictionary. It then attaches an AsyncResponseFromLocalService waiter for the new instance,
 * raises the request through WSTransferLocalService and waits. The waiter is released by a
 * response carrying the same instance id or by that instance terminating. Termination or a timeout
 * reaches the caller as an exception.
 */
using System;
using System.Collections.Specialized;
using System.Workflow.Runtime;
using System.ServiceModel;
using System.ServiceModel.Channels;
using WelvaLix.ServiceHostExtension;
using System.Collections.Generic;
using System.Transactions;
using System.Xml;
using System.Threading;
namespace WelvaLix.WSTransfer.Adapters
{
    /// <summary>
    /// This class implements an Adapter to the WSTransfer's Collection interface
    /// acting as a adapter for a Web Service exchanging a resource
    /// </summary>

    public  class WFAdapter : WSTransferAdapterBase<ResourceDescriptor>, IWSTransferAdapter
    {
        string resourceTopic = null;
        int workflowTimeoutInSec = Defaults.Values.WorkflowTimeOut;
        WorkflowRuntime workflowRuntime=null;
        WSTransferLocalService wstransferLocalService = null;

        /// <param name="config"></param>
        public WFAdapter(HybridDictionary config)
        {
            // The same dictionary object is handed to every workflow under the Config key. Entries
            // added here and in each operation are therefore visible to the workflow.
            Properties = config;
            //Getting the resource topic
            resourceTopic = this.Properties[Defaults.Keys.Topic] as string;
            // A missing entry also fails, because the as-cast yields null. TryParse then leaves
            // zero in the out parameter, which is why 60 is assigned again. For example, "30"
            // gives 30 seconds, while "abc" or no entry gives 60.
            if (!int.TryParse(this.Properties[Defaults.Keys.WorkflowTimeOut] as string, out workflowTimeoutInSec)) workflowTimeoutInSec = Defaults.Values.WorkflowTimeOut;

            //add the incoming messages header to the context dictionary....helpfull for using Identity in the Workflow
            Properties["IncomingMessageHeaders"] = OperationContext.Current.IncomingMessageHeaders;
            Properties["IncomingMessageProperties"] = OperationContext.Current.IncomingMessageProperties;

            // Needs OperationContext.Current and a registered WFServiceHostExtension, so the
            // adapter must be constructed inside a WCF operation on such a host.
            WFServiceHostExtension extension = OperationContext.Current.Host.Extensions.Find<WFServiceHostExtension>();

            workflowRuntime = extension.WorkflowRuntime;
            // Only the first adapter that finds no local service creates one; later adapters reuse
            // it. Its Response event is therefore shared by all concurrent requests. Adding it to
            // the data exchange service lets its Request event reach workflows.
            wstransferLocalService = extension.ExternalDataExchangeService.GetService(typeof (WSTransferLocalService)) as WSTransferLocalService;
            if (wstransferLocalService == null)
            {
                wstransferLocalService = new WSTransferLocalService(workflowRuntime);
                extension.ExternalDataExchangeService.AddService(wstransferLocalService);
            }
            
           

        }

        #region IWSTransferAdapter Members

        /// <summary>
        /// Create a resource in the Repository and get the Endpoint.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public EndpointAddress Create(object resource)
        {
            //Store a dependent clone of the current transaction in the properties. The current
            //transaction can't commit until the clone is completed.
            Properties["TransactionDependentClone"] = Transaction.Current == null ? null : Transaction.Current.DependentClone(DependentCloneOption.BlockCommitUntilComplete);

            WorkflowInstance wi = CreateWorkflow(Defaults.Keys.WorkflowTypeCreate);
            // The waiter must subscribe before the request is raised. With a manual scheduler, the
            // workflow runs on this thread inside RaiseRequestEvent and may answer before that
            // call returns. The AutoResetEvent keeps that signal, so the later wait returns at
            // once.
            AsyncResponseFromLocalService respService= new AsyncResponseFromLocalService(wstransferLocalService, wi.InstanceId); //Async Waithandle Callback

            ResourceDescriptor rd = new ResourceDescriptor();
            //Init the Resource descriptor
            rd.Topic = resourceTopic;
            // Only the XML text crosses into the workflow, not the XmlElement itself.
            string xmlresource = (resource as XmlElement).OuterXml;

            // *** First we call the Workflow Runtime with the Request Arguments
            // *** then we wait for the response coming from the WSTransferLocalService

            wstransferLocalService.RaiseRequestEvent(wi.InstanceId, rd, xmlresource);
            // This throws on termination or timeout, so the next line runs only once a response
            // has arrived.
            respService.WaitForResponse(workflowTimeoutInSec);

            // The address is built from the descriptor the workflow returned, not from the one
            // that was sent.
            return ResourceEndpointAddress(null, respService.Response.ResourceDescriptor);
        }
        /// <summary>
        /// Retrieve a resource from the Repository based on the EndpointAddress.
        /// </summary>
        /// <param name="resourceIdentifier"></param>
        /// <returns></returns>
        public Object Get(MessageHeaders resourceIdentifier)
        {
            Properties["TransactionDependentClone"] = Transaction.Current == null ? null : Transaction.Current.DependentClone(DependentCloneOption.BlockCommitUntilComplete);
            WorkflowInstance wi = CreateWorkflow(Defaults.Keys.WorkflowTypeGet);
            AsyncResponseFromLocalService respService = new AsyncResponseFromLocalService(wstransferLocalService, wi.InstanceId); //Async Waithandle Callback

            // Unlike Create, the descriptor is derived from the request's message headers.
            ResourceDescriptor rd = GetResourceIdentifier(resourceIdentifier);

            // Get sends no resource; this overload passes null.
            wstransferLocalService.RaiseRequestEvent(wi.InstanceId, rd);
            respService.WaitForResponse(workflowTimeoutInSec);

            XmlDocument xd = new XmlDocument();
            // A null resolver keeps LoadXml from fetching any external DTD or entity named in the
            // workflow's reply.
            xd.XmlResolver = null;
            // The workflow must answer with the resource as an XML string; its root element is
            // what gets returned.
            xd.LoadXml(respService.Response.Resource as string);
            return xd.DocumentElement;
        }
        /// <summary>
        /// Replace a resource in the Repository with the given EndpointAddress and Resource.
        /// </summary>
        /// <param name="resourceIdentifier"></param>
        /// <param name="resource"></param>
        /// <returns></returns>

        public Object Put(MessageHeaders resourceIdentifier, Object resource)
        {
            Properties["TransactionDependentClone"] = Transaction.Current == null ? null : Transaction.Current.DependentClone(DependentCloneOption.BlockCommitUntilComplete);

            WorkflowInstance wi = CreateWorkflow(Defaults.Keys.WorkflowTypePut);
            AsyncResponseFromLocalService respService = new AsyncResponseFromLocalService(wstransferLocalService , wi.InstanceId); //Async Waithandle Callback

            ResourceDescriptor rd = GetResourceIdentifier(resourceIdentifier);
            string xmlresource = (resource as XmlElement).OuterXml;

            wstransferLocalService.RaiseRequestEvent(wi.InstanceId, rd, xmlresource);
            respService.WaitForResponse(workflowTimeoutInSec);
            // Unlike Get, the workflow's result is returned as is, without parsing.
            return respService.Response.Resource;
        }
        /// <summary>
        /// Delete a resource from the Repository based on the EndpointAddress.
        /// </summary>
        /// <param name="resourceIdentifier"></param>
        public void Delete(MessageHeaders resourceIdentifier)
        {
            Properties["TransactionDependentClone"] = Transaction.Current == null ? null : Transaction.Current.DependentClone(DependentCloneOption.BlockCommitUntilComplete);

            WorkflowInstance wi = CreateWorkflow(Defaults.Keys.WorkflowTypeDelete);
            AsyncResponseFromLocalService respService = new AsyncResponseFromLocalService(wstransferLocalService, wi.InstanceId); //Async Waithandle Callback

            ResourceDescriptor rd = GetResourceIdentifier(resourceIdentifier);
            wstransferLocalService.RaiseRequestEvent(wi.InstanceId, rd);
            // Nothing is returned, but the call still waits, so a workflow failure or timeout
            // reaches the caller.
            respService.WaitForResponse(workflowTimeoutInSec);
        }

        #endregion

        /// <summary>
        /// Looks up the operation-specific key first and falls back to WorkflowType. For example,
        /// when WorkflowTypeGet is absent and WorkflowType holds a type name, Get runs that type.
        /// </summary>
        WorkflowInstance CreateWorkflow(string workflow)
        {
            string workflowType = this.Properties[workflow] as string;
            if (workflowType == null)
            {
                workflowType = this.Properties[Defaults.Keys.WorkflowType] as string;
            }
            if (workflowType != null)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // The runtime assigns each parameter to the workflow's public property of the same
                // name, so the workflow type needs a Config property.
                parameters.Add(Defaults.Keys.Config, this.Properties);
                Guid instanceId = Guid.NewGuid();
                // Returns null for an unknown name. Types outside this assembly and mscorlib need
                // an assembly-qualified name.
                Type t = Type.GetType(workflowType);
                if (t != null)
                {
                    WorkflowInstance wi = workflowRuntime.CreateWorkflow(t, parameters, instanceId);
                    // With a manual scheduler, Start only queues the instance; it runs once
                    // RaiseRequestEvent calls RunWorkflow.
                    wi.Start();
                    return wi;
                }
                throw new System.ServiceModel.FaultException(string.Format("Can't get a workflow type '{0}'. Please, specified a workflow type in the config file.", workflowType));
            }
            throw new System.ServiceModel.FaultException(string.Format("The workflow '{0}' is not supported. Please, specified a workflow type in the config file.", workflow));
        }

        #region "Async"
                
        /// <summary>
        /// Waits for the outcome of one workflow instance. Its handlers are attached in the
        /// constructor and removed by whichever handler fires and by WaitForResponse.
        /// </summary>
        internal class AsyncResponseFromLocalService
        {
            AutoResetEvent _waitForResponse = new AutoResetEvent(false);
            WorkflowTerminatedEventArgs _workflowTerminatedEventArgs = null;
            WSTransferLocalService _localservice =null;
            ResponseEventArgs _response = null;

            Guid _instanceId;

            public AsyncResponseFromLocalService(WSTransferLocalService localservice, Guid instanceid)
            {
                this._instanceId = instanceid;
                _localservice = localservice;
                // Both events are shared by all requests, so each handler filters on the instance
                // id.
                _localservice.Response += new EventHandler<ResponseEventArgs>(localservice_FireResponse);
                _localservice.WorkflowRuntime.WorkflowTerminated += new EventHandler<WorkflowTerminatedEventArgs>(OnWorkflowTerminated);
            }

            public void OnWorkflowTerminated(object sender, WorkflowTerminatedEventArgs e)
            {
                if (_instanceId == e.WorkflowInstance.InstanceId)
                {
                    this._workflowTerminatedEventArgs = e;
                    this._waitForResponse.Set();
                    // Removing a new delegate works because delegates with the same target and
                    // method compare equal.
                    _localservice.WorkflowRuntime.WorkflowTerminated -= new EventHandler<WorkflowTerminatedEventArgs>(OnWorkflowTerminated);
                }
            }
            public void WaitForResponse(int secondsTimeOut)
            {
                // The wait takes milliseconds, so 60 seconds becomes 60000. The result is false
                // only if neither handler signaled in time.
                bool res = _waitForResponse.WaitOne(secondsTimeOut * 1000, false);
                // Whatever ended the wait, neither handler is needed any more.
                _localservice.Response -= new EventHandler<ResponseEventArgs>(localservice_FireResponse);
                _localservice.WorkflowRuntime.WorkflowTerminated -= new EventHandler<WorkflowTerminatedEventArgs>(OnWorkflowTerminated);

                // Termination is checked first, so a failed workflow surfaces with its own
                // exception rather than as a timeout.
                if (_workflowTerminatedEventArgs != null)
                    throw (_workflowTerminatedEventArgs.Exception);
                if (!res)
                    throw new FaultException("The workflow timeout expired");

            }
            /// <summary>
            /// Null after a termination or timeout; it is read only after WaitForResponse returns
            /// normally.
            /// </summary>
            public ResponseEventArgs Response
            {
                get { return _response; }
            }
            public WorkflowTerminatedEventArgs WorkflowTerminatedEventArgs
            {
                get { return _workflowTerminatedEventArgs; }
            }

        #endregion

            public void localservice_FireResponse(object sender, ResponseEventArgs e)
            {
                // Responses for other instances that share the local service are ignored.
                if (_instanceId == e.InstanceId)
                {
                    this._response = e;
                    this._waitForResponse.Set();
                    _localservice.Response -= new EventHandler<ResponseEventArgs>(localservice_FireResponse);
                }
            }
        }
    }
}
