// Stand-in for the order gateway that DCOrderAPI talks to; no real gateway can be had here.
// Written from what the client sends and reads (ReplyIntegration's Combine* builders and Received
// handlers, SockClientParserFunction's structs): it logs a connection in, registers accounts,
// answers the heartbeat, rests orders as limit orders, matches them, and checks CA signatures.
// Run: dotnet run --project stubs/Gateway -- PORT [encode]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using com.solnobex.BI;
using com.solnobex.net;
using Head = com.solnobex.BI.SockClientParserFunction.SOLNOBEXSocketHead;

namespace Stubs
{
    public class Gateway
    {
        private class Session
        {
            public Socket Socket;
            public string Prefix = "";
            public HashSet<string> Accounts = new HashSet<string>();
        }

        private class Resting
        {
            public Session Owner;
            public string OldSeq;
            public SockClientParserFunction.Order Order;
            public int Left;
            public long Arrival;
        }

        private int _Port;
        private bool _Encode;
        private TcpListener _Listener;
        private List<Session> _Sessions = new List<Session>();
        private List<Resting> _Book = new List<Resting>();
        private object _Lock = new object();
        private int _SessionCount = 0;
        private int _OrderNo = 0;
        private int _MatchNo = 0;
        private long _Arrival = 0;

        public Gateway(int port, bool encode)
        {
            _Port = port;
            _Encode = encode;
        }

