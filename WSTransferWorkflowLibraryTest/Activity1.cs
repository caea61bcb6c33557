/*
 * Defines a reusable sequence activity whose single code step writes a marker line to the console
 * when it runs. That step's ExecuteCode event is also bound to this activity's own
 * codeActivity1_ExecuteCode1 event, so handlers that a containing workflow attaches to that event
 * run as well.
 */
using System;
using System.Dynamic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;


namespace WSTransferWorkflowLibraryTest
{
    public class Activity1 : SequenceActivity
    {
        public Activity1()
        {
            InitializeComponent();
        }

        private void codeActivity1_ExecuteCode(object sender, EventArgs e)
        {
            Console.WriteLine("\ncodeActivity1_ExecuteCode");
        }

        /// <summary>
        /// Children can only be added while CanModifyActivities is true, so Activities.Add must
        /// stay between the two assignments.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            System.Workflow.ComponentModel.ActivityBind activitybind1 = new System.Workflow.ComponentModel.ActivityBind();
            this.codeActivity1 = new System.Workflow.Activities.CodeActivity();
            // 
            // activitybind1
            // 
            activitybind1.Name = "Activity1";
            activitybind1.Path = "codeActivity1_ExecuteCode1";
            // 
            // codeActivity1
            // 
            this.codeActivity1.Name = "codeActivity1";
            this.codeActivity1.ExecuteCode += new System.EventHandler(this.codeActivity1_ExecuteCode);
            this.codeActivity1.SetBinding(System.Workflow.Activities.CodeActivity.ExecuteCodeEvent, activitybind1);
            // 
            // Activity1
            // 
            this.Activities.Add(this.codeActivity1);
            this.Name = "Activity1";
            this.CanModifyActivities = false;

        }

        private CodeActivity codeActivity1;

        /// <summary>
        /// Backing key for the bindable event; the add and remove accessors store subscribers under
        /// it through AddHandler and RemoveHandler.
        /// </summary>
        public static DependencyProperty codeActivity1_ExecuteCode1Event = System.Workflow.ComponentModel.DependencyProperty.Register("codeActivity1_ExecuteCode1", typeof(System.EventHandler), typeof(WSTransferWorkflowLibraryTest.Activity1));

        [Category("Handlers")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [ValidationOption(ValidationOption.Required)]
        public event System.EventHandler codeActivity1_ExecuteCode1
        {
            add
            {
                base.AddHandler(WSTransferWorkflowLibraryTest.Activity1.codeActivity1_ExecuteCode1Event, value);
            }
            remove
            {
                base.RemoveHandler(WSTransferWorkflowLibraryTest.Activity1.codeActivity1_ExecuteCode1Event, value);
            }
        }
    }
}
