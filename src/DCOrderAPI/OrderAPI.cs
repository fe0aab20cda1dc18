/*
 * Wraps one TCP order connection. The constructor checks the license, creates ReplyIntegration,
 * the TCP client, watchCount, the log writer and Sign2Hex, and wires their events. Connect keeps
 * the login fields and opens the socket; each connected event sends a login frame. When
 * ReplyIntegration reports ReceivedConnected, the acknowledgement becomes the client's heartbeat
 * buffer. Orders must pass the per-second and per-minute checks, are built by ReplyIntegration,
 * are CA-signed if asked, and all leave through Send, which encodes them when DataEncode is set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using com.solnobex.BI;
using com.solnobex.tool;
using SolteNo;

namespace DCOrderAPI
{
    /// <summary>
    /// 下單API：建立各元件並串接，TcpClient 收到的資料交給 ReplyIntegration，組好的電文經 TcpClient 送出
    /// </summary>
    [LicenseProvider(typeof(APILicenseProvider))]
    public class OrderAPI : IDisposable
    {
        private License _License;
        private ReplyIntegration _ReplyIntegration;
        private com.solnobex.net.TcpClient _TcpClient;
        private watchCount _watchCount;
        private WriterLOG _WriterLOG;
        private Sign2Hex _Sign2Hex;
        /// <summary>
        /// Login fields stored by Connect and resent by TcpClient_connected on every connected
        /// event; null until Connect runs.
        /// </summary>
        private string[] _comact;

        /// <summary>
        /// Exposed so callers can subscribe to its events; the constructor has already attached
        /// this class's own ReceivedReturn and Error handlers.
        /// </summary>
        public ReplyIntegration ReplyIntegration
        {
            get { return _ReplyIntegration; }
        }

        public com.solnobex.net.TcpClient TcpClient
        {
            get { return _TcpClient; }
        }

        /// <summary>
        /// Exposed so the certificate can be chosen on it before SendCAOrder, which reads its
        /// targetCert and errorMessage.
        /// </summary>
        public Sign2Hex Sign2Hex
        {
            get { return _Sign2Hex; }
        }

        public OrderAPI()
        {
            // LicenseManager.Validate throws a LicenseException when no license is granted, so
            // construction stops before any component exists.
            _License = LicenseManager.Validate(typeof(OrderAPI), this);
            // watchCount 的 Log 以 code page 950 寫入
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _ReplyIntegration = new ReplyIntegration();
            _TcpClient = new com.solnobex.net.TcpClient();
            _watchCount = new watchCount();
            _WriterLOG = new WriterLOG("OrderAPI");
            _Sign2Hex = new Sign2Hex();

            // Handlers are attached here, before any Connect, so no connected or received event
            // can arrive unhandled.
            _TcpClient.Received += new com.solnobex.net.TcpClient.ReceivedHandler(TcpClient_Received);
            _TcpClient.connected += new com.solnobex.net.TcpClient.connectedHandler(TcpClient_connected);
            _TcpClient.Error += new com.solnobex.net.TcpClient.ErrorHandler(TcpClient_Error);
            _ReplyIntegration.ReceivedReturn += new ReceivedReturnEventHandler(ReplyIntegration_ReceivedReturn);
            _ReplyIntegration.Error += new ReplyIntegration.ErrorEventHandler(ReplyIntegration_Error);
        }

        /// <summary>
        /// 連線，連上(含重連)後送出登入電文
        /// </summary>
        public void Connect(string host, int port, string[] comact)
        {
            // Stored before connecting because the connected handler reads it as soon as the
            // connection opens.
            _comact = comact;
            _TcpClient.Connect(host, port);
        }

        /// <summary>
        /// 註冊交易帳號
        /// </summary>
        public void RegTradeAct(string brokerid, string act, string subact)
        {
            // A null frame from CombineRegTradeAct is dropped by Send, with no error and no log
            // entry.
            Send(_ReplyIntegration.CombineRegTradeAct(brokerid, act, subact));
        }

        /// <summary>
        /// 下單、刪單、減量、改價
        /// </summary>
        /// <returns>seq；過量或組電文失敗為 null</returns>
        public string SendOrder(string PRODUCTKIND, string EXECTYPE, string BROKERID, string ORDERNO,
                                string INVESTORACNO, string SUBACT, string COMMODITYID, string BS, string ORDERTYPE,
                                decimal ORDERPRICE, int ORDERQUANTITY, string ORDERCONDITION, string OPENOFFSETFLAG, string NETWORKID, string WEBCODE, string SOURCECODE)
        {
            string seq, data;
            // The rate check comes first, so a refused order is never built and never gets a seq.
            if (!checkOrderCount()) return null;
            byte[] buff = _ReplyIntegration.Combine(PRODUCTKIND, EXECTYPE, BROKERID, ORDERNO, INVESTORACNO, SUBACT, COMMODITYID, BS, ORDERTYPE,
                ORDERPRICE, ORDERQUANTITY, ORDERCONDITION, OPENOFFSETFLAG, NETWORKID, WEBCODE, SOURCECODE, out seq, out data);
            if (buff == null) return null;
            Send(buff);
            return seq;
        }

        /// <summary>
        /// CA 簽章下單，憑證先以 Sign2Hex.findCert 選定
        /// </summary>
        /// <returns>seq；過量、組電文或簽章失敗為 null</returns>
        public string SendCAOrder(string PRODUCTKIND, string EXECTYPE, string BROKERID, string ORDERNO,
                                string INVESTORACNO, string SUBACT, string COMMODITYID, string BS, string ORDERTYPE,
                                decimal ORDERPRICE, int ORDERQUANTITY, string ORDERCONDITION, string OPENOFFSETFLAG, string NETWORKID, string WEBCODE, string SOURCECODE,
                                string ID, int algoId, bool notIncludeData)
        {
            string seq, data;
            if (!checkOrderCount()) return null;
            // Combine is called here only for its seq, its data and its null check; the frame it
            // returns is not sent, and the CA frame built from data below is sent instead.
            if (_ReplyIntegration.Combine(PRODUCTKIND, EXECTYPE, BROKERID, ORDERNO, INVESTORACNO, SUBACT, COMMODITYID, BS, ORDERTYPE,
                ORDERPRICE, ORDERQUANTITY, ORDERCONDITION, OPENOFFSETFLAG, NETWORKID, WEBCODE, SOURCECODE, out seq, out data) == null) return null;
            try
            {
                // The text that gets signed is data's ASCII bytes passed through
                // ByteArrayToString; notIncludeData goes to sign unchanged.
                string signature = _Sign2Hex.sign(algoId, _Sign2Hex.ByteArrayToString(Encoding.ASCII.GetBytes(data)), notIncludeData);
                // sign reports failure with an empty string rather than an exception, so its
                // errorMessage is logged here.
                if (signature == "")
                {
                    _WriterLOG.WriteError("Sign2Hex", "SendCAOrder", _Sign2Hex.errorMessage, EventLogEntryType.Error);
                    return null;
                }
                // The frame carries targetCert's serial, so a certificate must already be
                // selected; any exception on this path is logged with its stack trace and gives
                // null.
                Send(_ReplyIntegration.CombineCA(data, signature, ID, _Sign2Hex.targetCert.SerialNumber, seq));
            }
            catch (Exception ex)
            {
                _WriterLOG.WriteError("Sign2Hex", "SendCAOrder", ex.StackTrace + ex.Message, EventLogEntryType.Error);
                return null;
            }
            return seq;
        }

        public void Dispose()
        {
            // The connection is closed before the components that handle its data are disposed.
            _TcpClient.Close();
            _ReplyIntegration.Dispose();
            _watchCount.Dispose();
            _WriterLOG.Close();
            _License.Dispose();
        }

        /// <summary>
        /// 每秒、每分鐘下單量都未過量才可下單
        /// </summary>
        private bool checkOrderCount()
        {
            // && short-circuits, so when the per-second check fails, the per-minute check is not
            // evaluated for that order.
            if (_watchCount.checkOrderCountBySecond() && _watchCount.checkOrderCountByMinute()) return true;
            _WriterLOG.WriteError("watchCount", "checkOrderCount", "下單過量", EventLogEntryType.Warning);
            return false;
        }

        private void Send(byte[] buff)
        {
            // Every Combine result passes through here, so a failed build is ignored rather than
            // sent.
            if (buff == null) return;
            _TcpClient.Send(Encode(buff));
        }

        private byte[] Encode(byte[] buff)
        {
            // Login, registration, orders and the heartbeat all go through this one switch, so all
            // outgoing bytes share one wire format.
            return _ReplyIntegration.DataEncode ? SockClientParserFunction.EncodeData(buff) : buff;
        }

        private void TcpClient_connected(com.solnobex.net.TcpClient s)
        {
            Send(_ReplyIntegration.CombineConnect(_comact));
        }

        private void TcpClient_Received(com.solnobex.net.TcpClient s, byte[] buffer)
        {
            _ReplyIntegration.Received(buffer);
        }

        private void TcpClient_Error(com.solnobex.net.TcpClient s, string msg)
        {
            _WriterLOG.WriteError("TcpClient", "", msg, EventLogEntryType.Error);
        }

        /// <summary>
        /// Only ReceivedConnected is acted on; the ack is stored already encoded, in the form Send
        /// would put on the wire.
        /// </summary>
        private void ReplyIntegration_ReceivedReturn(ReceivedReturnEventArgs e)
        {
            // 連線成功後心跳電文帶 session 序號
            if (e.ReceiveAcion == ReceivedAcion.ReceivedConnected)
                _TcpClient.HandShakeBuffer = Encode(_ReplyIntegration.CombineAck());
        }

        private void ReplyIntegration_Error(string msg)
        {
            _WriterLOG.WriteError("ReplyIntegration", "", msg, EventLogEntryType.Error);
        }
    }
}
