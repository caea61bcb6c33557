/*
 * Replaces an existing resource, keyed by ResourceDescriptor.Id, in the same AppDomain-wide
 * in-memory store that the create workflow fills. Initialization finds or creates the synchronized
 * Hashtable named by Config["name"]. The Request event handler copies the instance id, descriptor
 * and resource into dependency properties. The code step overwrites the entry only if the key
 * already exists, optionally inside a dependent transaction that also sends to a local private
 * queue. The response call returns the same properties through parameter bindings, and a fault
 * handler set for FaultException is attached to the workflow.
 */
namespace WSTransferWorkflowLibraryTest.MemoryStorage {
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Collections;
    using System.Linq;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Serialization;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using System.Workflow.Activities.Rules;
    using WSTransfer = WelvaLix.WSTransfer.Adapters;
    using System.ServiceModel;
    using System.Collections.Specialized;
    
    public sealed class WorkflowPut : SequentialWorkflowActivity {
        
        private HandleExternalEventActivity WSTransferPutRequest;
        
        private CallExternalMethodActivity WSTransferPutResponse;
        
        private CodeActivity MemoryStoragePut;
        
        private FaultHandlersActivity faultHandlersActivity1;
        
        /// <summary>
        /// Matches FaultException and its derived types only. The plain Exception that
        /// MemoryStoragePut throws for a missing key is not of that type.
        /// </summary>
        private FaultHandlerActivity faultHandlerActivity1;  
                
