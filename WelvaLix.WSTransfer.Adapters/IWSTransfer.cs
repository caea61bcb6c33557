/*
 * Defines the WS-Transfer contract and its message types. Create carries the resource in the body
 * and gets an address back, while Get, Put and Delete name the resource by a ResourceDescriptor
 * sent as a SOAP header. Constructors turn any object into an XmlElement through ToXml.
 * CreateResponse splits an EndpointAddress into an address body and a descriptor header, and its
 * EndpointAddress property joins them again.
 */
using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using WelvaLix.WSTransfer.Adapters;

namespace WelvaLix.WSTransfer
{
    [ServiceContract]
    public interface IWSTransfer
    {
        [OperationContract]
        CreateResponse Create(CreateRequest request);

        [OperationContract]
        GetResponse Get(GetRequest request);

        [OperationContract]
        void Put(PutRequest request);

        [OperationContract]
        void Delete(DeleteRequest request);
    }

    [MessageContract]
    public class CreateRequest
    {
        [MessageBodyMember]
        public XmlElement Resource;

        public CreateRequest()
        {
        }

        public CreateRequest(Object resource)
        {
            Resource = ToXml(resource);
        }

        /// <summary>
        /// An object that is not XML already is written with the XmlSerializer of its own type.
        /// </summary>
        internal static XmlElement ToXml(Object resource)
        {
            // An XmlElement goes through unchanged. A null resource fails with a
            // NullReferenceException at GetType.
            XmlElement element = resource as XmlElement;
            if (element != null) return element;
            XmlDocument document = new XmlDocument();
            // AppendChild on the navigator builds the serialized object as the document's root, so
            // DocumentElement is the resource's own element. The writer must be disposed before
            // DocumentElement is read, or the element may be incomplete.
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
                new XmlSerializer(resource.GetType()).Serialize(writer, resource);
            return document.DocumentElement;
        }
    }

    /// <summary>
    /// Mono's EndpointAddress serializer drops the address headers, so the descriptor travels as
    /// a message header and EndpointAddress puts it back into the address.
    /// </summary>
    [MessageContract]
    public class CreateResponse
    {
        [MessageBodyMember]
        public EndpointAddress10 EndpointAddress10;

        [MessageHeader(Name = ResourceDescriptor.HeaderName, Namespace = ResourceDescriptor.Namespace)]
        public ResourceDescriptor ResourceDescriptor;

        public CreateResponse()
        {
        }

        public CreateResponse(EndpointAddress address)
        {
            EndpointAddress10 = EndpointAddress10.FromEndpointAddress(address);
            // FindHeader gives null when the address has no descriptor header, and then this line
            // throws. Addresses built by ResourceEndpointAddress carry one, written in the
            // data-contract form that GetValue reads back.
            ResourceDescriptor = address.Headers.FindHeader(ResourceDescriptor.HeaderName, ResourceDescriptor.Namespace).GetValue<ResourceDescriptor>();
        }

        public EndpointAddress EndpointAddress
        {
            get
            {
                // The URI comes from the body and the descriptor from the header. If
                // EndpointAddress10 is unset, reading this throws a NullReferenceException.
                return new EndpointAddress(EndpointAddress10.ToEndpointAddress().Uri, new ResourceDescriptorHeader(ResourceDescriptor));
            }
        }
    }

    [MessageContract]
    public class GetRequest
    {
        /// <summary>
        /// WSTransferService ignores this field and passes the raw incoming headers to the adapter.
        /// The adapter finds the descriptor by the same name and namespace constants, so this
        /// header and that lookup must stay in step.
        /// </summary>
        [MessageHeader(Name = ResourceDescriptor.HeaderName, Namespace = ResourceDescriptor.Namespace)]
        public ResourceDescriptor ResourceDescriptor;

        public GetRequest()
        {
        }

        public GetRequest(ResourceDescriptor descriptor)
        {
            ResourceDescriptor = descriptor;
        }
    }

    [MessageContract]
    public class GetResponse
    {
        [MessageBodyMember]
        public XmlElement Resource;
    }

    [MessageContract]
    public class PutRequest
    {
        [MessageHeader(Name = ResourceDescriptor.HeaderName, Namespace = ResourceDescriptor.Namespace)]
        public ResourceDescriptor ResourceDescriptor;

        [MessageBodyMember]
        public XmlElement Resource;

        public PutRequest()
        {
        }

        public PutRequest(Object resource, ResourceDescriptor descriptor)
        {
            // This shares CreateRequest.ToXml, so Put and Create serialize a resource the same
            // way.
            Resource = CreateRequest.ToXml(resource);
            ResourceDescriptor = descriptor;
        }
    }

    [MessageContract]
    public class DeleteRequest
    {
        [MessageHeader(Name = ResourceDescriptor.HeaderName, Namespace = ResourceDescriptor.Namespace)]
        public ResourceDescriptor ResourceDescriptor;

        public DeleteRequest()
        {
        }

        public DeleteRequest(ResourceDescriptor descriptor)
        {
            ResourceDescriptor = descriptor;
        }
    }
}
