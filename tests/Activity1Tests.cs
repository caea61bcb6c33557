/*
 * Runs Activity1Workflow on a runtime with a manual scheduler and checks, from captured console
 * output, that its code step and then its bound handler run. Start only schedules, and RunWorkflow
 * runs the steps on the test thread. The console writer is restored even if the run throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using Xunit;

namespace Tests
{
    public class Activity1Tests
    {
        [Fact]
        public void Activity1RunsItsStepAndTheBoundHandler()
        {
            WorkflowRuntime runtime = new WorkflowRuntime();
            ManualWorkflowSchedulerService scheduler = new ManualWorkflowSchedulerService();
            runtime.AddService(scheduler);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                WorkflowInstance instance = runtime.CreateWorkflow(typeof(Activity1Workflow), new Dictionary<string, object>(), Guid.NewGuid());
                instance.Start();
                scheduler.RunWorkflow(instance.InstanceId);
            }
            finally
            {
                Console.SetOut(console);
            }

            // Carriage returns are removed so the check also holds with Windows line endings.
            Assert.Equal("\ncodeActivity1_ExecuteCode\nbound handler\n", output.ToString().Replace("\r", ""));
        }
    }
}
