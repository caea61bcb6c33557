/*
 * Declares the event that carries requests from the adapter into workflows.
 */
using System;
using System.Workflow.Activities;

namespace WelvaLix.WSTransfer.Adapters
{
    [ExternalDataExchange]
    public interface IWSTransferLocalServiceIn
    {
        event EventHandler<RequestEventArgs> Request;
    }

}
