/*
 * Starts the service host under Mono with an edited config and drives it through a WCF channel.
 * The tests check a full create, put, get and delete round followed by a clean stop, the faults
 * that bad operation settings produce, and the wait used when the timeout setting is not a number.
 * Each test gives its host its own executable name and port, so the copied configs and listeners
 * of different tests don't collide.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using WelvaLix.WSTransfer;
using WelvaLix.WSTransfer.Adapters;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        /// <summary>
        /// Assembly-qualified type of a workflow whose activity never answers, so an operation
        /// mapped to it can only end by timing out.
        /// </summary>
        const string NeverAnswers = "Tests.Activity1Workflow, Tests";

        [Fact]
        public void HostServesTheOperationsAndStopsOnEnter()
        {
            // An empty settings dictionary keeps every appSettings entry of the shipped config;
            // only the endpoint address changes, to port 8733.
            using (MonoProgram host = MonoProgram.StartHost("StoppingHost", 8733, new Dictionary<string, string>()))
            {
                IWSTransfer channel = MonoProgram.Channel(8733);
                CreateResponse created = channel.Create(new CreateRequest("value"));
                // The descriptor returned by Create identifies the stored resource for the Put,
                // Get and Delete that follow.
                ResourceDescriptor descriptor = created.ResourceDescriptor;
                channel.Put(new PutRequest("other", descriptor));
                Assert.Equal("other", channel.Get(new GetRequest(descriptor)).Resource.InnerText);
                channel.Delete(new DeleteRequest(descriptor));
                Assert.Contains("Listening on " + MonoProgram.Address(8733), host.Output);

                // An empty line on standard input stops the host; WaitForExit then gives it 30
                // seconds to exit with code 0.
                host.Process.StandardInput.WriteLine();

                Assert.True(host.Process.WaitForExit(30000));
                Assert.Equal(0, host.Process.ExitCode);
            }
        }

        [Fact]
        public void MisconfiguredOperationsAreFaults()
        {
            // Null values remove a setting from the copied config: dropping "name" makes Create
            // fail for lack of a storage name, and dropping WorkflowTypeGet leaves Get
            // unsupported. Put names a type that can't be loaded, and Delete runs the
            // never-answering workflow with a timeout of 1 so its fault comes quickly.
            Dictionary<string, string> settings = new Dictionary<string, string>
            {
                { "name", null },
                { "WorkflowTypeGet", null },
                { "WorkflowTypePut", "No.Such.Workflow, Nowhere" },
                { "WorkflowTypeDelete", NeverAnswers },
                { "WorkflowTimeOut", "1" },
            };
            using (MonoProgram host = MonoProgram.StartHost("MisconfiguredHost", 8732, settings))
            {
                IWSTransfer channel = MonoProgram.Channel(8732);
                // No resource needs to exist, since each call is expected to fault because of its
                // configuration.
                ResourceDescriptor descriptor = new ResourceDescriptor();

                Assert.Contains("Missing name of the Storage", Assert.ThrowsAny<FaultException>(() => channel.Create(new CreateRequest("value"))).Message);
                Assert.Contains("The workflow 'WorkflowTypeGet' is not supported", Assert.ThrowsAny<FaultException>(() => channel.Get(new GetRequest(descriptor))).Message);
                Assert.Contains("Can't get a workflow type 'No.Such.Workflow, Nowhere'", Assert.ThrowsAny<FaultException>(() => channel.Put(new PutRequest("value", descriptor))).Message);
                Assert.Contains("The workflow timeout expired", Assert.ThrowsAny<FaultException>(() => channel.Delete(new DeleteRequest(descriptor))).Message);
            }
        }

        [Fact]
        public void ANonNumericTimeoutWaitsSixtySeconds()
        {
            // "soon" is not a number, so the host falls back to its default wait, which the timing
            // below expects to be about sixty seconds.
            Dictionary<string, string> settings = new Dictionary<string, string>
            {
                { "WorkflowTypeDelete", NeverAnswers },
                { "WorkflowTimeOut", "soon" },
            };
            using (MonoProgram host = MonoProgram.StartHost("DefaultTimeoutHost", 8734, settings))
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                // The default send timeout of one minute would expire on the client at about the
                // same moment as the host's sixty-second wait, so it is raised to three minutes to
                // let the host's fault arrive.
                binding.SendTimeout = TimeSpan.FromMinutes(3);
                IWSTransfer channel = MonoProgram.Channel(8734, binding);
                Stopwatch watch = Stopwatch.StartNew();

                Assert.Contains("The workflow timeout expired", Assert.ThrowsAny<FaultException>(() => channel.Delete(new DeleteRequest(new ResourceDescriptor()))).Message);

                // The range brackets a sixty-second wait, with slack for handling the request.
                Assert.InRange(watch.Elapsed.TotalSeconds, 59, 75);
            }
        }
    }
}
