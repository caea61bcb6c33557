using System;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml;

namespace WelvaLix.WSTransfer.Adapters
{
    /// <summary>
    /// Names one stored resource; it travels as the SOAP header "ResourceDescriptor". A new
    /// descriptor has a fresh unique Id.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = ResourceDescriptor.Namespace)]
    public class ResourceDescriptor
    {
        internal const string HeaderName = "ResourceDescriptor";
        internal const string Namespace = "http://www.servicebus.example/schemas/sb/2005/06/servicebus";

        string _id = Guid.NewGuid().ToString();
        string _topic;

        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Topic
        {
            get { return _topic; }
            set { _topic = value; }
        }
    }

    /// <summary>
    /// The descriptor as an address header. Mono's AddressHeader.CreateAddressHeader(name, ns,
    /// value) wraps the value in a second element, so that GetValue reads back an empty one.
    /// </summary>
    internal sealed class ResourceDescriptorHeader : AddressHeader
    {
        readonly object _descriptor;

        public ResourceDescriptorHeader(object descriptor)
        {
            _descriptor = descriptor;
        }

        public override string Name
        {
            get { return ResourceDescriptor.HeaderName; }
        }

        public override string Namespace
        {
            get { return ResourceDescriptor.Namespace; }
        }

        protected override void OnWriteAddressHeaderContents(XmlDictionaryWriter writer)
        {
            new DataContractSerializer(_descriptor.GetType()).WriteObjectContent(writer, _descriptor);
        }
    }
}
