/*
 * Handles one WS-Transfer get against a named in-memory table kept in AppDomain data, reading the
 * entry without removing it. Initialization picks or creates the table from Config["name"]. The
 * Request event then fills RequestEvent, and the Invoked handler copies the id, the descriptor and
 * the caller's resource. The code step replaces Resource with the stored value, and the response
 * call returns workflowInstanceId, resource and rd. When Config carries a DependentTransaction
 * under "TransactionDependentClone", the read runs inside that transaction together with a
 * transactional queue send.
 */
using System;
using System.Dynamic;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using System.Messaging;
using System.Transactions;
using WelvaLix.WSTransfer.Adapters;

namespace WSTransferWorkflowLibraryTest.MemoryStorage
{
    public sealed partial class WorkflowGet: SequentialWorkflowActivity
    {
		public WorkflowGet()
        {
            InitializeComponent();
            Console.WriteLine("\nWorkflowGet has been initiated");
        }

		/// <summary>
		/// Supplies "name" to pick the table and, optionally, "TransactionDependentClone". Because
		/// of the as cast, a value of any other type under that key counts as absent.
		/// </summary>
		public static DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(HybridDictionary), typeof(WorkflowGet));
		[DescriptionAttribute("This is the description which appears in the Property Browser")]
		[CategoryAttribute("Config properties")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public HybridDictionary Config
		{
			get { return ((HybridDictionary)(base.GetValue(WorkflowGet.ConfigProperty))); }
			set { base.SetValue(WorkflowGet.ConfigProperty, value); }
        }

        Hashtable _storage = null;

		RequestEventArgs _getRequestEvent = null;
		public RequestEventArgs RequestEvent
		{
			get
			{
				return _getRequestEvent;
			}
			set
			{
				_getRequestEvent = value;
			}
		}

        /// <summary>
        /// Uses the same double-checked creation as the delete workflow. Because the key is only
        /// the name string, workflows configured with the same name read and change one table.
        /// </summary>
        private void WorkflowGet_Initialized(object sender, EventArgs e)
        {
            String name = Config["name"] as String;
            if (name == null)
                throw new Exception("Missing name of the Storage");

            _storage = AppDomain.CurrentDomain.GetData(name) as Hashtable;
            if (_storage == null)
                lock (AppDomain.CurrentDomain)
                {
                    _storage = AppDomain.CurrentDomain.GetData(name) as Hashtable;
                    if (_storage == null)
                    {
                        _storage = Hashtable.Synchronized(new Hashtable());
                        AppDomain.CurrentDomain.SetData(name, _storage);
                    }
                }
        }

        private void WorkflowGet_Completed(object sender, EventArgs e)
        {

        }

		#region Workflow properties

		public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(ResourceDescriptor), typeof(WorkflowGet));
		[DescriptionAttribute("This is the description which appears in the Property Browser")]
		[CategoryAttribute("This is the category which will be displayed in the Property Browser")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ResourceDescriptor ResourceDescriptor
		{
			get { return ((ResourceDescriptor)(base.GetValue(WorkflowGet.ResourceDescriptorProperty))); }
			set { base.SetValue(WorkflowGet.ResourceDescriptorProperty, value); }
		}

        public static DependencyProperty WorkflowInstanceIDProperty = DependencyProperty.Register("WorkflowInstanceID", typeof(System.Guid), typeof(WorkflowGet));
        [DescriptionAttribute("This is the description which appears in the Property Browser")]
        [CategoryAttribute("This is the category which will be displayed in the Property Browser")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Guid WorkflowInstanceID
        {
            get { return ((System.Guid)(base.GetValue(WorkflowGet.WorkflowInstanceIDProperty))); }
            set { base.SetValue(WorkflowGet.WorkflowInstanceIDProperty, value); }
        }

		public static DependencyProperty ResourceProperty = DependencyProperty.Register("Resource", typeof(object), typeof(WorkflowGet));
		[DescriptionAttribute("This is the description which appears in the Property Browser")]
		[CategoryAttribute("This is the category which will be displayed in the Property Browser")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public object Resource
		{
			get { return base.GetValue(WorkflowGet.ResourceProperty); }
			set { base.SetValue(WorkflowGet.ResourceProperty, value); }
		}

		#endregion

		private void WSTransferGetRequest_Invoked(object sender, ExternalDataEventArgs e)
		{
            WorkflowInstanceID = e.InstanceId;
			ResourceDescriptor = RequestEvent.ResourceDescriptor;
			// The caller's resource survives only until the storage step runs: on success it is
			// overwritten, and on a missing id the step throws before any response.
			Resource = RequestEvent.Resource;
            Console.WriteLine("WSTransferGetRequest_Invoked, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);
		}

		private void MemoryStorageGet_ExecuteCode(object sender, EventArgs e)
		{
            Console.WriteLine("MemoryStorageGet_ExecuteCode, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);

            #region Transactions management
            // Without a transaction the method reads under the lock and returns, or throws for a
            // missing id; the entry stays in the table.
            DependentTransaction tx = Config["TransactionDependentClone"] as DependentTransaction;
            if (tx == null)
            {
                lock (_storage)
                {
                    if (_storage.Contains(ResourceDescriptor.Id))
                    {
                        Resource = _storage[ResourceDescriptor.Id];
                        return;
                    }
                }
                throw new Exception(String.Format("The Resource [rid={0}] doesn't exist in the storage", ResourceDescriptor.Id));
            }

            // Disposes the dependent clone on every exit, including when the lookup below throws.
            using (tx)
            {
                // The scope makes tx the ambient transaction. If the lookup throws, Complete is
                // skipped and disposing the scope rolls the transaction back, which also withdraws
                // the queued message.
                using (TransactionScope scope = new TransactionScope(tx))
                {
                    // Both usings cover only the Send statement, so queue and message are disposed
                    // right after it. MessageQueueTransactionType.Automatic enlists the send in
                    // the ambient transaction, so the message, whose body is the current time,
                    // reaches the local private queue only if the transaction commits.
                    using (MessageQueue queue = new MessageQueue(".\\private$\\wcfwf"))
                    using (System.Messaging.Message message = new Message(System.DateTime.Now, new BinaryMessageFormatter()))
                    queue.Send(message, "MemoryStorageGet_ExecuteCode", MessageQueueTransactionType.Automatic);

                    // A rollback does not undo the assignment to Resource; the queue send is the
                    // only transactional work in this block.
                    lock (_storage)
                    {
                        if (_storage.Contains(ResourceDescriptor.Id))
                        {
                            Resource = _storage[ResourceDescriptor.Id];
                        }
                        else
                            throw new Exception(String.Format("The Resource [rid={0}] doesn't exist in the storage", ResourceDescriptor.Id));
                    }
                    // Reached only after the entry was found, marking the scope's work as
                    // successful.
                    scope.Complete();
                }
                // Tells the transaction that this dependent clone has finished its work; the
                // commit itself is decided by whoever owns the root transaction.
                tx.Complete();
                Console.WriteLine("MemoryStorageGet_ExecuteCode, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);
            }
            #endregion
        }

        /// <summary>
        /// Raised just before RaiseResponseEvent is called with the bound parameters; it only logs.
        /// </summary>
        private void WSTransferGetResponse_Invoking(object sender, EventArgs e)
        {
            Console.WriteLine("WSTransferGetResponse_Invoking, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);
        }

        #region Faults Handling

        public static DependencyProperty faultHandlerActivity1_Fault1Property = System.Workflow.ComponentModel.DependencyProperty.Register("faultHandlerActivity1_Fault1", typeof(System.Exception), typeof(WorkflowGet));

        [System.ComponentModel.Category("Misc")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Optional)]
        public System.Exception faultHandlerActivity1_Fault1
        {
            get
            {
                return ((System.Exception)(base.GetValue(WorkflowGet.faultHandlerActivity1_Fault1Property)));
            }
            set
            {
                base.SetValue(WorkflowGet.faultHandlerActivity1_Fault1Property, value);
            }
        }

        private void ExceptionCode_ExecuteCode(object sender, EventArgs e)
        {
            Console.WriteLine("\nExceptionCode_ExecuteCode");
        }

        #endregion
    }
}
