using System.Workflow.ComponentModel;
using System.Workflow.Activities;

namespace WSTransferWorkflowLibraryTest.MemoryStorage {
    partial class WorkflowGet
    {
        #region Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            System.Workflow.ComponentModel.ActivityBind activitybind1 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding1 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            System.Workflow.ComponentModel.ActivityBind activitybind2 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding2 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            System.Workflow.ComponentModel.ActivityBind activitybind3 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding3 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            System.Workflow.ComponentModel.ActivityBind activitybind4 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding4 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            this.faultHandlersActivity1 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.cancellationHandlerActivity1 = new System.Workflow.ComponentModel.CancellationHandlerActivity();
            this.WSTransferGetResponse = new System.Workflow.Activities.CallExternalMethodActivity();
            this.MemoryStorageGet = new System.Workflow.Activities.CodeActivity();
            this.WSTransferGetRequest = new System.Workflow.Activities.HandleExternalEventActivity();
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            // 
            // cancellationHandlerActivity1
            // 
            this.cancellationHandlerActivity1.Name = "cancellationHandlerActivity1";
            // 
            // WSTransferGetResponse
            // 
            this.WSTransferGetResponse.InterfaceType = typeof(WelvaLix.WSTransfer.Adapters.IWSTransferLocalServiceOut);
            this.WSTransferGetResponse.MethodName = "RaiseResponseEvent";
            this.WSTransferGetResponse.Name = "WSTransferGetResponse";
            // 
            // activitybind1
            // 
            activitybind1.Name = "WorkflowGet";
            activitybind1.Path = "WorkflowInstanceID";
            // 
            // workflowParameterBinding1
            // 
            workflowparameterbinding1.ParameterName = "workflowInstanceId";
            workflowparameterbinding1.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind1);
            // 
            // activitybind2
            // 
            activitybind2.Name = "WorkflowGet";
            activitybind2.Path = "Resource";
            // 
            // workflowParameterBinding2
            // 
            workflowparameterbinding2.ParameterName = "resource";
            workflowparameterbinding2.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind2);
            // 
            // activitybind3
            // 
            activitybind3.Name = "WorkflowGet";
            activitybind3.Path = "ResourceDescriptor";
            // 
            // workflowParameterBinding3
            // 
            workflowparameterbinding3.ParameterName = "rd";
            workflowparameterbinding3.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind3);
            this.WSTransferGetResponse.ParameterBindings.Add(workflowparameterbinding1);
            this.WSTransferGetResponse.ParameterBindings.Add(workflowparameterbinding2);
            this.WSTransferGetResponse.ParameterBindings.Add(workflowparameterbinding3);
            this.WSTransferGetResponse.MethodInvoking += new System.EventHandler(this.WSTransferGetResponse_Invoking);
            // 
            // MemoryStorageGet
            // 
            this.MemoryStorageGet.Name = "MemoryStorageGet";
            this.MemoryStorageGet.ExecuteCode += new System.EventHandler(this.MemoryStorageGet_ExecuteCode);
            // 
            // WSTransferGetRequest
            // 
            this.WSTransferGetRequest.EventName = "Request";
            this.WSTransferGetRequest.InterfaceType = typeof(WelvaLix.WSTransfer.Adapters.IWSTransferLocalServiceIn);
            this.WSTransferGetRequest.Name = "WSTransferGetRequest";
            // 
            // activitybind4
            // 
            activitybind4.Name = "WorkflowGet";
            activitybind4.Path = "RequestEvent";
            // 
            // workflowParameterBinding4
            // 
            workflowparameterbinding4.ParameterName = "e";
            workflowparameterbinding4.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind4);
            this.WSTransferGetRequest.ParameterBindings.Add(workflowparameterbinding4);
            this.WSTransferGetRequest.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.WSTransferGetRequest_Invoked);
            // 
            // WorkflowGet
            // 
            this.Activities.Add(this.WSTransferGetRequest);
            this.Activities.Add(this.MemoryStorageGet);
            this.Activities.Add(this.WSTransferGetResponse);
            this.Activities.Add(this.cancellationHandlerActivity1);
            this.Activities.Add(this.faultHandlersActivity1);
            this.Description = "Workflow for testing WS-Transfer Get resource operation";
            this.Name = "WorkflowGet";
            this.Initialized += new System.EventHandler(this.WorkflowGet_Initialized);
            this.Completed += new System.EventHandler(this.WorkflowGet_Completed);
            this.CanModifyActivities = false;

        }

        #endregion

        private CancellationHandlerActivity cancellationHandlerActivity1;
        private CallExternalMethodActivity WSTransferGetResponse;
        private CodeActivity MemoryStorageGet;
        private HandleExternalEventActivity WSTransferGetRequest;
        private FaultHandlersActivity faultHandlersActivity1;
    }
}
