using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Creates the channel of contract T to the application server at
    /// net.tcp://host:port/KBiEmpleWCF. The contract requires a session, which net.tcp carries.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; }

        public ServiceWrapper(string host, string port) {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KBiEmpleWCF");

            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
