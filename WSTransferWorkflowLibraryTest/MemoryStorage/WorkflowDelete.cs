/*
 * Handles one WS-Transfer delete against an in-memory table shared through AppDomain data. On
 * Initialized, Config["name"] picks the table and creates it once per name, so every workflow
 * given the same name sees the same entries. The activities then run in order. The Request event
 * fills RequestEvent, and its Invoked handler copies the instance id and descriptor. The code step
 * removes the entry into Resource. The response call passes WorkflowInstanceID, Resource and
 * ResourceDescriptor as workflowInstanceId, resource and rd. A missing id throws in the code step,
 * so the response activity does not run.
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
using WelvaLix.WSTransfer.Adapters;

namespace WSTransferWorkflowLibraryTest.MemoryStorage
{
    public sealed partial class WorkflowDelete: SequentialWorkflowActivity
    {
		/// <summary>
		/// InitializeComponent must run first: it builds the activity tree and hooks the
		/// Initialized and Completed handlers.
		/// </summary>
		public WorkflowDelete()
        {
            InitializeComponent();
            Console.WriteLine("\nWorkflowDelete has been initiated");
        }

		/// <summary>
		/// Only the "name" key is read; a null Config makes Config["name"] throw
		/// NullReferenceException during initialization.
		/// </summary>
		public static DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(HybridDictionary), typeof(WorkflowDelete));
		[DescriptionAttribute("This is the description which appears in the Property Browser")]
		[CategoryAttribute("Config properties")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public HybridDictionary Config
		{
			get { return ((HybridDictionary)(base.GetValue(WorkflowDelete.ConfigProperty))); }
			set { base.SetValue(WorkflowDelete.ConfigProperty, value); }
        }

        /// <summary>
        /// Assigned once in WorkflowDelete_Initialized and then shared with every other workflow
        /// registered under the same name.
        /// </summary>
        Hashtable _storage = null;

		/// <summary>
		/// Plain field rather than a dependency property; the request activity's "e" parameter
		/// binding writes the event arguments here through RequestEvent.
		/// </summary>
		RequestEventArgs _deleteRequestEvent = null;
		public RequestEventArgs RequestEvent
		{
			get
			{
				return _deleteRequestEvent;
			}
			set
			{
				_deleteRequestEvent = value;
			}
		}

        /// <summary>
        /// Uses double-checked creation of the shared table. Two workflows starting together can
        /// both read null for "store". A takes the lock and registers a table. B then locks,
        /// re-reads, finds A's table and uses it. Without the second read, B would replace A's
        /// table and hide A's entries from later lookups.
        /// </summary>
        private void WorkflowDelete_Initialized(object sender, EventArgs e)
        {
            String name = Config["name"] as String;
            // The as cast yields null both for a missing key and for a non-string value, and
            // either case fails here.
            if (name == null)
                throw new Exception("Missing name of the Storage");

            _storage = AppDomain.CurrentDomain.GetData(name) as Hashtable;
            if (_storage == null)
                lock (AppDomain.CurrentDomain)
                {
                    _storage = AppDomain.CurrentDomain.GetData(name) as Hashtable;
                    if (_storage == null)
                    {
                        // The synchronized wrapper covers only single calls, so compound
                        // check-and-remove steps still lock it explicitly.
                        _storage = Hashtable.Synchronized(new Hashtable());
                        AppDomain.CurrentDomain.SetData(name, _storage);
                    }
                }
        }

        private void WorkflowDelete_Completed(object sender, EventArgs e)
        {

        }

		#region Workflow properties

		/// <summary>
		/// Its Id is the table key, and the whole descriptor is returned to the caller as the rd
		/// parameter.
		/// </summary>
		public static DependencyProperty ResourceDescriptorProperty = DependencyProperty.Register("ResourceDescriptor", typeof(ResourceDescriptor), typeof(WorkflowDelete));
		[DescriptionAttribute("This is the description which appears in the Property Browser")]
		[CategoryAttribute("This is the category which will be displayed in the Property Browser")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ResourceDescriptor ResourceDescriptor
		{
			get { return ((ResourceDescriptor)(base.GetValue(WorkflowDelete.ResourceDescriptorProperty))); }
			set { base.SetValue(WorkflowDelete.ResourceDescriptorProperty, value); }
		}

		public static DependencyProperty WorkflowInstanceIDProperty = DependencyProperty.Register("WorkflowInstanceID", typeof(System.Guid), typeof(WorkflowDelete));
		[DescriptionAttribute("This is the description which appears in the Property Browser")]
		[CategoryAttribute("This is the category which will be displayed in the Property Browser")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public System.Guid WorkflowInstanceID
		{
			get { return ((System.Guid)(base.GetValue(WorkflowDelete.WorkflowInstanceIDProperty))); }
			set { base.SetValue(WorkflowDelete.WorkflowInstanceIDProperty, value); }
        }

        /// <summary>
        /// Cleared when the request arrives, set to the removed value by the delete step, and then
        /// sent as the resource parameter.
        /// </summary>
        public static DependencyProperty ResourceProperty = DependencyProperty.Register("Resource", typeof(object), typeof(WorkflowDelete));
        [DescriptionAttribute("This is the description which appears in the Property Browser")]
        [CategoryAttribute("This is the category which will be displayed in the Property Browser")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public object Resource   
        {
            get { return  base.GetValue(WorkflowDelete.ResourceProperty) ;}
            set { base.SetValue(WorkflowDelete.ResourceProperty, value); }
        }

		#endregion

		/// <summary>
		/// Relies on RequestEvent already holding the bound event arguments. Resetting Resource
		/// keeps any earlier value out of the response.
		/// </summary>
		private void WSTransferDeleteRequest_Invoked(object sender, ExternalDataEventArgs e)
		{
            WorkflowInstanceID = e.InstanceId;
			ResourceDescriptor = RequestEvent.ResourceDescriptor;
            Resource = null;
            
			Console.WriteLine("WSTransferDeleteRequest_Invoked, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);
		}

		/// <summary>
		/// Looks up ResourceDescriptor.Id under the table lock, copies the stored value into
		/// Resource and removes the entry. An unknown id throws, and the fault handlers take over.
		/// </summary>
		private void MemoryStorageDelete_ExecuteCode(object sender, EventArgs e)
		{
            Console.WriteLine("MemoryStorageDelete_ExecuteCode, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);
			// Holding the lock across Contains, the indexer and Remove keeps the check, the read
			// and the removal consistent against other workflows.
			lock (_storage)
			{
				if (_storage.Contains(ResourceDescriptor.Id))
				{
					Resource = _storage[ResourceDescriptor.Id];
					_storage.Remove(ResourceDescriptor.Id);
					return;
				}
			}
			// Reached only when the id is absent, after the lock has been released.
			throw new Exception(String.Format("The Resource [rid={0}] doesn't exist in the storage", ResourceDescriptor.Id));
        }
        
		/// <summary>
		/// Raised just before RaiseResponseEvent is called with the three bound parameters; it only
		/// logs.
		/// </summary>
		private void WSTransferDeleteResponse_Invoking(object sender, EventArgs e)
		{
            Console.WriteLine("WSTransferDeleteResponse_Invoking, wf={0}, rd={1}", WorkflowInstanceID, ResourceDescriptor.Id);
        }

		#region Faults Handling

		public static DependencyProperty faultHandlerActivity1_Fault1Property = System.Workflow.ComponentModel.DependencyProperty.Register("faultHandlerActivity1_Fault1", typeof(System.Exception), typeof(WorkflowDelete));

		[System.ComponentModel.Category("Misc")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[ValidationOption(ValidationOption.Optional)]
		public System.Exception faultHandlerActivity1_Fault1
		{
			get
			{
				return ((System.Exception)(base.GetValue(WorkflowDelete.faultHandlerActivity1_Fault1Property)));
			}
			set
			{
				base.SetValue(WorkflowDelete.faultHandlerActivity1_Fault1Property, value);
			}
		}

		private void ExceptionCode_ExecuteCode(object sender, EventArgs e)
		{
            Console.WriteLine("\nExceptionCode_ExecuteCode");
		}

		#endregion
	}
}
