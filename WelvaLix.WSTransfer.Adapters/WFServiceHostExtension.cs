using System.ServiceModel;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;

namespace WelvaLix.ServiceHostExtension
{
    /// <summary>
    /// Holds the host's workflow runtime, which runs each instance on the thread of the call that
    /// drives it; the runtime starts with the host and stops with it.
    /// </summary>
    public class WFServiceHostExtension : IExtension<ServiceHostBase>
    {
        WorkflowRuntime _workflowRuntime = new WorkflowRuntime();
        ExternalDataExchangeService _externalDataExchangeService = new ExternalDataExchangeService();

        public WFServiceHostExtension()
        {
            _workflowRuntime.AddService(new ManualWorkflowSchedulerService());
            _workflowRuntime.AddService(_externalDataExchangeService);
        }

        public WorkflowRuntime WorkflowRuntime
        {
            get { return _workflowRuntime; }
        }

        public ExternalDataExchangeService ExternalDataExchangeService
        {
            get { return _externalDataExchangeService; }
        }

        public void Attach(ServiceHostBase owner)
        {
            owner.Opening += delegate { _workflowRuntime.StartRuntime(); };
            owner.Closed += delegate { _workflowRuntime.StopRuntime(); };
        }

        public void Detach(ServiceHostBase owner)
        {
        }
    }
}
