using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Creates the channel of contract T to the application server at
    /// net.tcp://valueA:valueB/KBiEmpleWCF. The contract requires a session, which net.tcp carries.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB) {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KBiEmpleWCF");

            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
