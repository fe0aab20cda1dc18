/*
 * Keeps one TCP connection that carries frames made of a 50-byte header, a body whose length is
 * the big-endian 16-bit value at header offset 48, and one trailing byte. Connect starts the
 * connection; in AutoThread mode Connect_Callback posts a receive whose callback cuts the stream
 * into frames and raises Received, and otherwise the caller pulls one frame at a time with Recv. A
 * heartbeat timer sends HandShakeBuffer and treats a tick with no frame received since the
 * previous heartbeat as a dropped link. Failures go through onException, which closes the socket
 * and arms the reconnect timer unless Close has run.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using System.Threading;

namespace com.solnobex.net
{
    public class TcpClient
    {
        /// <summary>
        /// Liveness flag shared by the heartbeat and the receive path. A heartbeat tick clears it,
        /// and a received frame or a completed connect sets it again.
        /// </summary>
        private bool _Alive = true;
        private Socket _Socket;
        private string _host;
        private int _port;

        private byte[] _HandShakeBuffer;
        private byte[] _ReturnReceive = null;
        internal int _AckSecond;

        private System.Timers.Timer _HandShakeTimer;
        private System.Timers.Timer _ReconnectTimer;

        /// <summary>
        /// Both intervals are in seconds and are turned into milliseconds in Connect, for example
        /// 30 becomes 30000.
        /// </summary>
        private int _HandShakeTime = 30;
        private int _ReconnectTime = 2;

        private bool _NoDelay = true;
        private int _ReceiveBufferSize = 1024 * 8;
        private int _SendBufferSize = 1024 * 8;
        private bool _AutoThread = true;
        private bool _Closed = false;

        private object locksend = new object();

        public Socket Socket
        {
            get { return _Socket; }
            set { _Socket = value; }
        }

        public byte[] HandShakeBuffer
        {
            get { return _HandShakeBuffer; }
            set { _HandShakeBuffer = value; }
        }

        public int HandShakeTime
        {
            get { return _HandShakeTime; }
            set { _HandShakeTime = value; }
        }

        public int ReconnectTime
        {
            get { return _ReconnectTime; }
            set { _ReconnectTime = value; }
        }

        internal bool NoDelay
        {
            get { return _NoDelay; }
            set { _NoDelay = value; }
        }


        public int ReceiveBufferSize
        {
            get { return _ReceiveBufferSize; }
            set { _ReceiveBufferSize = value; }
        }

        public int SendBufferSize
        {
            get { return _SendBufferSize; }
            set { _SendBufferSize = value; }
        }

        public bool AutoThread
        {
            get { return _AutoThread; }
            set { _AutoThread = value; }
        }

        /// <summary>
        /// Both timers are created here, but their intervals and enabling are set only by Connect
        /// and the connect and error paths.
        /// </summary>
        public TcpClient()
        {
            _HandShakeTimer = new System.Timers.Timer();
            _HandShakeTimer.Elapsed += new ElapsedEventHandler(HandShakeTimer_Elapsed);

            _ReconnectTimer = new System.Timers.Timer();
            _ReconnectTimer.Elapsed += new ElapsedEventHandler(ReconnectTimer_Elapsed);
        }

        private void sendQ_ParameterExcute(byte[] buffer)
        {
            _Socket.Send(buffer, 0, buffer.Length, SocketFlags.None);
        }

        //自动重连
        private void ReconnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer turns itself off so that each firing makes one connect attempt; a failed
            // attempt turns it back on through Connect's catch block or onException.
            _ReconnectTimer.Enabled = false;
            Connect(_host, _port);
        }

        //发送空心跳，维持长连接
        private void HandShakeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (_HandShakeBuffer != null)
                {
                    // If no frame has arrived since the last heartbeat was sent, the link is
                    // treated as dead. The thrown reset is passed to onExceptionForError, which
                    // closes the socket but does not start the reconnect timer.
                    if (_Alive)
                    {
                        _Alive = false;
                        Send(_HandShakeBuffer);
                    }
                    else
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                }
            }
            catch (Exception ex)
            {
                onExceptionForError(ex);
            }
        }

        public void Disconnect()
        {
            try
            {
                onDisconnected(this);
                // Disconnected is raised before the shutdown, so handlers run while the socket may
                // still be connected. Disconnect(true) leaves the socket reusable.
                if (_Socket.Connected)
                {
                    _Socket.Shutdown(SocketShutdown.Both);
                    _Socket.Disconnect(true);
                }
            }
            catch (Exception ex)
            {
                this.onError(this, ex.StackTrace + ex.Message);
            }
        }


        //断开后 关闭计时器socket类
        public void Close()
        {
            try
            {
                // Setting _Closed first makes onException stop turning the reconnect timer back on
                // if a callback still in flight fails during or after this teardown.
                _Closed = true;
                _HandShakeTimer.Elapsed -= new ElapsedEventHandler(HandShakeTimer_Elapsed);
                _ReconnectTimer.Elapsed -= new ElapsedEventHandler(ReconnectTimer_Elapsed);

                _ReconnectTimer.Stop();
                _HandShakeTimer.Stop();

                _HandShakeTimer.Close();
                _ReconnectTimer.Close();

                Disconnect();
                _Socket.Dispose();
            }
            catch(Exception ex)
            {
                
                this.onError(this, ex.StackTrace + ex.Message);
            }
        }

        //连接socket 发送推送登录包
        public void Connect(string host, int port)
        {
            try
            {
                _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _Socket.NoDelay = _NoDelay;
                _Socket.ReceiveBufferSize = _ReceiveBufferSize;
                _Socket.SendBufferSize = _SendBufferSize;
                // These two lines replace the sizes set just above, so the socket ends up with 16
                // MiB kernel buffers. _ReceiveBufferSize still sets the size of the frame assembly
                // array in Connect_Callback.
                _Socket.ReceiveBufferSize = 1024 * 1024 * 16;
                _Socket.SendBufferSize = 1024 * 1024 * 16;

                // Both intervals are recomputed on every connect, so changes to HandShakeTime or
                // ReconnectTime apply from the next connection attempt.
                _HandShakeTimer.Interval = _HandShakeTime * 1000;
                _ReconnectTimer.Interval = _ReconnectTime * 1000;

                this._host = host;
                this._port = port;

                // In the non-AutoThread mode the connect blocks for at most the reconnect
                // interval, for example 2000 ms when ReconnectTime is 2. On timeout the socket is
                // closed and the TimedOut exception goes to the catch below.
                if (!_AutoThread)
                {
                    IAsyncResult asynConnect = _Socket.BeginConnect(host, port, null, null);
                    if (asynConnect.AsyncWaitHandle.WaitOne((int)_ReconnectTimer.Interval, true))
                    {
                         Connect_Callback(asynConnect);
                    }
                    else
                    {
                        _Socket.Close();
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                }
                else
                {
                    _Socket.BeginConnect(host, port, new AsyncCallback(Connect_Callback), null);  
                }
            }
            catch (Exception ex)
            {
                this.onError(this, ex.StackTrace + ex.Message);        
                this.onDisconnected(this);
                // A failed attempt arms the reconnect timer and stops heartbeats, so retries
                // repeat every ReconnectTime seconds until one succeeds.
                _ReconnectTimer.Enabled = true;
                _HandShakeTimer.Enabled = false;
            }
        }

        private void Connect_Callback(IAsyncResult ar)
        {
            // 完成连接的套接字.
            try
            {
                
                _Socket.EndConnect(ar);
                // A zero-byte send in non-blocking mode, followed by a return to blocking mode.
                // Any exception it raises lands in onException and so starts a reconnect.
                _Socket.Blocking = false;
                _Socket.Send(new byte[0]);
                _Socket.Blocking = true;

                AsyncItem item = new AsyncItem();
                // The assembly buffer is replaced on each connect, which drops any partial frame
                // left from the previous connection. Recv also depends on it being allocated here.
                _ReceiveBuffer = new byte[_ReceiveBufferSize];
                item.RcvCount = 0;

                // Only AutoThread mode starts the callback-driven receive loop; otherwise frames
                // are read only by calling Recv.
                if (_AutoThread)
                    _Socket.BeginReceive(_ReceiveBuffer, 0, _ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(Recv_Callback), item);
                if (connected != null)
                {
                    connected(this);
                }
                // Liveness is reset and heartbeats start only after the connected handlers have
                // returned.
                _Alive = true;
                _HandShakeTimer.Enabled = true;
                _ReconnectTimer.Enabled = false;
            }
            catch (Exception ex)
            {
                onException(ex);
            }
            finally
            {
            }
        }

        private void Recv_Callback(IAsyncResult ar)
        {
            try
            {
                int rev = 0;
                int len = 0;
                int BlockLen = 0;
                int MsgHead = 0;

                try
                {
                    rev = _Socket.EndReceive(ar);

                    if (rev == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    if (rev > 0)
                    {
                        
                        AsyncItem item = (AsyncItem)ar.AsyncState;
                        // RcvCount is the number of unparsed bytes at the start of _ReceiveBuffer.
                        // BlockLen keeps the total of this batch so that leftover bytes can be
                        // located after the loop consumes frames.
                        BlockLen = item.RcvCount = item.RcvCount + rev;
                        // 51 bytes is the smallest possible frame, a 50-byte header plus the
                        // trailing byte with an empty body, so fewer bytes cannot hold a complete
                        // frame.
                        while (item.RcvCount >= 51)
                        {
                            // The length field is big-endian. On little-endian hosts the two bytes
                            // are swapped for the read and then swapped back so that the frame is
                            // passed on unchanged.
                            if (BitConverter.IsLittleEndian) Array.Reverse(_ReceiveBuffer, MsgHead + 48, 2);
                            len = BitConverter.ToUInt16(_ReceiveBuffer, MsgHead + 48);
                            if (BitConverter.IsLittleEndian) Array.Reverse(_ReceiveBuffer, MsgHead + 48, 2);

                            // A frame is 50 + len + 1 bytes long. For example, len 10 needs 61
                            // bytes; with only 55 available the loop stops and waits for more.
                            if (item.RcvCount < 50 + len + 1)
                            {
                                break;
                            }

                            byte[] revMsg = new byte[50 + len + 1];
                            try
                            {
                                Array.Copy(_ReceiveBuffer, MsgHead, revMsg, 0, 50 + len + 1);
                            }
                            catch (Exception)
                            {
                            }

                            // MsgHead moves to the next frame's header in the same buffer.
                            // RcvCount shrinks by the frame's size, for example from 130 to 69
                            // after a 61-byte frame.
                            item.RcvCount = item.RcvCount - (50 + len + 1);
                            MsgHead = MsgHead + 50 + len + 1;

                            if (this.Received != null)
                            {
                                this.Received(this, revMsg);
                            }

                            // Any complete frame counts as proof of life for the heartbeat check.
                            _Alive = true;
                        }

                        if (item.RcvCount > 0)
                        {
                            // Leftover bytes of a partial frame are moved to the front, so the
                            // next receive appends right after them at index RcvCount.
                            Array.Copy(_ReceiveBuffer, BlockLen - item.RcvCount, _ReceiveBuffer, 0, item.RcvCount);
                            // len here is the length from the last header read in this batch, so
                            // the buffer grows to fit an incomplete frame that is bigger than it.
                            // If no header was read, len is 0 and nothing changes.
                            if (50 + len + 1 > _ReceiveBuffer.Length) Array.Resize(ref _ReceiveBuffer, 50 + len + 1);
                            // AsyncItem is a struct, so the updated copy has to be passed as the
                            // state of the next receive to carry RcvCount forward.
                            _Socket.BeginReceive(_ReceiveBuffer, item.RcvCount,_ReceiveBuffer.Length - item.RcvCount, SocketFlags.None, new AsyncCallback(Recv_Callback), item);
                        }
                        else
                            _Socket.BeginReceive(_ReceiveBuffer, item.RcvCount,_ReceiveBuffer.Length - item.RcvCount, SocketFlags.None, new AsyncCallback(Recv_Callback), item);
                    }
                }
                catch (SocketException sex)
                {
                    // These error codes mean the socket is temporarily busy, so the handler waits
                    // one second instead of treating it as a failure. Any other socket error is
                    // rethrown to onException.
                    if (sex.SocketErrorCode == SocketError.WouldBlock ||
                        sex.SocketErrorCode == SocketError.IOPending ||
                        sex.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                    { 
                        //busy try again
                        Thread.Sleep(1000);
                        

                    }
                    else                    
                        throw sex;
                }
            }
            catch (Exception ex)
            {
                 onException(ex);
            }
            finally
            {
                
            }
        }

        public byte[] Recv()
        {
            byte[] values = null;
            try
            {
                int len = 0;

                // Synchronous read of a single frame: the 50-byte header, then len body bytes,
                // then the trailing byte, each read in full by ReceiveRawBuffer. It needs
                // _ReceiveBuffer to have been allocated by a completed connect.
                ReceiveRawBuffer(_ReceiveBuffer, 0, 50, _Socket);
                if (BitConverter.IsLittleEndian) Array.Reverse(_ReceiveBuffer, 48, 2);
                len = BitConverter.ToUInt16(_ReceiveBuffer, 48);
                if (BitConverter.IsLittleEndian) Array.Reverse(_ReceiveBuffer, 48, 2);
                // The buffer grows to fit a frame larger than it before the body is read into it,
                // for example to 61 bytes when len is 10 and the buffer is smaller.
                if (50 + len + 1 > _ReceiveBuffer.Length) Array.Resize(ref _ReceiveBuffer, 50 + len + 1);

                if (len > 0) ReceiveRawBuffer(_ReceiveBuffer, 50, len, _Socket);
                // The trailing byte is always read, even when the body is empty. On any failure
                // the method returns null after onException has started a reconnect.
                ReceiveRawBuffer(_ReceiveBuffer, 50 + len, 1, _Socket);

                values = new byte[50 + len + 1];
                Array.Copy(_ReceiveBuffer, 0, values, 0, values.Length);
            }
            catch (Exception ex)
            {

                onException(ex);

            }
            finally
            {

            }

            return values;
        }

        /// <summary>
        /// State that travels with each asynchronous receive or send. Receives use RcvCount and
        /// sends use buffer and sendedCount.
        /// </summary>
        struct AsyncItem
        {
            public byte[] head;
            public byte[] body;
            public byte[] buffer;
            public int sendedCount;
            public int RcvCount;
        }
        private byte[] _ReceiveBuffer;
        public void Send(byte[] buffer)
        {
            try
            {
                // Turning the heartbeat timer off and back on restarts its countdown, so every
                // send delays the next heartbeat by a full interval.
                _HandShakeTimer.Enabled = false;
                AsyncItem item = new AsyncItem();
                item.buffer = buffer;
                item.sendedCount = 0;
                try
                {
                    
                    // When this busy retry also fails, its exception goes to the outer catch.
                    _Socket.BeginSend(buffer, 0, buffer.Length,SocketFlags.None,new AsyncCallback(Send_Callback), item);
                }
                catch (SocketException sex)
                {
                     if (sex.SocketErrorCode == SocketError.WouldBlock ||
                        sex.SocketErrorCode == SocketError.IOPending ||
                        sex.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                     {
                        //busy try again
                         Thread.Sleep(60);
                         _Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(Send_Callback), item);
                     }
                     else                    
                        throw sex;
                }
                _HandShakeTimer.Enabled = true;
               
            }
            catch (Exception ex)
            {
                onExceptionForError(ex);
                // In non-AutoThread mode the caller also gets the exception, after the socket has
                // been torn down by onExceptionForError.
                if (!_AutoThread) throw ex;
            }
            finally
            {
            }
        }

        private void Send_Callback(IAsyncResult ar)
        {
            try
            {
                int bytes = _Socket.EndSend(ar);
                
                if (bytes == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                if (bytes > 0)
                {
                    AsyncItem item = (AsyncItem)ar.AsyncState;
                    // Partial sends are resumed from sendedCount. Each continuation returns at
                    // once, and its own callback carries the updated struct copy forward.
                    item.sendedCount = item.sendedCount + bytes;

                    // The while loop repeats only when a busy error interrupts BeginSend; after a
                    // successful BeginSend the method returns at once.
                    while (item.sendedCount < item.buffer.Length)
                    {
                        try
                        {
                            _Socket.BeginSend(item.buffer, item.sendedCount, item.buffer.Length - item.sendedCount, SocketFlags.None, new AsyncCallback(Send_Callback), item);
                            return;
                        }
                        catch (SocketException sex)
                        {
                          if (sex.SocketErrorCode == SocketError.WouldBlock ||
                            sex.SocketErrorCode == SocketError.IOPending ||
                            sex.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                            //busy try again
                          Thread.Sleep(60);
                          else
                            throw sex;
                        }
                    }

                    // Sended is raised only after every byte of the buffer has been handed to the
                    // socket.
                    onSended(this, item.buffer);
                }
                else
                    throw new SocketException((int)SocketError.ConnectionReset);
            }
            catch (Exception ex)
            {
                onExceptionForError(ex);
            }
            finally
            {
            }
        }

        #region A-Sync TCP Events

        public delegate void ReceivedHandler(TcpClient s, byte[] buffer);
        public event ReceivedHandler Received;

        public delegate void connectedHandler(TcpClient s);
        public event connectedHandler connected;

        public delegate byte[] SendedHandler(TcpClient s, byte[] buffer);
        public event SendedHandler Sended;

        public delegate void ErrorHandler(TcpClient s, string msg);
        public event ErrorHandler Error;

        public delegate void disconnectedHandler(TcpClient Tcp);
        public event disconnectedHandler Disconnected;
        #endregion
        #region Event Invocators
        private void onDisconnected(TcpClient Tcp)
        {
            if (Disconnected != null)
                Disconnected(Tcp);
        }
        private void onSended(TcpClient Tcp, byte[] buffer)
        {
            if (Sended != null)
            {
                Sended(Tcp, buffer);
            }
        }
        private void onError(TcpClient Tcp, String msg)
        {
            if (Error != null)
                Error(Tcp, msg);

        }
        private void onExceptionForError(Exception ex)
        {
            // Both branches build the same stack trace plus message text. Error is raised, then
            // Disconnected, and then the socket is shut down, closed and set to null.
            if (ex is SocketException)
            {
                SocketException sex = ex as SocketException;
                onError(this, sex.StackTrace + sex.Message);
            }
            else
            {
                onError(this, ex.StackTrace + ex.Message);
            }
            onDisconnected(this);
            if (_Socket != null)
            {
                try
                {
                    if (_Socket.Connected)
                    {
                        _Socket.Shutdown(SocketShutdown.Both);
                    }
                    _Socket.Close();
                    // After this the client has no socket until Connect creates a new one, so
                    // Send, Recv or Disconnect called before that has no socket to work on.
                    _Socket = null;
                }
                catch (SocketException sex)
                {
                    onError(this, sex.StackTrace + sex.Message);
                }
                catch (Exception exx)
                {
                    onError(this, exx.StackTrace + exx.Message);
                }
            }
        }
        private void onException(Exception ex)
        {
            onExceptionForError(ex);
            // Once Close has run, failures are reported but no reconnect is scheduled.
            if (_Closed) return;
            _ReconnectTimer.Enabled = true;
            _HandShakeTimer.Enabled = false;
        }
        #endregion
        //修补粘包情况丢失数据导致取包集合为空的异常
        public void ReceiveRawBuffer(byte[] RcvBuffer, int SourceIndex, int Size, Socket RcvS)
        {
            try
            {
                int rev = 0;
                int revOnly = 0;

                rev += RcvS.Receive(RcvBuffer, SourceIndex, Size, SocketFlags.None);
                if (rev > 0 || Size == 0)
                {
                    while (rev != Size)
                    {
                        rev += revOnly = RcvS.Receive(RcvBuffer,SourceIndex + rev, Size - rev, SocketFlags.None);
                        if (revOnly <= 0)
                        {
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                    }
                }
                else
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
