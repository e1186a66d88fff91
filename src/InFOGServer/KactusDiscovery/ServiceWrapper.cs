using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        // valueA: equipo y puerto del servidor de aplicaciones (p. ej. "localhost:8090"); valueB: nombre del servicio en él
        public ServiceWrapper(string valueA, string valueB)
        {
            // Seguridad de transporte (TLS): el servidor se identifica con su certificado; el usuario, con ProgramLogin.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
