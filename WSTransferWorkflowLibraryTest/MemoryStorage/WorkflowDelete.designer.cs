using System.Workflow.ComponentModel;
using System.Workflow.Activities;

namespace WSTransferWorkflowLibraryTest.MemoryStorage {
    partial class WorkflowDelete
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
            this.WSTransferDeleteResponse = new System.Workflow.Activities.CallExternalMethodActivity();
            this.MemoryStorageDelete = new System.Workflow.Activities.CodeActivity();
            this.WSTransferDeleteRequest = new System.Workflow.Activities.HandleExternalEventActivity();
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            // 
            // WSTransferDeleteResponse
            // 
            this.WSTransferDeleteResponse.InterfaceType = typeof(WelvaLix.WSTransfer.Adapters.IWSTransferLocalServiceOut);
            this.WSTransferDeleteResponse.MethodName = "RaiseResponseEvent";
            this.WSTransferDeleteResponse.Name = "WSTransferDeleteResponse";
            // 
            // activitybind1
            // 
            activitybind1.Name = "WorkflowDelete";
            activitybind1.Path = "WorkflowInstanceID";
            // 
            // workflowParameterBinding1
            // 
            workflowparameterbinding1.ParameterName = "workflowInstanceId";
            workflowparameterbinding1.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind1);
            // 
            // activitybind2
            // 
            activitybind2.Name = "WorkflowDelete";
            activitybind2.Path = "Resource";
            // 
            // workflowParameterBinding2
            // 
            workflowparameterbinding2.ParameterName = "resource";
            workflowparameterbinding2.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind2);
            // 
            // activitybind3
            // 
            activitybind3.Name = "WorkflowDelete";
            activitybind3.Path = "ResourceDescriptor";
            // 
            // workflowParameterBinding3
            // 
            workflowparameterbinding3.ParameterName = "rd";
            workflowparameterbinding3.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind3);
            this.WSTransferDeleteResponse.ParameterBindings.Add(workflowparameterbinding1);
            this.WSTransferDeleteResponse.ParameterBindings.Add(workflowparameterbinding2);
            this.WSTransferDeleteResponse.ParameterBindings.Add(workflowparameterbinding3);
            this.WSTransferDeleteResponse.MethodInvoking += new System.EventHandler(this.WSTransferDeleteResponse_Invoking);
            // 
            // MemoryStorageDelete
            // 
            this.MemoryStorageDelete.Name = "MemoryStorageDelete";
            this.MemoryStorageDelete.ExecuteCode += new System.EventHandler(this.MemoryStorageDelete_ExecuteCode);
            // 
            // WSTransferDeleteRequest
            // 
            this.WSTransferDeleteRequest.EventName = "Request";
            this.WSTransferDeleteRequest.InterfaceType = typeof(WelvaLix.WSTransfer.Adapters.IWSTransferLocalServiceIn);
            this.WSTransferDeleteRequest.Name = "WSTransferDeleteRequest";
            // 
            // activitybind4
            // 
            activitybind4.Name = "WorkflowDelete";
            activitybind4.Path = "RequestEvent";
            // 
            // workflowParameterBinding4
            // 
            workflowparameterbinding4.ParameterName = "e";
            workflowparameterbinding4.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind4);
            this.WSTransferDeleteRequest.ParameterBindings.Add(workflowparameterbinding4);
            this.WSTransferDeleteRequest.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.WSTransferDeleteRequest_Invoked);
            // 
            // WorkflowDelete
            // 
            this.Activities.Add(this.WSTransferDeleteRequest);
            this.Activities.Add(this.MemoryStorageDelete);
            this.Activities.Add(this.WSTransferDeleteResponse);
            this.Activities.Add(this.faultHandlersActivity1);
            this.Description = "Workflow for testing WS-Transfer Delete resource operation";
            this.Name = "WorkflowDelete";
            this.Initialized += new System.EventHandler(this.WorkflowDelete_Initialized);
            this.Completed += new System.EventHandler(this.WorkflowDelete_Completed);
            this.CanModifyActivities = false;

        }

        #endregion

        private CallExternalMethodActivity WSTransferDeleteResponse;
        private FaultHandlersActivity faultHandlersActivity1;
        private CodeActivity MemoryStorageDelete;
        private HandleExternalEventActivity WSTransferDeleteRequest;
    }
}
