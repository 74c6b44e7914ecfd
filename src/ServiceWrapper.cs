using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// The channel to the application server: a net.tcp session channel for the contract T at
    /// net.tcp://valueA:valueB/, where valueA is the server's host and valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                                              new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