        /// <summary>
        /// Activities run Request, store step, then Response, in that order. faultHandlersActivity1
        /// is added to Activities, where it holds handlers for faults raised by the sequence rather
        /// than running as a step. The bind paths name this class's properties, so renaming them
        /// stops the bindings from resolving.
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
            this.faultHandlerActivity1 = new System.Workflow.ComponentModel.FaultHandlerActivity();
            this.faultHandlersActivity1 = new System.Workflow.ComponentModel.FaultHandlersActivity();
            this.MemoryStoragePut = new System.Workflow.Activities.CodeActivity();
            this.WSTransferPutRequest = new System.Workflow.Activities.HandleExternalEventActivity();
            this.WSTransferPutResponse = new System.Workflow.Activities.CallExternalMethodActivity();
            // 
            // faultHandlerActivity1
            // 
            this.faultHandlerActivity1.FaultType = typeof(FaultException);
            this.faultHandlerActivity1.Name = "faultHandlerActivity1";
            // 
            // faultHandlersActivity1
            // 
            this.faultHandlersActivity1.Activities.Add(this.faultHandlerActivity1);
            this.faultHandlersActivity1.Name = "faultHandlersActivity1";
            this.WSTransferPutResponse.InterfaceType = typeof(WSTransfer.IWSTransferLocalServiceOut);
            this.WSTransferPutResponse.MethodName = "RaiseResponseEvent";
            this.WSTransferPutResponse.Name = "WSTransferPutResponse";
            activitybind1.Name = "WorkflowPut";
            activitybind1.Path = "WorkflowInstanceID";
            workflowparameterbinding1.ParameterName = "workflowInstanceId";
            workflowparameterbinding1.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind1);
            activitybind2.Name = "WorkflowPut";
            activitybind2.Path = "Resource";
            workflowparameterbinding2.ParameterName = "resource";
            workflowparameterbinding2.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind2);
            activitybind3.Name = "WorkflowPut";
            activitybind3.Path = "ResourceDescriptor";
            workflowparameterbinding3.ParameterName = "rd";
            workflowparameterbinding3.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind3);
            this.WSTransferPutResponse.ParameterBindings.Add(workflowparameterbinding1);
            this.WSTransferPutResponse.ParameterBindings.Add(workflowparameterbinding2);
            this.WSTransferPutResponse.ParameterBindings.Add(workflowparameterbinding3);
            this.WSTransferPutResponse.MethodInvoking += new System.EventHandler(this.WSTransferPutResponse_Invoking);
            // 
            // MemoryStoragePut
            // 
            this.MemoryStoragePut.Name = "MemoryStoragePut";
            this.MemoryStoragePut.ExecuteCode += new System.EventHandler(this.MemoryStoragePut_ExecuteCode);
            // 
            // WSTransferPutRequest
            // 
            this.WSTransferPutRequest.EventName = "Request";
            this.WSTransferPutRequest.InterfaceType = typeof(WSTransfer.IWSTransferLocalServiceIn);
            this.WSTransferPutRequest.Name = "WSTransferPutRequest";
            activitybind4.Name = "WorkflowPut";
            activitybind4.Path = "RequestEvent";
            workflowparameterbinding4.ParameterName = "e";
            workflowparameterbinding4.SetBinding(System.Workflow.ComponentModel.WorkflowParameterBinding.ValueProperty, activitybind4);
            this.WSTransferPutRequest.ParameterBindings.Add(workflowparameterbinding4);
            this.WSTransferPutRequest.Invoked += new System.EventHandler<System.Workflow.Activities.ExternalDataEventArgs>(this.WSTransferPutRequest_Invoked);
            // 
            // WorkflowPut
            // 
            this.Activities.Add(this.WSTransferPutRequest);
            this.Activities.Add(this.MemoryStoragePut);
            this.Activities.Add(this.WSTransferPutResponse);
            this.Activities.Add(faultHandlersActivity1);
            this.Description = "Workflow for testing WS-Transfer Put resource operation";
            this.Name = "WorkflowPut";
            this.Initialized += new System.EventHandler(this.WorkflowPut_Initialized);
            this.Completed += new System.EventHandler(this.WorkflowPut_Completed);
            this.CanModifyActivities = false;
        }
        
        /// <summary>
        /// Resolved in WorkflowPut_Initialized. With the same Config name as a create workflow,
        /// this is the same Hashtable object, so entries created there can be updated here.
        /// </summary>
        private Hashtable _storage = null;

        public WorkflowPut() {
            this.InitializeComponent();
        }

        public static DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(System.Collections.Specialized.HybridDictionary), typeof(WorkflowPut));
		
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
        /// Set through the binding of the Request event's e parameter, and read by
        /// WSTransferPutRequest_Invoked.
        /// </summary>
        private WSTransfer.RequestEventArgs _putRequestEvent = null;

        public WSTransfer.RequestEventArgs RequestEvent {
            get { return _putRequestEvent; }
            set { _putRequestEvent = value; }
        }
        
        private void WorkflowPut_Initialized(object sender, EventArgs e)
        {
            string name = Config["name"] as string;
            if(name == null) throw new Exception("Missing name of the Storage");

            // The locked re-read below keeps concurrent initializations from publishing two
            // different tables under one name. Config must hold a string under "name", or
            // initialization throws.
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
        
        private void WorkflowPut_Completed(object sender, EventArgs e)
        {
        }

        public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(WSTransfer.ResourceDescriptor), typeof(WorkflowPut));
		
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

        public static DependencyProperty WorkflowInstanceIDProperty = DependencyProperty.Register("WorkflowInstanceID", typeof(Guid), typeof(WorkflowPut));
		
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

        public static DependencyProperty ResourceProperty = DependencyProperty.Register("Resource", typeof(object), typeof(WorkflowPut));
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("This is the category which will be displayed in the Property Browser")]
        [Browsable(true)]
		[Description("This is the description which appears in the Property Browser")]
        public object Resource
        {
			get
            {
                return base.GetValue(ResourceProperty);
            }
			set
            {
                this.SetValue(ResourceProperty, value);
            }
        }
        
        /// <summary>
        /// Sets WorkflowInstanceID, ResourceDescriptor and Resource before MemoryStoragePut runs
        /// and before the response bindings read them. A null ResourceDescriptor makes the log line
        /// throw.
        /// </summary>
        private void WSTransferPutRequest_Invoked(object sender, System.Workflow.Activities.ExternalDataEventArgs e) {
            this.WorkflowInstanceID = e.InstanceId;
            this.ResourceDescriptor = this.RequestEvent.ResourceDescriptor;
            this.Resource = this.RequestEvent.Resource;
            Console.WriteLine("\nWSTransferPutRequest_Invoked, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
        }

        /// <summary>
        /// Update only: with a store of {"r1": A}, a put of B for Id "r1" leaves {"r1": B}. A put
        /// for "r2" throws "The Resource [rid=r2] doesn't exist in the storage" and adds nothing.
        /// </summary>
        private void MemoryStoragePut_ExecuteCode(object sender, EventArgs e)
        {
            Console.WriteLine("MemoryStoragePut_ExecuteCode, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
            System.Transactions.DependentTransaction tx = Config["TransactionDependentClone"] as System.Transactions.DependentTransaction;
            if(tx == null)
            {
                // Holding the lock across Contains and the assignment makes the check and the
                // write one step. No other code that locks this table can add or remove the key
                // between them.
                lock(this._storage)
                {
                    if(_storage.Contains(ResourceDescriptor.Id)) 
                    {
                        _storage[ResourceDescriptor.Id] = Resource;
                    }
                    else {
                        throw new Exception(String.Format("The Resource [rid={0}] doesn't exist in the storage", ResourceDescriptor.Id));
                    }
                }
            } else
                using(tx)
                {
                    // The scope makes tx ambient for the Automatic queue send. A missing key
                    // throws inside the scope, so ts.Complete is skipped and disposal rolls back
                    // the transaction and the queued message with it. tx.Complete is then skipped,
                    // and using(tx) disposes the clone.
                    using(System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope(tx))
                    {
						{		//under "Automatic" transaction 
							using (System.Messaging.MessageQueue q = new System.Messaging.MessageQueue(".\\private$\\wcfwf"))
							using (System.Messaging.Message message = new System.Messaging.Message(DateTime.Now, new System.Messaging.BinaryMessageFormatter()))
							q.Send(message, "MemoryStorageGet_ExecuteCode", System.Messaging.MessageQueueTransactionType.Automatic);
							lock(this._storage)
							{
								if(_storage.Contains(ResourceDescriptor.Id)) 
								{
									_storage[ResourceDescriptor.Id] = Resource;
								}
								else {
									throw new Exception(String.Format("The Resource [rid={0}] doesn't exist in the storage", ResourceDescriptor.Id));
								}
							}
							ts.Complete();
						}
					}
                    // Marks the dependent clone's work as done, so its root transaction can go on
                    // to commit.
                    tx.Complete();
                    Console.WriteLine("MemoryStoragePut_ExecuteCode, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
                }
            }

        /// <summary>
        /// Runs just before RaiseResponseEvent is called with the bound instance id, resource and
        /// descriptor.
        /// </summary>
        private void WSTransferPutResponse_Invoking(object sender, EventArgs e)
        {
            Console.WriteLine("WSTransferPutResponse_Invoking, wf={0}, rd={1}", this.WorkflowInstanceID, this.ResourceDescriptor.Id);
        }

        public static DependencyProperty faultHandlerActivity1_Fault1Property = DependencyProperty.Register("faultHandlerActivity1_Fault1", typeof(System.Exception), typeof(WorkflowPut));
		
		[ValidationOption(ValidationOption.Optional)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Misc")]
        public System.Exception faultHandlerActivity1_Fault1
        {
			get
            {
                return ((System.Exception)(this.GetValue(faultHandlerActivity1_Fault1Property)));
            }
			set
            {
                this.SetValue(faultHandlerActivity1_Fault1Property, value);
            }
        }
        
        private void ExceptionCode_ExecuteCode(object sender, EventArgs e)
        {
            Console.WriteLine("\nExceptionCode_ExecuteCode");
        }
    }
}
