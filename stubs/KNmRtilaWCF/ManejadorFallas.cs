// Stand-in for the remote data service: Mono's WCF host sends faults without RelatesTo, so
// Microsoft's client never matches them to its call. This handler builds each fault with it.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace KNmRtilaWCF
{
    public class ManejadorFallas : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Mono cannot write a fault code without a name, which a FaultException(string) has.
            var falla = MessageFault.CreateFault(new FaultCode("Receiver", "http://www.w3.org/2003/05/soap-envelope"), error.Message);
            fault = Message.CreateMessage(version, falla, "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
