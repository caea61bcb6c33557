/*
 * Implements IWSTransfer with a fresh WFAdapter for each call, built from a copy of appSettings.
 * Each operation passes the adapter either the request body or the raw incoming message headers.
 * Create turns the returned address into a CreateResponse, and Get wraps the returned resource.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.ServiceModel;
using System.Xml;
using WelvaLix.WSTransfer.Adapters;

namespace WelvaLix.WSTransfer
{
    /// <summary>
    /// Hands each operation to a WFAdapter built from the host's appSettings; the resource is named
    /// by the descriptor header of the incoming message.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class WSTransferService : IWSTransfer
    {
        static IWSTransferAdapter Adapter()
        {
            // Each call copies every appSettings key, so adapters never share one dictionary.
            HybridDictionary config = new HybridDictionary();
            foreach (string key in ConfigurationManager.AppSettings)
                config[key] = ConfigurationManager.AppSettings[key];
            return new WFAdapter(config);
        }

        public CreateResponse Create(CreateRequest request)
        {
            return new CreateResponse(Adapter().Create(request.Resource));
        }

        public GetResponse Get(GetRequest request)
        {
            GetResponse response = new GetResponse();
            // The adapter must return an XmlElement or null. Any other type throws an
            // InvalidCastException here.
            response.Resource = (XmlElement)Adapter().Get(OperationContext.Current.IncomingMessageHeaders);
            return response;
        }

        public void Put(PutRequest request)
        {
            // The adapter's return value is dropped, because Put replies with no body.
            Adapter().Put(OperationContext.Current.IncomingMessageHeaders, request.Resource);
        }

        public void Delete(DeleteRequest request)
        {
            Adapter().Delete(OperationContext.Current.IncomingMessageHeaders);
        }
    }
}
