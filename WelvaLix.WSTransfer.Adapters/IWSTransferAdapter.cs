using System;
using System.Collections.Specialized;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WelvaLix.WSTransfer.Adapters
{
    /// <summary>
    /// Carries out the WS-Transfer operations over a repository; a resource is named by the
    /// descriptor header of the request.
    /// </summary>
    public interface IWSTransferAdapter
    {
        EndpointAddress Create(Object resource);
        Object Get(MessageHeaders resourceIdentifier);
        Object Put(MessageHeaders resourceIdentifier, Object resource);
        void Delete(MessageHeaders resourceIdentifier);
    }

    public abstract class WSTransferAdapterBase<T>
    {
        HybridDictionary _properties;

        public HybridDictionary Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// The address given, or else the one the current request came to, with the descriptor
        /// as its header.
        /// </summary>
        protected EndpointAddress ResourceEndpointAddress(Uri address, T descriptor)
        {
            return new EndpointAddress(address ?? OperationContext.Current.IncomingMessageHeaders.To, new ResourceDescriptorHeader(descriptor));
        }

        protected T GetResourceIdentifier(MessageHeaders resourceIdentifier)
        {
            return resourceIdentifier.GetHeader<T>(ResourceDescriptor.HeaderName, ResourceDescriptor.Namespace);
        }
    }
}
