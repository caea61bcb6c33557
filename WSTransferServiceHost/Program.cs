using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using WelvaLix.ServiceHostExtension;
using WelvaLix.WSTransfer;

namespace WSTransferServiceHost
{
    /// <summary>
    /// Serves WSTransferService at the endpoint of App.config, with the workflow runtime that the
    /// adapter finds on the host, until Enter is pressed.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            using (ServiceHost host = new ServiceHost(typeof(WSTransferService)))
            {
                host.Extensions.Add(new WFServiceHostExtension());
                host.Open();
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                    Console.WriteLine("Listening on {0}", endpoint.Address);
                Console.WriteLine("Press Enter to stop");
                Console.ReadLine();
                host.Close();
            }
        }
    }
}
