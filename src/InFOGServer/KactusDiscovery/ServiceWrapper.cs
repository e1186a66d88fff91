using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        // servidor: equipo y puerto del servidor de aplicaciones (p. ej. "localhost:8090"); servicio: nombre del servicio en él
        public ServiceWrapper(string servidor, string servicio)
        {
            // Seguridad de transporte (TLS): el servidor se identifica con su certificado; el usuario, con ProgramLogin.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            // The proxy connects on its first call, so an unreachable server shows up there and
            // not here.
            Channel = factory.CreateChannel();
        }
    }
}
