// Stand-in for the Kactus application server behind IKNmInFogWCF (a whole host program whose providers run on
// the Kactus database; not rebuilt here). It speaks net.tcp (NetTcpBinding, SecurityMode.Transport: TLS with its own
// certificate for localhost, refusing a session without it) on 127.0.0.1, keeps each provider's rows and params in
// memory and prints one line for each call.
// Start: dotnet run --project stubs/FogServer -- PORT PROVIDER...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KactusFogBridge.ServiceReference;

namespace FogServer
{
    public class FogListener
    {
        private const string Ns = "http://kactus";
        private const string Sujeto = "CN=localhost, O=FogServer stand-in";
        internal readonly Dictionary<string, List<object>> Filas = new Dictionary<string, List<object>>();
        internal readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private TcpListener listener;
        private X509Certificate2 certificado;

        public FogListener(params string[] proveedores)
        {
            foreach (string p in proveedores)
                Filas[p] = new List<object>();
        }

        public int Start(int port)
        {
            certificado = Certificado();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            TcpListener escucha = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = escucha.AcceptTcpClient();
                        lock (conexiones) conexiones.Add(cliente);
                        new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                foreach (TcpClient cliente in conexiones)
                    cliente.Close();
                conexiones.Clear();
            }
        }

        // Una conexión es una sesión: registros de framing de .NET, paso a TLS y mensajes con el codificador binario de sesión.
        private void Atender(TcpClient cliente)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            FogSession sesion = new FogSession(this);
            try
            {
                using (cliente)
                {
                    Stream red = cliente.GetStream();
                    BinaryReader lector = new BinaryReader(red);
                    while (true)
                    {
                        switch (lector.ReadByte())
                        {
                            // Version, mode, via and encoding records are read and dropped without
                            // checks, so any service name in the address reaches this stub. A WCF
                            // service host answers a via it has no endpoint for with a fault
                            // record.
                            case 0x00: lector.ReadBytes(2); break;
                            case 0x01: case 0x03: lector.ReadByte(); break;
                            case 0x02: lector.ReadString(); break;
                            case 0x0C:
                                if (!(red is SslStream)) return;
                                red.WriteByte(0x0B);
                                break;
                            case 0x09:
                                lector.ReadString();
                                red.WriteByte(0x0A);
                                SslStream tls = new SslStream(red);
                                tls.AuthenticateAsServer(certificado);
                                red = tls;
                                lector = new BinaryReader(red);
                                break;
                            case 0x06:
                                Message pedido = encoder.ReadMessage(new ArraySegment<byte>(lector.ReadBytes(lector.Read7BitEncodedInt())), buffers);
                                ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(sesion, pedido, encoder.MessageVersion), int.MaxValue, buffers);
                                red.WriteByte(0x06);
                                new BinaryWriter(red).Write7BitEncodedInt(respuesta.Count);
                                red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                                break;
                            case 0x07: red.WriteByte(0x07); return;
                            default: return;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (AuthenticationException)
            {
            }
            finally
            {
                lock (conexiones) conexiones.Remove(cliente);
            }
        }

        private Message Responder(FogSession sesion, Message pedido, MessageVersion version)
        {
            string accion = pedido.Headers.Action;
            // The method is picked by the last segment of the action alone, so the contract
            // namespace in the action is never compared, as WCF dispatch would compare it.
            MethodInfo metodo = typeof(IFogService).GetMethod(accion.Substring(accion.LastIndexOf('/') + 1));
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] args = new object[parametros.Length];
            XmlDictionaryReader cuerpo = pedido.GetReaderAtBodyContents();
            cuerpo.ReadStartElement(metodo.Name, Ns);
            for (int i = 0; i < parametros.Length; i++)
                if (!parametros[i].IsOut)
                    args[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(cuerpo);
            Message respuesta;
            try
            {
                object resultado = metodo.Invoke(sesion, args);
                respuesta = Message.CreateMessage(version, accion + "Response", new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, args[i]);
                    escritor.WriteEndElement();
                }));
            }
            catch (TargetInvocationException ex)
            {
                // Every exception thrown in a session method, not only FaultException, is sent
                // back as a Sender fault with its own message. A WCF service by default sends a
                // generic message for exceptions other than FaultException.
                respuesta = Message.CreateMessage(version, new FaultCode("Sender"), ex.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            Console.WriteLine("{0} {1} {2}", sesion.Usuario ?? "-", metodo.Name, string.Join(" ", args.Where((a, i) => !parametros[i].IsOut).Take(2).Select(Mostrar)));
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        // Certificado propio para localhost, guardado y marcado como de confianza en los almacenes del usuario la primera vez.
        private static X509Certificate2 Certificado()
        {
            using (X509Store propios = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            using (X509Store raiz = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                propios.Open(OpenFlags.ReadWrite);
                raiz.Open(OpenFlags.ReadWrite);
                X509Certificate2 certificado = propios.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, Sujeto, true).FirstOrDefault();
                if (certificado == null)
                {
                    CertificateRequest pedido = new CertificateRequest(Sujeto, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    SubjectAlternativeNameBuilder nombres = new SubjectAlternativeNameBuilder();
                    nombres.AddDnsName("localhost");
                    pedido.CertificateExtensions.Add(nombres.Build());
                    certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
                    propios.Add(certificado);
                    raiz.Add(certificado);
                }
                return certificado;
            }
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private static string Mostrar(object valor)
        {
            return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Mostrar)) + "}" : valor?.ToString() ?? "null";
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }

        public static void Main(string[] args)
        {
            int port = new FogListener(args.Skip(1).ToArray()).Start(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones (stand-in) en net.tcp://localhost:{0}/ con {1}", port, string.Join(", ", args.Skip(1)));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
