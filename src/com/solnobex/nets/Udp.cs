/*
 * Wraps one IPv4 UDP socket and turns socket failures into an Error event carrying a text message
 * instead of an exception. Open creates and binds the socket and must come first; the send,
 * receive and multicast members all use that socket, and the MulticastInterface property throws if
 * it is absent while the other members report through Error. ReceiveAsyc starts a receive loop in
 * which Recv_Callback raises Received and posts the next receive on the same buffer until a
 * receive fails. Actived fires both when Open succeeds and when a socket error clears Active, so
 * handlers read Active to tell which.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;

namespace com.solnobex.nets
{
    public class Udp
    {
        //定义委托
        public delegate void ActivedHandler();

        public delegate void ErrorHandler(string msg);

        public delegate byte[] ReceivedHandler(int count, byte[] b);

        public delegate byte[] SendedHandler(int count, byte[] b);

        /// <summary>
        /// Set only by Open; cleared by socket errors in Receive, ReceiveAsyc, Recv_Callback and
        /// Send_Callback, and set back only by another successful Open.
        /// </summary>
        private bool _Active = false;
        /// <summary>
        /// Read when ReceiveAsyc allocates its buffer, so a new size applies only to loops started
        /// afterwards.
        /// </summary>
        private int _BufferSize = 8192;
        //定义事件
        public event ErrorHandler Error;

        public bool Active
        {
            get { return this._Active; }
        }

        public event ActivedHandler Actived;


        public Socket Socket
        {
            get { return _Socket; }
            set { _Socket = value; }
        }

        public int BufferSize
        {
            get { return _BufferSize; }
            set { _BufferSize = value; }
        }

        public event SendedHandler Sended;

        public event ReceivedHandler Received;

        private IPEndPoint _iep;
        /// <summary>
        /// Shared by Receive and the asynchronous loop: it starts as the bound local endpoint and
        /// each completed receive overwrites it with the sender's endpoint.
        /// </summary>
        private EndPoint _ep;
        private Socket _Socket;

        public Udp()
        {
        }


        public void Open(String Host, Int32 port)
        {
            try
            {
                // Each call to Open builds a new socket and stores it in place of the previous
                // one.
                this._Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Host must be a literal IPv4 address; a host name makes Parse throw, which
                // reaches Error through the general catch without setting Active.
                this._iep = new IPEndPoint(IPAddress.Parse(Host), port);
                this._ep = _iep;
                this._Socket.Bind(this._iep);
                _Active = true;
                onActived();
            }
            catch (SocketException e)
            {
                // ErrorCode is an int, so + joins it as text directly before the message with no
                // separator.
                onError(e.ErrorCode + e.Message);
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// 发送数据报
        /// </summary>
        /// <param name="buffer">数据</param>
        /// <returns></returns>
        public int Send(byte[] buffer, IPEndPoint IP)
        {
            try
            {
                // Returns the byte count sent; 0 means the error was already reported through
                // Error.
                return this._Socket.SendTo(buffer, IP);
            }
            catch (SocketException e)
            {
                onError(e.ErrorCode + e.Message);
                return 0;
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// 异步发送数据报
        /// </summary>
        /// <param name="buffer">数据</param>
        public void SendAsyc(byte[] buffer, IPEndPoint IP)
        {
            try
            {
                // The buffer is passed as the state object so Send_Callback can hand the same
                // array to Sended.
                this._Socket.BeginSendTo(buffer, 0, buffer.Length, SocketFlags.None, IP, new AsyncCallback(Send_Callback), buffer);
            }
            catch (SocketException e)
            {
                onError(e.ErrorCode + e.Message);
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
            }
        }

        public void ReceiveAsyc()
        {
            try
            {
                // A fresh array per call; calling ReceiveAsyc again while a loop runs starts a
                // second loop with its own buffer.
                byte[] buffer = new byte[_BufferSize];
                _Socket.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None,
                    ref this._ep, new AsyncCallback(Recv_Callback), buffer);
            }
            catch (SocketException e)
            {
                _Active = false;
                onActived();
                onError(e.ErrorCode + e.Message);
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
            }
        }


        private void Send_Callback(IAsyncResult ar)
        {
            try
            {
                try
                {
                    int bytesRead = this._Socket.EndSendTo(ar);
                    // A zero-length send completes without raising Sended.
                    if (bytesRead > 0)
                    {
                        byte[] b = (byte[])ar.AsyncState;
                        onSended(bytesRead, b);
                    }
                }
                catch (SocketException e)
                {
                    _Active = false;
                    onActived();
                    onError(e.ErrorCode + e.Message);
                }
                catch (Exception e)
                {
                    onError(e.Message + e.StackTrace);
                }
            }
            finally
            {
            }
        }

        private void Recv_Callback(System.IAsyncResult ar)
        {
            try
            {
                try
                {
                    // ref this._ep is filled with the endpoint the datagram came from, which
                    // handlers can read through no public member but which Send callers may need
                    // to track themselves.
                    int bytesRead = this._Socket.EndReceiveFrom(ar, ref this._ep);
                    byte[] b = (byte[])ar.AsyncState;
                    // A zero-byte datagram raises no event, but the next receive is still posted.
                    if (bytesRead > 0)
                    {
                        // Received gets the loop's own buffer and only the first count bytes are
                        // new; the array is reused by the next receive once the handler returns,
                        // so a handler that keeps data must copy it. The handler's return value is
                        // not used.
                        onReceived(bytesRead, b);
                    }
                    //继续接收
                    _Socket.BeginReceiveFrom(b, 0, b.Length, SocketFlags.None,
                        ref this._ep, new AsyncCallback(Recv_Callback), b);

                }
                catch (SocketException e)
                {
                    // Any exception ends the loop because the next BeginReceiveFrom is never
                    // posted; only a SocketException also clears Active and raises Actived.
                    _Active = false;
                    onActived();
                    onError(e.ErrorCode + e.Message);
                }
                catch (Exception e)
                {
                    onError(e.Message + e.StackTrace);
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// 同步接收数据报
        /// </summary>
        /// <param name="buffer">储存的数据,要定义buffer的长度大小</param>
        public int Receive(byte[] buffer)
        {
            try
            {
                // Blocks until a datagram arrives; returns 0 both on failure and for an empty
                // datagram.
                return _Socket.ReceiveFrom(buffer, ref this._ep);
            }
            catch (SocketException e)
            {
                _Active = false;
                onActived();
                onError(e.ErrorCode + e.Message);
                return 0;
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// 加入多播组
        /// </summary>
        /// <param name="IP">多播组地址</param>
        public void JoinMulticastGroup(IPAddress IP)
        {
            try
            {
                // A MulticastOption built from the group address alone leaves the choice of
                // interface to the system.
                _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IP));
            }
            catch (SocketException e)
            {
                onError(e.ErrorCode + e.Message);
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// 离开多播组
        /// </summary>
        /// <param name="IP">多播地址</param>
        public void LeaveMulticastGroup(IPAddress IP)
        {
            try
            {
                _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(IP));
            }
            catch (SocketException e)
            {
                onError(e.ErrorCode + e.Message);
            }
            catch (Exception e)
            {
                onError(e.Message + e.StackTrace);
            }
        }

        public string MulticastInterface
        {
            get
            {
                // 本机名
                string strName = Dns.GetHostName();
                // 获取指定主机的IP地址信息
                IPHostEntry localhost = Dns.GetHostByName(strName);
                int addrNum = 0;
                object localInf = _Socket.GetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface);
                // The option value is the interface's address in network byte order, the form the
                // setter writes; it is found in the host's address list, and an unset value gives
                // the first address.
                addrNum = Math.Max(Array.IndexOf(localhost.AddressList, new IPAddress(BitConverter.GetBytes((int)localInf))), 0);
                return localhost.AddressList[addrNum].ToString();
            }
            set
            {
                // 本机名
                string strName = Dns.GetHostName();

                // 获取指定主机的IP地址信息
                IPHostEntry localhost = Dns.GetHostByName(strName);

                // 根据本机IP数目设置索引值
                int addrNum = 0;

                // 若本机已装载IP列表中存在指定的IP地址，则设置addrNum值
                if (localhost.AddressList.Contains(IPAddress.Parse(value)))
                {
                    // Counts positions until the first equal address, giving its index in
                    // AddressList; with list [a, b, c] and value b, addrNum ends at 1, and b's
                    // four address bytes are then read by BitConverter.ToInt32 in machine byte
                    // order, which the getter undoes with BitConverter.GetBytes.
                    foreach (IPAddress localAddress in localhost.AddressList)
                    {
                        if (localAddress.Equals(IPAddress.Parse(value)))
                            break;
                        addrNum++;
                    }
                }

                // 取该IP地址（网络字节序）；不在列表中时为0，由系统选择
                int localIF = localhost.AddressList.Contains(IPAddress.Parse(value)) ? BitConverter.ToInt32(localhost.AddressList[addrNum].GetAddressBytes(), 0) : 0;

                // 设置套接字选项以指定传输时采用的IP
                _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localIF);
            }
        }

        private void onActived()
        {
            // Checked against null so raising with no subscribers does nothing.
            if (this.Actived != null)
                this.Actived();
        }

        private void onError(String msg)
        {
            if (this.Error != null)
                this.Error(msg);
        }

        private byte[] onReceived(Int32 count, byte[] b)
        {
            // With several subscribers the delegate call returns the last handler's result;
            // without any, null.
            if (this.Received != null)
                return this.Received(count, b);
            else
                return null;
        }

        private byte[] onSended(Int32 count, byte[] b)
        {
            if (this.Sended != null)
                return this.Sended(count, b);
            else
                return null;
        }
    }
}
