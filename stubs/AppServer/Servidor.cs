// STAND-IN: a small application server for IKNmPaupcWCF, because the real one can't be had here
// and no WCF service host package is served for this runtime. It listens with TcpListener, speaks
// the framing of NetTcpBinding(SecurityMode.None) with the binary session encoder, and dispatches
// each request by reflection on the contract to a Servicio, one for each connection (session).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPaupcBD.ServiceReference;

namespace AppServer
{
    public class Servidor : IDisposable
    {
        private static readonly string NS = typeof(IKNmPaupcWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private readonly TcpListener listener;
        private readonly List<TcpClient> sesiones = new List<TcpClient>();

        /// Shared by all sessions: the valid users, each provider's rows and parameters.
        internal readonly IDictionary<string, string> Usuarios;
        internal readonly Dictionary<string, List<object[]>> Tablas = new Dictionary<string, List<object[]>>();
        internal readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        public Servidor(string host, int port, IDictionary<string, string> usuarios)
        {
            listener = new TcpListener(Dns.GetHostAddresses(host)[0], port);
            Usuarios = usuarios;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = listener.AcceptTcpClient();
                        lock (sesiones)
                            sesiones.Add(cliente);
                        new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        /// Closes the connection of every open session; the server keeps listening.
        public void EndSessions()
        {
            lock (sesiones)
            {
                foreach (TcpClient cliente in sesiones)
                    cliente.Close();
                sesiones.Clear();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            EndSessions();
        }

        private void Atender(TcpClient cliente)
        {
            Servicio servicio = new Servicio(this);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                Stream red = cliente.GetStream();
                // Preamble: version, mode, via and encoding records up to the preamble end.
                int registro;
                while ((registro = red.ReadByte()) != 0x0C)
                {
                    if (registro == 0x00)
                        red.ReadExactly(new byte[2]);
                    else if (registro == 0x01 || registro == 0x03)
                        red.ReadByte();
                    else if (registro == 0x02)
                        red.ReadExactly(new byte[LeerTamano(red)]);
                    else
                        return;
                }
                red.WriteByte(0x0B);
                // Sized envelopes, until the end record.
                while ((registro = red.ReadByte()) == 0x06)
                {
                    byte[] datos = new byte[LeerTamano(red)];
                    red.ReadExactly(datos);
                    Message respuesta = Responder(servicio, encoder.ReadMessage(new ArraySegment<byte>(datos), buffers, encoder.ContentType));
                    ArraySegment<byte> salida = encoder.WriteMessage(respuesta, int.MaxValue, buffers);
                    red.WriteByte(0x06);
                    for (uint n = (uint)salida.Count; ; n >>= 7)
                    {
                        red.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                        if (n < 0x80)
                            break;
                    }
                    red.Write(salida.Array, salida.Offset, salida.Count);
                }
                if (registro == 0x07)
                    red.WriteByte(0x07);
            }
            catch (System.Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The session was ended or the client went away.
            }
            finally
            {
                cliente.Close();
                lock (sesiones)
                    sesiones.Remove(cliente);
            }
        }

        /// A size in 7-bit groups, the low group first.
        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, NS, new[] { typeof(object[]) });
        }

        private Message Responder(Servicio servicio, Message pedido)
        {
            string accion = pedido.Headers.Action;
            MethodInfo metodo = typeof(IKNmPaupcWCF).GetMethod(accion.Substring(accion.LastIndexOf('/') + 1));
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
            {
                lector.ReadStartElement(metodo.Name, NS);
                for (int i = 0; i < parametros.Length; i++)
                    if (!parametros[i].IsOut)
                        valores[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector);
            }
            Message respuesta;
            try
            {
                object resultado;
                lock (this)
                    resultado = metodo.Invoke(servicio, valores);
                respuesta = Message.CreateMessage(pedido.Version, accion + "Response", new Cuerpo(metodo, resultado, valores));
            }
            catch (TargetInvocationException ex)
            {
                respuesta = Message.CreateMessage(pedido.Version, FaultCode.CreateSenderFaultCode(null), ex.InnerException.Message, accion);
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        /// The reply body: <Op>Response with <Op>Result (unless void) and each out/ref parameter.
        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] valores;

            public Cuerpo(MethodInfo metodo, object resultado, object[] valores) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.valores = valores;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", NS);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                ParameterInfo[] parametros = metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                    if (parametros[i].ParameterType.IsByRef)
                        Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, valores[i]);
                escritor.WriteEndElement();
            }
        }
    }
}
