/*
 * Creates one resource in an in-memory store that is shared across the AppDomain, as a three-step
 * sequential workflow. On initialization it finds or creates a synchronized Hashtable stored as
 * AppDomain data under Config["name"]. The Request event handler copies the instance id,
 * descriptor and resource from RequestEvent into dependency properties. The code step then adds
 * the resource under ResourceDescriptor.Id, optionally inside a dependent transaction that also
 * sends a message to a local private queue. The response call passes the same properties out
 * through parameter bindings.
 */
namespace WSTransferWorkflowLibraryTest.MemoryStorage {
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Collections;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Serialization;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using System.Workflow.Activities.Rules;
    using WSTransfer = WelvaLix.WSTransfer.Adapters;
    using System.Collections.Specialized;
    
    public sealed class WorkflowCreate : SequentialWorkflowActivity {
        private CallExternalMethodActivity WSTransferCreateResponse;

        private CodeActivity MemoryStorageCreate;

        private HandleExternalEventActivity WSTransferCreateRequest;
        

        /// <summary>
        /// Resolved in WorkflowCreate_Initialized. Every workflow whose Config names the same store
        /// gets this same Hashtable object, so locking it serializes access across workflows.
        /// </summary>
        private Hashtable _storage = null;

        public WorkflowCreate() {            
            this.InitializeComponent();
            Console.WriteLine("\nWorkflowCreate has been initiated");
        }

        public static DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(System.Collections.Specialized.HybridDictionary), typeof(WorkflowCreate));
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Config properties")]
        [Browsable(true)]
		[Description("This is the description which appears in the Property Browser")]
        public HybridDictionary Config
        {
			get
            {
                return ((HybridDictionary)(this.GetValue(ConfigProperty)));
            }
			set
            {
                this.SetValue(ConfigProperty, value);
            }
        }
        
        /// <summary>
        /// Filled through the parameter binding for the Request event's e argument.
        /// WSTransferCreateRequest_Invoked reads its ResourceDescriptor and Resource, so it must be
        /// non-null by then.
        /// </summary>
        private WSTransfer.RequestEventArgs _requestEvent = null;

        public WSTransfer.RequestEventArgs RequestEvent {
            get { return _requestEvent; }
            set { _requestEvent = value; }
        }
        
        /// <summary>
        /// Config must be set and hold a string under "name" before initialization. A missing or
        /// non-string value throws, and a null Config throws on the indexer.
        /// </summary>
        private void WorkflowCreate_Initialized(object sender, EventArgs e)
        {
            string name = Config["name"] as string;
            if(name == null) throw new Exception("Missing name of the Storage");

            // Double-checked lookup: the unlocked read skips the lock once the store exists. The
            // re-read under the lock keeps two workflows that initialize at once from each
            // creating and publishing a different Hashtable under one name.
            _storage = AppDomain.CurrentDomain.GetData(name) as Hashtable;
            
            if(_storage == null)
            {
                lock(AppDomain.CurrentDomain)
                {
                    _storage = AppDomain.CurrentDomain.GetData(name) as Hashtable;
                    if(_storage == null) 
                    { 
                        _storage = Hashtable.Synchronized(new Hashtable());
                        AppDomain.CurrentDomain.SetData(name, _storage);
                    }
                }
            }
        }
        
        private void WorkflowCreate_Completed(object sender, EventArgs e)
        {
        }