        public static void Main(string[] args)
        {
            Gateway gateway = new Gateway(int.Parse(args[0]), args.Length > 1 && args[1] == "encode");
            gateway.Start();
            Console.WriteLine("gateway stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _Listener = new TcpListener(IPAddress.Loopback, _Port);
            _Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _Listener.Stop();
            lock (_Lock)
            {
                foreach (Session session in _Sessions) session.Socket.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Session session = new Session { Socket = _Listener.AcceptSocket() };
                    lock (_Lock) _Sessions.Add(session);
                    new Thread(() => Serve(session)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stop closed the listener
            }
        }

        // 50-byte head, LENGTH (bytes 48 and 49, big-endian) bytes of payload, then the 0x0a end byte
        private void Serve(Session session)
        {
            try
            {
                while (true)
                {
                    byte[] head = Parts.ReceiveRawBuffer(50, session.Socket);
                    byte[] frame = new byte[50 + (head[48] << 8 | head[49]) + 1];
                    Array.Copy(head, frame, 50);
                    Parts.ReceiveRawBuffer(frame, 50, frame.Length - 50, session.Socket);
                    if (_Encode) frame = SockClientParserFunction.DecodeData(frame);
                    lock (_Lock) Handle(session, frame);
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            lock (_Lock) _Sessions.Remove(session);
            session.Socket.Close();
        }

        private void Handle(Session session, byte[] frame)
        {
            string oldSeq = SockClientParserFunction.getSOLNOBEXRawDataOldSeq(frame);
            SockClientParserFunction.Order order = new SockClientParserFunction.Order();
            switch (frame[0])
            {
                case Head.Connecting:
                    session.Prefix = (++_SessionCount).ToString("00000");
                    Send(session, Frame(Head.Connected, session.Prefix, new byte[0]));
                    break;
                case Head.Alive:
                    Send(session, Frame(Head.Alive, session.Prefix, new byte[0]));
                    break;
                case Head.RegTradeAct:
                    session.Accounts.Add(Encoding.ASCII.GetString(frame, 50, 21));
                    break;
                case Head.GeneralTrade:
                    Send(session, frame);
                    ParserStruct<SockClientParserFunction.Order>.ByteArrayToStructure(frame, 50, ref order);
                    Act(session, oldSeq, order);
                    break;
                case Head.CATrade:
                    // order body (126), ID (15), certificate serial (8), then the signature in hex
                    ParserStruct<SockClientParserFunction.Order>.ByteArrayToStructure(frame, 50, ref order);
                    byte[] body = frame.Skip(50).Take(126).ToArray();
                    string serial = Encoding.ASCII.GetString(frame, 191, 8).Trim();
                    string signature = Encoding.ASCII.GetString(frame, 199, frame.Length - 200);
                    if (Verify(body, serial, signature))
                    {
                        Send(session, Frame(Head.GeneralTrade, oldSeq, body));
                        Act(session, oldSeq, order);
                    }
                    else
                        Error(session, oldSeq, order, ReplyIntegration.ERR3_CODE, ReplyIntegration.ERR3);
                    break;
            }
        }

        private void Act(Session session, string oldSeq, SockClientParserFunction.Order order)
        {
            string exec = Text(order.EXECTYPE);
            int quantity;
            int.TryParse(Text(order.ORDERQUANTITY), out quantity);
            Resting rest = exec == "0" ? null : Find(order);
            if (!session.Accounts.Contains(Text(order.BROKERID) + Text(order.INVESTORACNO) + Text(order.SUBACT)))
                Error(session, oldSeq, order, "ERRACNO", "帳號未註冊");
            else if (exec == "0" && quantity > 0)
            {
                rest = new Resting { Owner = session, OldSeq = oldSeq, Order = order, Left = quantity, Arrival = ++_Arrival };
                rest.Order.ORDERNO = Bytes((++_OrderNo).ToString("00000"), 5);
                _Book.Add(rest);
                Reply(session, oldSeq, rest, "0", 0, quantity);
                Match(Text(order.COMMODITYID));
            }
            else if (rest == null)
                Error(session, oldSeq, order, "ERRNONE", "查無委託或數量錯誤");
            else if (exec == "4")
            {
                Reply(session, oldSeq, rest, "4", rest.Left, 0);
                _Book.Remove(rest);
            }
            else if (exec == "5")
            {
                int after = Math.Max(0, rest.Left - quantity);
                Reply(session, oldSeq, rest, "5", rest.Left, after);
                rest.Left = after;
                if (after == 0) _Book.Remove(rest);
            }
            else if (exec == "M")
            {
                rest.Order.ORDERPRICE = order.ORDERPRICE;
                Reply(session, oldSeq, rest, "M", rest.Left, rest.Left);
                Match(Text(order.COMMODITYID));
            }
            else
                Error(session, oldSeq, order, "ERREXEC", "不支援的委託類別");
        }

        // by BROKERID + ORDERNO, or where ORDERNO is blank by TRADEDATE + WEBCODE + NETWORKID
        private Resting Find(SockClientParserFunction.Order order)
        {
            if (Text(order.ORDERNO).Trim() != "")
                return _Book.FirstOrDefault(r => Text(r.Order.BROKERID) + Text(r.Order.ORDERNO) == Text(order.BROKERID) + Text(order.ORDERNO));
            return _Book.FirstOrDefault(r => Text(r.Order.TRADEDATE) + Text(r.Order.WEBCODE) + Text(r.Order.NETWORKID)
                == Text(order.TRADEDATE) + Text(order.WEBCODE) + Text(order.NETWORKID));
        }

        // A resting buy and sell of one commodity cross when the buy's price is at or above the
        // sell's; they trade what both have left at the price of the one that rested first.
        private void Match(string commodity)
        {
            while (true)
            {
                Resting buy = null, sell = null;
                foreach (Resting b in _Book.Where(r => Text(r.Order.COMMODITYID) == commodity && Text(r.Order.BS) == "B"))
                {
                    sell = _Book.FirstOrDefault(s => Text(s.Order.COMMODITYID) == commodity && Text(s.Order.BS) == "S" && Price(b) >= Price(s));
                    if (sell != null)
                    {
                        buy = b;
                        break;
                    }
                }
                if (buy == null) return;
                int quantity = Math.Min(buy.Left, sell.Left);
                string price = Text((buy.Arrival < sell.Arrival ? buy : sell).Order.ORDERPRICE);
                string sequenceNo = (++_MatchNo).ToString("00000000");
                foreach (Resting side in new Resting[] { buy, sell })
                {
                    side.Left -= quantity;
                    if (side.Left == 0) _Book.Remove(side);
                    Send(side.Owner, Frame(Head.MatchReply, side.OldSeq, Body(typeof(SockClientParserFunction.MatchReply), side.Order,
                        "MATCHTIME", DateTime.Now.ToString("HHmmss"), "MATCHPRICE", price, "MATCHQUNTITY", quantity.ToString(), "SEQUENCENO", sequenceNo,
                        "MATCHPRICE1", "0", "MATCHQUNTITY1", "0", "MATCHPRICE2", "0", "MATCHQUNTITY2", "0")));
                }
            }
        }

        private void Reply(Session session, string oldSeq, Resting rest, string exec, int before, int after)
        {
            Send(session, Frame(Head.Reply, oldSeq, Body(typeof(SockClientParserFunction.Reply), rest.Order,
                "EXECTYPE", exec, "ORDERTIME", DateTime.Now.ToString("HHmmss"), "BEFOREQUANTITY", before.ToString(), "AFTERQUANTITY", after.ToString())));
        }

        private void Error(Session session, string oldSeq, SockClientParserFunction.Order order, string code, string text)
        {
            Send(session, Frame(Head.ReplyError, oldSeq, Body(typeof(SockClientParserFunction.ReplyError), order,
                "ORDERTIME", DateTime.Now.ToString("HHmmss"), "BEFOREQUANTITY", "0", "AFTERQUANTITY", "0", "STATUSCODE", code, "ORDERSTATUS", text)));
        }

        // a CMS message over the body, else a raw PKCS#1 signature by the certificate with that
        // serial number in the current user's My store
        private static bool Verify(byte[] body, string serial, string signature)
        {
            try
            {
                byte[] sign = Convert.FromHexString(signature);
                try
                {
                    SignedCms cms = new SignedCms();
                    cms.Decode(sign);
                    cms.CheckSignature(true);
                    return cms.ContentInfo.Content.SequenceEqual(body);
                }
                catch (CryptographicException)
                {
                }
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false);
                store.Close();
                foreach (X509Certificate2 cert in found)
                    foreach (HashAlgorithmName name in new HashAlgorithmName[] { HashAlgorithmName.SHA1, HashAlgorithmName.MD5, HashAlgorithmName.SHA256 })
                        if (cert.GetRSAPublicKey().VerifyData(body, sign, name, RSASignaturePadding.Pkcs1)) return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private void Send(Session session, byte[] frame)
        {
            try
            {
                session.Socket.Send(_Encode ? SockClientParserFunction.EncodeData(frame) : frame);
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>
        /// A frame as ReplyIntegration reads it: the head with seq in OLDSEQ and NEWSEQ, the body, 0x0a.
        /// </summary>
        public static byte[] Frame(byte type, string seq, byte[] body)
        {
            SockClientParserFunction.SOLNOBEXHead head = new SockClientParserFunction.SOLNOBEXHead();
            head.HEAD = new byte[] { type };
            head.MESSAGETIME = Encoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
            head.OLDSEQ = Bytes(seq, 9);
            head.NEWSEQ = Bytes(seq, 9);
            head.USERID = Bytes("", 20);
            head.LENGTH = new byte[] { (byte)(body.Length >> 8), (byte)body.Length };
            return SockClientParserFunction.StructureToByteArray(head).Concat(body).Concat(new byte[] { Head.End }).ToArray();
        }

        /// <summary>
        /// The bytes of a struct of the given type: each field takes the same-named field of source,
        /// else the value named in pairs (name, value, ...), else spaces.
        /// </summary>
        public static byte[] Body(Type type, object source, params string[] pairs)
        {
            object body = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields())
            {
                int size = field.GetCustomAttribute<MarshalAsAttribute>().SizeConst;
                FieldInfo from = source == null ? null : source.GetType().GetField(field.Name);
                int i = Array.IndexOf(pairs, field.Name);
                field.SetValue(body, i >= 0 && i % 2 == 0 ? Bytes(pairs[i + 1], size) : from != null ? from.GetValue(source) : Bytes("", size));
            }
            return SockClientParserFunction.StructureToByteArray(body);
        }

        private static byte[] Bytes(string value, int size)
        {
            byte[] bytes = Encoding.ASCII.GetBytes("".PadRight(size));
            byte[] text = Encoding.UTF8.GetBytes(value);
            Array.Copy(text, bytes, Math.Min(size, text.Length));
            return bytes;
        }

        private static string Text(byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }

        private static decimal Price(Resting rest)
        {
            return decimal.Parse(Text(rest.Order.ORDERPRICE));
        }
    }
}
