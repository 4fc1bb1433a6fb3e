using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T on net.tcp://{servidor}:{puerto}/{T's name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            factory.Open();
            Channel = factory.CreateChannel();
        }
    }
}
