/*
 * Tests the service as shipped, against one default host that xUnit's class fixture starts for all
 * tests in the class. The tests reach it on port 8731, either through a WCF channel or by running
 * the client application and reading its console output. Create, Put, Get and Delete are checked
 * against stored values, and unknown ids must produce faults that name the id. One test runs
 * in-process instead, using reflection on the adapter's nested waiter type and the workflow
 * runtime's private event field.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Workflow.Runtime;
using WelvaLix.WSTransfer;
using WelvaLix.WSTransfer.Adapters;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The host program as App.config sets it up, on the port that the client's App.config names.
    /// </summary>
    public sealed class DefaultHost : IDisposable
    {
        /// <summary>
        /// Started when xUnit creates the fixture, once for the class, and disposed with it after
        /// the last test.
        /// </summary>
        internal readonly MonoProgram Program = MonoProgram.StartHost("WSTransferServiceHost.exe");

        public void Dispose()
        {
            Program.Dispose();
        }
    }

    public class ServiceTests : IClassFixture<DefaultHost>
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own channel to
        /// the shared host.
        /// </summary>
        readonly IWSTransfer channel = MonoProgram.Channel(8731);

        static ResourceDescriptor Descriptor(CreateResponse response)
        {
            // The descriptor travels as a header on the returned endpoint address, and is found by
            // this header name and namespace.
            return response.EndpointAddress.Headers.FindHeader("ResourceDescriptor", "http://www.servicebus.example/schemas/sb/2005/06/servicebus").GetValue<ResourceDescriptor>();
        }

        [Fact]
        public void ClientRoundCreatesGetsPutsAndGets()
        {
            using (MonoProgram client = new MonoProgram("ClientApplication.exe"))
            {
                // Proceeds only once the prompt has appeared twice in the client's output, or
                // fails after sixty seconds.
                client.WaitFor("Done, Press any key to test again", 2);
                string round = client.Output;
                Assert.Contains("<Address>http://localhost:8731/PublicStorage</Address>", round);
                Assert.Contains("<anyType xsi:type=\"xsd:string\">Jane</anyType>", round);
                // Each guid element holding a 36-character id is captured; exactly two must
                // appear, and both must carry the same id.
                MatchCollection guids = Regex.Matches(round, "<guid[^>]*>([0-9a-f-]{36})</guid>");
                Assert.Equal(2, guids.Count);
                Assert.Equal(guids[0].Groups[1].Value, guids[1].Groups[1].Value);
            }
        }

        [Fact]
        public void CreateStoresTheResourceUnderAFreshId()
        {
            CreateResponse first = channel.Create(new CreateRequest("first"));
            CreateResponse second = channel.Create(new CreateRequest("second"));

            // The returned endpoint address is the service address itself; only its header tells
            // resources apart.
            Assert.Equal(MonoProgram.Address(8731), first.EndpointAddress.Uri.ToString());
            Assert.NotEqual(Descriptor(first).Id, Descriptor(second).Id);
            Assert.Equal("first", channel.Get(new GetRequest(Descriptor(first))).Resource.InnerText);
        }

        [Fact]
        public void PutReplacesTheStoredResource()
        {
            ResourceDescriptor descriptor = Descriptor(channel.Create(new CreateRequest("old")));

            channel.Put(new PutRequest("new", descriptor));

            Assert.Equal("new", channel.Get(new GetRequest(descriptor)).Resource.InnerText);
        }

        [Fact]
        public void DeleteRemovesTheStoredResource()
        {
            ResourceDescriptor descriptor = Descriptor(channel.Create(new CreateRequest("gone")));

            channel.Delete(new DeleteRequest(descriptor));

            // After Delete, a Get on the same descriptor must fault with a message that contains
            // the id.
            Assert.Contains(descriptor.Id, Assert.ThrowsAny<FaultException>(() => channel.Get(new GetRequest(descriptor))).Message);
        }

        [Fact]
        public void AnAnsweredRequestLeavesNoHandlerBehind()
        {
            // Runs without the host: reflection reaches the adapter's non-public nested waiter
            // type and constructs it with the service and an instance id.
            WorkflowRuntime runtime = new WorkflowRuntime();
            WSTransferLocalService service = new WSTransferLocalService(runtime);
            Guid instanceId = Guid.NewGuid();
            Type waiterType = typeof(WFAdapter).GetNestedType("AsyncResponseFromLocalService", BindingFlags.NonPublic);
            object waiter = Activator.CreateInstance(waiterType, service, instanceId);

            // The response for the same instance id is raised before WaitForResponse is invoked
            // with 1.
            service.RaiseResponseEvent(instanceId, new ResourceDescriptor(), "answer");
            waiterType.GetMethod("WaitForResponse").Invoke(waiter, new object[] { 1 });

            // Reads the backing field of the runtime's WorkflowTerminated event; null means no
            // handler is left subscribed after the answered request.
            Assert.Null(typeof(WorkflowRuntime).GetField("WorkflowTerminated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(runtime));
        }

        [Fact]
        public void AnUnknownIdIsAFaultNamingIt()
        {
            // A new descriptor carries an id the service has never stored, so each of the three
            // operations must fault and name that id.
            ResourceDescriptor unknown = new ResourceDescriptor();

            Assert.Contains(unknown.Id, Assert.ThrowsAny<FaultException>(() => channel.Get(new GetRequest(unknown))).Message);
            Assert.Contains(unknown.Id, Assert.ThrowsAny<FaultException>(() => channel.Put(new PutRequest("value", unknown))).Message);
            Assert.Contains(unknown.Id, Assert.ThrowsAny<FaultException>(() => channel.Delete(new DeleteRequest(unknown))).Message);
        }
    }
}
