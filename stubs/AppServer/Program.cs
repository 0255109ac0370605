// Stand-in for the app server: speaks net.tcp (.NET Message Framing, binary session encoding) and hands each request to KBpParamService.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KBpParamBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        const string Ns = "http://kactus";
        static readonly Type[] KnownTypes = { typeof(object[]) };
        static readonly Dictionary<string, MethodInfo> Operations = typeof(IKBpParamWCF).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        /// <summary>dotnet run -- PORT [IDLE_SECONDS]</summary>
        public static void Main(string[] args)
        {
            TcpListener listener = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("App server stand-in listening on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 takes a free one) and serves each connection, one session,
        /// on its own thread; a session idle for idleSeconds is closed.
        /// </summary>
        public static TcpListener Start(int port, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.ReceiveTimeout = idleSeconds * 1000;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(stream);
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                KBpParamService service = new KBpParamService();
                try
                {
                    // Preamble: Version, Mode, Via, KnownEncoding ... PreambleEnd, answered by PreambleAck.
                    for (byte record; (record = reader.ReadByte()) != 0x0C;)
                    {
                        switch (record)
                        {
                            case 0x00: reader.ReadBytes(2); break;
                            // Mode and KnownEncoding bytes are read and ignored here, and the Via
                            // below is skipped unread. A WCF net.tcp listener checks these and
                            // answers an unsupported encoding or an unknown Via with a framing
                            // fault record instead.
                            case 0x01: case 0x03: reader.ReadByte(); break;
                            case 0x02: reader.ReadBytes(reader.Read7BitEncodedInt()); break;
                            default: throw new InvalidDataException("Unexpected preamble record " + record);
                        }
                    }
                    writer.Write((byte)0x0B);
                    // SizedEnvelope records carry one message each; End is answered with End.
                    for (byte record; (record = reader.ReadByte()) == 0x06;)
                    {
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(reader.ReadBytes(reader.Read7BitEncodedInt())), buffers);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request, encoder.MessageVersion), int.MaxValue, buffers);
                        writer.Write((byte)0x06);
                        writer.Write7BitEncodedInt(reply.Count);
                        writer.Write(reply.Array, reply.Offset, reply.Count);
                    }
                    writer.Write((byte)0x07);
                }
                catch (EndOfStreamException)
                {
                    Console.WriteLine("Session dropped by the client");
                }
                catch (IOException)
                {
                    Console.WriteLine("Session closed after " + client.ReceiveTimeout / 1000 + " s of inactivity");
                }
            }
        }

        /// <summary>
        /// Runs the contract operation named by the request's Action and builds its reply, or a
        /// SOAP fault with the text of what the operation threw.
        /// </summary>
        static Message Dispatch(KBpParamService service, Message request, MessageVersion version)
        {
            MethodInfo method = Operations[request.Headers.Action];
            ParameterInfo[] parameters = method.GetParameters();
            ParameterInfo[] inputs = parameters.Where(p => !p.IsOut).ToArray();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo p in inputs)
            {
                args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
            }
            Console.WriteLine(method.Name + " " + string.Join(" ", inputs.Select(p => Describe(args[p.Position]))));

            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new ReplyBody(method, result, args));
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("  fault: " + e.InnerException.Message);
                reply = Message.CreateMessage(version, new FaultCode("Sender"), e.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, KnownTypes);
        }

        static string Describe(object value)
        {
            return value is object[] items ? "{" + string.Join(", ", items.Select(Describe)) + "}" : Convert.ToString(value);
        }

        /// <summary>MethodNameResponse: MethodNameResult, then each out and ref parameter in order.</summary>
        class ReplyBody : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ReplyBody(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                }
                writer.WriteEndElement();
            }
        }
    }
}
