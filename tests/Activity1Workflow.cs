using System;
using System.Collections.Specialized;
using System.Workflow.Activities;
using WSTransferWorkflowLibraryTest;

namespace Tests
{
    /// <summary>
    /// Activity1 in a workflow of its own, with a handler bound to its codeActivity1_ExecuteCode1.
    /// It answers no request, so a host configured with it times the request out.
    /// </summary>
    public sealed class Activity1Workflow : SequentialWorkflowActivity
    {
        public Activity1Workflow()
        {
            Activity1 activity1 = new Activity1();
            activity1.codeActivity1_ExecuteCode1 += delegate { Console.WriteLine("bound handler"); };
            Activities.Add(activity1);
            Name = "Activity1Workflow";
        }

        public HybridDictionary Config { get; set; }
    }
}
