/*
 * Declares the method that workflows call to send a response back to the adapter.
 */
using System;
using System.Workflow.Activities;

namespace WelvaLix.WSTransfer.Adapters
{
    [ExternalDataExchange]
    public interface IWSTransferLocalServiceOut
    {
        void RaiseResponseEvent(Guid workflowInstanceId, ResourceDescriptor rd, Object resource);
    }

}
