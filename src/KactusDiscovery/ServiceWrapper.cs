using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to one service of the app server. The binding is net.tcp with
    /// no security, which carries the session the contract requires; each wrapper gives a new
    /// channel, so a reconnect builds a new wrapper.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// serverAddress is the app server's base address (net.tcp://host:port/), serviceName the
        /// service's name under it.
        /// </summary>
        public ServiceWrapper(String serverAddress, String serviceName)
        {
            EndpointAddress address = new EndpointAddress(new Uri(new Uri(serverAddress), serviceName));
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }
    }
}