        public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(WSTransfer.ResourceDescriptor), typeof(WorkflowCreate));
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("This is the category which will be displayed in the Property Browser")]
        [Browsable(true)]
		[Description("This is the description which appears in the Property Browser")]
        public WSTransfer.ResourceDescriptor ResourceDescriptor
        {
			get
            {
                return ((WSTransfer.ResourceDescriptor)(this.GetValue(ResourceDescriptorProperty)));
            }
			set
            {
                this.SetValue(ResourceDescriptorProperty, value);
            }
        }

        public static DependencyProperty WorkflowInstanceIDProperty = DependencyProperty.Register("WorkflowInstanceID", typeof(Guid), typeof(WorkflowCreate));
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("This is the category which will be displayed in the Property Browser")]
        [Browsable(true)]
		[Description("This is the description which appears in the Property Browser")]
        public Guid WorkflowInstanceID
        {
			get
            {
                return ((Guid)(this.GetValue(WorkflowInstanceIDProperty)));
            }
			set
            {
                this.SetValue(WorkflowInstanceIDProperty, value);
            }
        }

        public static DependencyProperty ResourceProperty = DependencyProperty.Register("Resource", typeof(object), typeof(WorkflowCreate));
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("This is the category which will be displayed in the Property Browser")]
        [Browsable(true)]
		[Description("This is the description which appears in the Property Browser")]
        public object Resource
        {
			get
            {
                return GetValue(ResourceProperty);
            }
			set
            {
                this.SetValue(ResourceProperty, value);
            }
        }

        /// <summary>
        /// Runs when the Request event arrives. After it, WorkflowInstanceID, ResourceDescriptor
        /// and Resource are set, and both MemoryStorageCreate and the response bindings rely on
        /// them. A null ResourceDescriptor makes the log line throw.
        /// </summary>
        private void WSTransferCreateRequest_Invoked(object sender, System.Workflow.Activities.ExternalDataEventArgs e) {
            this.WorkflowInstanceID = e.InstanceId;
            this.ResourceDescriptor = this.RequestEvent.ResourceDescriptor;
            this.Resource = this.RequestEvent.Resource;
            Console.WriteLine("WSTransferCreateRequest_Invoked, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
        }

        /// <summary>
        /// Hashtable.Add throws on a key already present. For example, a second create for Id "r1"
        /// in the same store throws ArgumentException, and the workflow faults before the response
        /// is sent.
        /// </summary>
        private void MemoryStorageCreate_ExecuteCode(object sender, EventArgs e) {
            System.Transactions.DependentTransaction tx = Config["TransactionDependentClone"] as System.Transactions.DependentTransaction;
            if (tx == null) {
                lock(_storage)
                {
                    _storage.Add(ResourceDescriptor.Id, Resource);
                }
                Console.WriteLine("MemoryStorageCreate_ExecuteCode, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
            } else
                using(tx)
                {
                    // The scope makes tx the ambient transaction, which the Automatic send enlists
                    // in. If anything throws before ts.Complete, disposing the scope rolls the
                    // transaction back and the queued message with it. tx.Complete is then
                    // skipped, and using(tx) still disposes the clone.
                    using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope(tx)) 
                    {
						{		//under "Automatic" transaction 
							using (System.Messaging.MessageQueue q = new System.Messaging.MessageQueue(".\\private$\\wcfwf"))
							using (System.Messaging.Message message = new System.Messaging.Message(DateTime.Now, new System.Messaging.BinaryMessageFormatter()))
							q.Send(message, "MemoryStorageCreate_ExecuteCode", System.Messaging.MessageQueueTransactionType.Automatic);
							lock(_storage) 
							{
								_storage.Add(ResourceDescriptor.Id, Resource);
							}
							ts.Complete();
						}
					}
                    // Completing the dependent clone tells its root transaction that this work is
                    // done, which the root needs before it can commit.
                    tx.Complete();
                    Console.WriteLine("MemoryStorageCreate_ExecuteCode, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
                }
            }

        private void WSTransferCreateResponse_Invoking(object sender, EventArgs e)
        {
            Console.WriteLine("WSTransferCreateResponse_Invoking, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
        }

        /// <summary>
        /// Activities run in the order added: the Request wait, the store step, then the response
        /// call. The ActivityBind paths name this workflow's properties, so renaming
        /// WorkflowInstanceID, Resource, ResourceDescriptor or RequestEvent stops the bindings from
        /// resolving.
        /// </summary>
        private void InitializeComponent() {
            this.CanModifyActivities = true;
            System.Workflow.ComponentModel.ActivityBind activitybind1 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding1 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            System.Workflow.ComponentModel.ActivityBind activitybind2 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding2 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            System.Workflow.ComponentModel.ActivityBind activitybind3 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding3 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            System.Workflow.ComponentModel.ActivityBind activitybind4 = new System.Workflow.ComponentModel.ActivityBind();
            System.Workflow.ComponentModel.WorkflowParameterBinding workflowparameterbinding4 = new System.Workflow.ComponentModel.WorkflowParameterBinding();
            this.WSTransferCreateResponse = new System.Workflow.Activities.CallExternalMethodActivity();
            this.MemoryStorageCreate = new System.Workflow.Activities.CodeActivity();
            this.WSTransferCreateRequest = new System.Workflow.Activities.HandleExternalEventActivity();
            // 
            // WSTransferCreateResponse
            // 
            this.WSTransferCreateResponse.InterfaceType = typeof(WSTransfer.IWSTransferLocalServiceOut);
            this.WSTransferCreateResponse.MethodName = "RaiseResponseEvent";
            this.WSTransferCreateResponse.Name = "WSTransferCreateResponse";
            activitybind1.Name = "WorkflowCreate";
            activitybind1.Path = "WorkflowInstanceID";
            workflowparameterbinding1.ParameterName = "workflowInstanceId";
            workflowparameterbinding1.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind1);
            activitybind2.Name = "WorkflowCreate";
            activitybind2.Path = "Resource";
            workflowparameterbinding2.ParameterName = "resource";
            workflowparameterbinding2.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind2);
            activitybind3.Name = "WorkflowCreate";
            activitybind3.Path = "ResourceDescriptor";
            workflowparameterbinding3.ParameterName = "rd";
            workflowparameterbinding3.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind3);
            this.WSTransferCreateResponse.ParameterBindings.Add(workflowparameterbinding1);
            this.WSTransferCreateResponse.ParameterBindings.Add(workflowparameterbinding2);
            this.WSTransferCreateResponse.ParameterBindings.Add(workflowparameterbinding3);
            this.WSTransferCreateResponse.MethodInvoking += new System.EventHandler(this.WSTransferCreateResponse_Invoking);
            // 
            // MemoryStorageCreate
            // 
            this.MemoryStorageCreate.Name = "MemoryStorageCreate";
            this.MemoryStorageCreate.ExecuteCode += new System.EventHandler(this.MemoryStorageCreate_ExecuteCode);

            // 
            // WSTransferCreateRequest
            // 
            this.WSTransferCreateRequest.EventName = "Request";
            this.WSTransferCreateRequest.InterfaceType = typeof(WSTransfer.IWSTransferLocalServiceIn);
            this.WSTransferCreateRequest.Name = "WSTransferCreateRequest";
            activitybind4.Name = "WorkflowCreate";
            activitybind4.Path = "RequestEvent";
            workflowparameterbinding4.ParameterName = "e";
            workflowparameterbinding4.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind4);
            this.WSTransferCreateRequest.ParameterBindings.Add(workflowparameterbinding4);
            this.WSTransferCreateRequest.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.WSTransferCreateRequest_Invoked);
            // 
            // WorkflowCreate
            // 
            this.Activities.Add(this.WSTransferCreateRequest);
            this.Activities.Add(this.MemoryStorageCreate);
            this.Activities.Add(this.WSTransferCreateResponse);

            this.Description = "Workflow for testing WS-Transfer Create Resource";
            this.Name = "WorkflowCreate";
            this.Initialized += new System.EventHandler(this.WorkflowCreate_Initialized);
            this.Completed += new System.EventHandler(this.WorkflowCreate_Completed);
            this.CanModifyActivities = false;
        }
    }
}
