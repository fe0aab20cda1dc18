using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace com.solnobex.BI
{
    public class ReplyIntegration
    {
        /// <summary>
        /// Signature of DbUpateRow, which gets a closed order's stored snapshot after it has been
        /// edited in place. This happens when a change reply (EXECTYPE M) or any error reply
        /// arrives for an order already held in _DelTmp.
        /// </summary>
        public delegate void DbUpateRowEventHandler(DataRow dr);
        /// <summary>
        /// Gets e.StackTrace + e.Message from every catch in this class. The builders and handlers
        /// swallow their own exceptions and report them only through this delegate.
        /// </summary>
        public delegate void ErrorEventHandler(string msg);
        /// <summary>
        /// Gets the whole frame for head kind Other, after decoding when DataEncode is set. The
        /// class does not parse these frames or store them.
        /// </summary>
        public delegate void ReceiveOtherEventHandler(byte[] b);
        /// <summary>
        /// Format of the MDATE column, stamped with local time to the millisecond each time a row
        /// is created or edited.
        /// </summary>
        private const string MDATE_FORMAT = "yyyy/MM/dd HH:mm:ss.fff";

        #region  自訂定義委託成功文字

        /// <summary>
        /// STATUSCODE placed on rows created before any reply, paired with ORDERING as ORDERSTATUS.
        /// Combine and ReceivedOrder use it, and it stays until a reply handler writes a code.
        /// </summary>
        public const string START = "STAR";
        public const string ORDERING = "委託中";
        public const string ORDERINGCANCEL = "取消中";
        public const string ORDERINGDEL = "減量中";
        public const string ORDERINGCHANGE = "改價中";
        public const string ORDERED = "委託成功";
        public const string ORDEREDCANCEL = "取消成功";
        public const string ORDEREDDEL = "減量成功";
        public const string ORDEREDCHANGE = "改價成功";
        public const string MATCHED = "完全成交";
        public const string MATCHEDPART = "部份成交";

        /// <summary>
        /// Codes that the handlers write into STATUSCODE alongside a text from the group above in
        /// ORDERSTATUS.
        /// </summary>
        public const string ORDERED_CODE = "0000";
        public const string ORDEREDCANCEL_CODE = "0002";
        public const string ORDEREDDEL_CODE = "0001";
        public const string ORDEREDCHANGE_CODE = "0006";
        public const string MATCHED_CODE = "0004";
        public const string MATCHEDPART_CODE = "0003";

        #endregion

        #region  自訂定義委託失敗原因

        public const string ERR1 = "委託傳送失敗";
        public const string ERR1_CODE = "ERR1";
        public const string ERR3 = "驗章失敗";
        public const string ERR3_CODE = "ERR3";
        public const string ERR2 = "尚未開盤,委託傳送失敗";
        public const string ERR2_CODE = "ERR2";
        public const string ERR5 = "已收盤,委託傳送失敗";
        public const string ERR5_CODE = "ERR5";

        #endregion

        #region  自訂定義預約單單狀態

        public const string R000 = "預約中";
        public const string R000_CODE = "R000";
        public const string R001 = "預約單減量成功";
        public const string R001_CODE = "R001";
        public const string R002 = "預約單刪單成功";
        public const string R002_CODE = "R002";
        public const string R006 = "預約單改價成功";
        public const string R006_CODE = "R006";
        public const string R009 = "委託已送出";
        public const string R009_CODE = "R009";

        #endregion
        /// <summary>
        /// Snapshots of orders the handlers closed, keyed like _NetWorkidData or _OrderNoData. When
        /// a message misses the live indexes, its key is checked here. A hit returns the snapshot
        /// and no new row is created. Within this class only Clear and Dispose empty it.
        /// </summary>
        private Dictionary<string, DataRow> _DelTmp;
        /// <summary>
        /// Order rows by trimmed seq. Combine adds each new order here. ReceivedErrorReply,
        /// ReceivedMatchReply and ReceivedDeleteReply try it first whenever the seq is not blank;
        /// ReceivedOrder and ReceivedReply try it first only for EXECTYPE 0.
        /// </summary>
        private Dictionary<string, DataRow> _SeqData;
        /// <summary>
        /// Rows whose WEBCODE is LIV, keyed by BROKERID + ORDERNO. Wire fields are concatenated
        /// without trimming, so their padding becomes part of the key, and a lookup must use the
        /// same widths as the insert.
        /// </summary>
        private Dictionary<string, DataRow> _OrderNoData;
        /// <summary>
        /// Rows whose WEBCODE is not LIV, keyed by TRADEDATE + WEBCODE + NETWORKID concatenated
        /// untrimmed. The three order indexes and the table hold the same DataRow objects, so an
        /// edit made through one is seen through all.
        /// </summary>
        private Dictionary<string, DataRow> _NetWorkidData;
        /// <summary>
        /// The open-order table. It is also the lock object that AddRow, Clear, Combine and every
        /// reply handler hold while they touch rows or the indexes.
        /// </summary>
        private DataTable _OrderReply;
        /// <summary>
        /// Gives the schema for fill-detail rows. ReceivedMatchReply adds one row, copies it out
        /// and removes it again, so it leaves the table as it found it.
        /// </summary>
        private DataTable _MatchDetailReply;
        private DataTable _ErrorMapping;
        private DataTable _AccountData;
        /// <summary>
        /// Delegate fields behind the public events below. The events' add and remove accessors
        /// combine into these fields, and the on* helpers invoke them after a null check.
        /// </summary>
        internal ReceiveOtherEventHandler ReceiveOtherHandler;
        internal ReceivedReturnEventHandler ReceivedReturnHandler;
        internal DbUpateRowEventHandler DbUpateRowHandler;
        internal ErrorEventHandler ErrorHandler;
        public string Tradedate
        {
            get { return _Tradedate; }
            set { _Tradedate = value; }
        }
        /// <summary>
        /// Combine encodes this as the order's TRADEDATE and puts it in front of the NETWORKID key
        /// when it looks up change and cancel targets. Those lookups hit only if it equals the
        /// TRADEDATE text that replies carry, because the handlers index rows under the wire value.
        /// </summary>
        private string _Tradedate = "";
        /// <summary>
        /// Setting any of these index properties replaces the dictionary that every handler reads.
        /// The setters do not take the _OrderReply lock.
        /// </summary>
        public Dictionary<string, DataRow> DelTmp
        {
            get { return _DelTmp; }
            set { _DelTmp = value; }
        }
        public Dictionary<string, DataRow> SeqData
        {
            get { return _SeqData; }
            set { _SeqData = value; }
        }
        public Dictionary<string, DataRow> OrderNoData
        {
            get { return _OrderNoData; }
            set { _OrderNoData = value; }
        }
        public Dictionary<string, DataRow> NetWorkidData
        {
            get { return _NetWorkidData; }
            set { _NetWorkidData = value; }
        }
        /// <summary>
        /// When true, Received passes each incoming frame through
        /// SockClientParserFunction.DecodeData before it reads the head. The outgoing frame
        /// builders do not consult it.
        /// </summary>
        public bool DataEncode
        {
            get { return _DataEncode; }
            set { _DataEncode = value; }
        }
        private bool _DataEncode = false;
        /// <summary>
        /// Per-instance order counter. Combine increments it with Interlocked, so concurrent calls
        /// get distinct serials starting at 1. Clear does not reset it.
        /// </summary>
        private int OrderCurrentSerial = 0;
        private string _UserID = "";
        public string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }
        /// <summary>
        /// Five-character prefix taken from the NewSeq of a Connected frame. Combine refuses to
        /// build orders until it holds exactly five characters, and CombineAck echoes it padded to
        /// nine.
        /// </summary>
        private string _seq = "";
        public DataTable OrderReply
        {
            get { return _OrderReply; }
            set { _OrderReply = value; }
        }
        public DataTable MatchDetailReply
        {
            get { return _MatchDetailReply; }
            set { _MatchDetailReply = value; }
        }
        public DataTable ErrorMapping
        {
            get { return _ErrorMapping; }
            set { _ErrorMapping = value; }
        }
        public DataTable AccountData
        {
            get { return _AccountData; }
            set { _AccountData = value; }
        }
        /// <summary>
        /// Raised once for each handled Connected, GeneralTrade, Reply, MatchReply or ReplyError
        /// frame, after the handler returns and outside the _OrderReply lock.
        /// </summary>
        public event ReceivedReturnEventHandler ReceivedReturn
        {
            add { this.ReceivedReturnHandler += value; }
            remove { this.ReceivedReturnHandler -= value; }
        }
        public event DbUpateRowEventHandler DbUpateRow
        {
            add { this.DbUpateRowHandler += value; }
            remove { this.DbUpateRowHandler -= value; }
        }
        public event ErrorEventHandler Error
        {
            add { this.ErrorHandler += value; }
            remove { this.ErrorHandler -= value; }
        }
        public event ReceiveOtherEventHandler ReceivedOther
        {
            add { this.ReceiveOtherHandler += value; }
            remove { this.ReceiveOtherHandler -= value; }
        }
        /// <summary>
        /// Creates both table schemas before the indexes. _OrderReply must exist before any other
        /// call, because it is the lock object in Clear, AddRow, Combine and the handlers.
        /// </summary>
        public ReplyIntegration()
        {
            initializedOrderReplyData();
            initializedMatchDetailReplyData();
            _DelTmp = new Dictionary<string, DataRow>();
            _SeqData = new Dictionary<string, DataRow>();
            _OrderNoData = new Dictionary<string, DataRow>();
            _NetWorkidData = new Dictionary<string, DataRow>();
        }
        /// <summary>
        /// The finalizer runs Dispose, which empties the four indexes and suppresses finalization.
        /// </summary>
        ~ReplyIntegration()
        {
            this.Dispose();
        }
        /// <summary>
        /// Empties the four indexes without taking the lock and leaves the table rows in place.
        /// GC.SuppressFinalize keeps the finalizer from repeating this after an explicit call.
        /// </summary>
        public void Dispose()
        {
            _DelTmp.Clear();
            _SeqData.Clear();
            _OrderNoData.Clear();
            _NetWorkidData.Clear();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Resets open-order state under the lock: all four indexes and every OrderReply row.
        /// MatchDetailReply, the seq prefix and the serial counter are left as they are.
        /// </summary>
        public void Clear()
        {
            lock (_OrderReply)
            {
                _DelTmp.Clear();
                _SeqData.Clear();
                _OrderNoData.Clear();
                _NetWorkidData.Clear();
                OrderReply.Rows.Clear();
            }
        }
        /// <summary>
        /// Reloads an order from an outside row, but only when its NOMATCHQTY is above zero. The
        /// (int) cast needs that column to hold a boxed int; anything else throws
        /// InvalidCastException, and since there is no catch here it reaches the caller. Values are
        /// copied as text and the DataTable converts them to the column type, so "12.5" becomes
        /// decimal 12.5 in ORDERPRICE. Columns not copied, such as ORDERSTATUS and RAWSTATUS, stay
        /// DBNull, so a later reply sees an empty RAWSTATUS.
        /// </summary>
        public void AddRow(string FutureID, DataRow Srcdr)
        {
            DataRow dr;
            lock (_OrderReply)
            {
                if ((int)Srcdr["NOMATCHQTY"] > 0)
                {
                    dr = this._OrderReply.NewRow();
                    dr["TRADEDATE"] = Srcdr["TRADEDATE"].ToString();
                    dr["ORDERNO"] = Srcdr["ORDERNO"].ToString();
                    dr["ORDERTIME"] = Srcdr["ORDERTIME"].ToString();
                    dr["BROKERID"] = Srcdr["BROKERID"].ToString();
                    dr["INVESTORACNO"] = Srcdr["INVESTORACNO"].ToString();
                    dr["SUBACT"] = Srcdr["SUBACT"].ToString();
                    dr["BS"] = Srcdr["BS"].ToString();
                    dr["PRODUCTID"] = Srcdr["PRODUCTID"].ToString();
                    dr["ORDERPRICE"] = Srcdr["ORDERPRICE"].ToString();
                    dr["ORDERQTY"] = Srcdr["ORDERQTY"].ToString();
                    dr["MATCHQTY"] = Srcdr["MATCHQTY"].ToString();
                    dr["NOMATCHQTY"] = Srcdr["NOMATCHQTY"].ToString();
                    dr["DELQTY"] = Srcdr["DELQTY"].ToString();
                    dr["STATUSCODE"] = Srcdr["STATUSCODE"].ToString();
                    dr["NETWORKID"] = Srcdr["NETWORKID"].ToString();
                    dr["WEBCODE"] = Srcdr["WEBCODE"].ToString();
                    dr["PRODUCTKIND"] = Srcdr["PRODUCTKIND"].ToString();
                    dr["OPENOFFSETFLAG"] = Srcdr["OPENOFFSETFLAG"].ToString();
                    dr["ORDERCONDITION"] = Srcdr["ORDERCONDITION"].ToString();
                    dr["MDATE"] = Srcdr["MDATE"].ToString();
                    dr["SEQ"] = Srcdr["SEQ"].ToString();
                    dr["MULTIPLEKIND"] = Srcdr["MULTIPLEKIND"].ToString();
                    dr["SOURCECODE"] = Srcdr["SOURCECODE"].ToString();
                    // Rows.Add enforces the five-column primary key. A row that repeats another
                    // row's SEQ, BROKERID, ORDERNO, NETWORKID and WEBCODE throws
                    // ConstraintException before any index is touched.
                    this._OrderReply.Rows.Add(dr);
                    // A row that is not LIV is indexed by seq (when the seq is not blank) and by
                    // its NETWORKID key; a LIV row only by BROKERID + ORDERNO. Keys come from the
                    // stored strings, so padding in the source values becomes part of the key.
                    if (dr["WEBCODE"].ToString() != "LIV")
                    {
                        if (Srcdr["SEQ"].ToString().Trim() != "")
                            _SeqData[Srcdr["SEQ"].ToString().Trim()] = dr;

                        _NetWorkidData[dr["TRADEDATE"].ToString() + dr["WEBCODE"].ToString() + dr["NETWORKID"].ToString()] = dr;
                    }
                    else
                    {
                        _OrderNoData[dr["BROKERID"].ToString() + dr["ORDERNO"].ToString()] = dr;
                    }
                }
            }
        }
        /// <summary>
        /// Builds the OrderReply schema. The numeric columns default to 0, so the handlers can cast
        /// them to int or add to them on rows built from a single message. Setting the primary key
        /// makes its five columns reject DBNull. SEQ, BROKERID, ORDERNO and NETWORKID therefore get
        /// empty-string defaults, while WEBCODE has none and must be set before Rows.Add.
        /// </summary>
        private void initializedOrderReplyData()
        {
            this._OrderReply = new DataTable("OrderReply");
            this._OrderReply.Columns.Add("TRADEDATE", typeof(string));
            this._OrderReply.Columns.Add("ORDERNO", typeof(string));
            this._OrderReply.Columns.Add("ORDERTIME", typeof(string));
            this._OrderReply.Columns.Add("BROKERID", typeof(string));
            this._OrderReply.Columns.Add("INVESTORACNO", typeof(string));
            this._OrderReply.Columns.Add("SUBACT", typeof(string));
            this._OrderReply.Columns.Add("BS", typeof(string));
            this._OrderReply.Columns.Add("PRODUCTID", typeof(string));
            this._OrderReply.Columns.Add("ORDERPRICE", typeof(decimal));
            this._OrderReply.Columns.Add("ORDERQTY", typeof(int));
            this._OrderReply.Columns.Add("MATCHQTY", typeof(int));
            this._OrderReply.Columns.Add("NOMATCHQTY", typeof(int));
            this._OrderReply.Columns.Add("DELQTY", typeof(int));
            this._OrderReply.Columns.Add("STATUSCODE", typeof(string));
            this._OrderReply.Columns.Add("ORDERSTATUS", typeof(string));
            this._OrderReply.Columns.Add("NETWORKID", typeof(string));
            this._OrderReply.Columns.Add("WEBCODE", typeof(string));
            this._OrderReply.Columns.Add("PRODUCTKIND", typeof(string));
            this._OrderReply.Columns.Add("OPENOFFSETFLAG", typeof(string));
            this._OrderReply.Columns.Add("ORDERCONDITION", typeof(string));
            this._OrderReply.Columns.Add("ORDERTYPE", typeof(string));
            this._OrderReply.Columns.Add("MDATE", typeof(string));
            this._OrderReply.Columns.Add("SEQ", typeof(string));
            this._OrderReply.Columns.Add("MULTIPLEKIND", typeof(string));
            this._OrderReply.Columns.Add("MULTIPLENAME", typeof(string));
            this._OrderReply.Columns.Add("SOURCECODE", typeof(string));
            this._OrderReply.Columns.Add("ORDERKIND", typeof(string));
            this._OrderReply.Columns.Add("IP", typeof(string));
            this._OrderReply.Columns.Add("RAWSTATUS", typeof(string));

            this._OrderReply.Columns["ORDERPRICE"].DefaultValue = 0;
            this._OrderReply.Columns["ORDERQTY"].DefaultValue = 0;
            this._OrderReply.Columns["MATCHQTY"].DefaultValue = 0;
            this._OrderReply.Columns["NOMATCHQTY"].DefaultValue = 0;
            this._OrderReply.Columns["DELQTY"].DefaultValue = 0;
            this._OrderReply.Columns["SEQ"].DefaultValue = "";
            this._OrderReply.Columns["BROKERID"].DefaultValue = "";
            this._OrderReply.Columns["ORDERNO"].DefaultValue = "";
            this._OrderReply.Columns["NETWORKID"].DefaultValue = "";

            DataColumn[] PrimaryKeyColumns = new DataColumn[5];
            PrimaryKeyColumns[0] = _OrderReply.Columns["SEQ"];
            PrimaryKeyColumns[1] = _OrderReply.Columns["BROKERID"];
            PrimaryKeyColumns[2] = _OrderReply.Columns["ORDERNO"];
            PrimaryKeyColumns[3] = _OrderReply.Columns["NETWORKID"];
            PrimaryKeyColumns[4] = _OrderReply.Columns["WEBCODE"];
            _OrderReply.PrimaryKey = PrimaryKeyColumns;
            // CaseSensitive makes key comparisons tell letter case apart, so a message whose key
            // differs only in case matches no existing row.
            _OrderReply.CaseSensitive = true;
        }
        /// <summary>
        /// Builds the fill-detail schema: the main leg plus two further legs (suffixes 1 and 2)
        /// whose product ids come from getMultipleProductID. Its key of BROKERID, ORDERNO,
        /// MATCHSEQ, NETWORKID and WEBCODE makes those columns non-null whenever a row is added.
        /// </summary>
        private void initializedMatchDetailReplyData()
        {
            this._MatchDetailReply = new DataTable("MATCHDETAILREPLY");
            this._MatchDetailReply.Columns.Add("INVESTORACNO", typeof(string));
            this._MatchDetailReply.Columns.Add("SUBACT", typeof(string));
            this._MatchDetailReply.Columns.Add("ORDERNO", typeof(string));
            this._MatchDetailReply.Columns.Add("TRADEDATE", typeof(string));
            this._MatchDetailReply.Columns.Add("MATCHTIME", typeof(string));
            this._MatchDetailReply.Columns.Add("BS", typeof(string));
            this._MatchDetailReply.Columns.Add("PRODUCTID", typeof(string));
            this._MatchDetailReply.Columns.Add("MATCHPRICE", typeof(decimal));
            this._MatchDetailReply.Columns.Add("MATCHQTY", typeof(int));
            this._MatchDetailReply.Columns.Add("NETWORKID", typeof(string));
            this._MatchDetailReply.Columns.Add("WEBCODE", typeof(string));
            this._MatchDetailReply.Columns.Add("PRODUCTKIND", typeof(string));
            this._MatchDetailReply.Columns.Add("OPENOFFSETFLAG", typeof(string));
            this._MatchDetailReply.Columns.Add("MATCHSEQ", typeof(string));
            this._MatchDetailReply.Columns.Add("MDATE", typeof(string));
            this._MatchDetailReply.Columns.Add("BS1", typeof(string));
            this._MatchDetailReply.Columns.Add("PRODUCTID1", typeof(string));
            this._MatchDetailReply.Columns.Add("MATCHPRICE1", typeof(decimal));
            this._MatchDetailReply.Columns.Add("MATCHQTY1", typeof(int));
            this._MatchDetailReply.Columns.Add("BS2", typeof(string));
            this._MatchDetailReply.Columns.Add("PRODUCTID2", typeof(string));
            this._MatchDetailReply.Columns.Add("MATCHPRICE2", typeof(decimal));
            this._MatchDetailReply.Columns.Add("MATCHQTY2", typeof(int));
            this._MatchDetailReply.Columns.Add("MULTIPLEKIND", typeof(string));
            this._MatchDetailReply.Columns.Add("MULTIPLENAME", typeof(string));
            this._MatchDetailReply.Columns.Add("BROKERID", typeof(string));
            this._MatchDetailReply.Columns.Add("ORDERKIND", typeof(string));

            DataColumn[] PrimaryKeyColumns = new DataColumn[5];
            PrimaryKeyColumns[0] = _MatchDetailReply.Columns["BROKERID"];
            PrimaryKeyColumns[1] = _MatchDetailReply.Columns["ORDERNO"];
            PrimaryKeyColumns[2] = _MatchDetailReply.Columns["MATCHSEQ"];
            PrimaryKeyColumns[3] = _MatchDetailReply.Columns["NETWORKID"];
            PrimaryKeyColumns[4] = _MatchDetailReply.Columns["WEBCODE"];
            _MatchDetailReply.PrimaryKey = PrimaryKeyColumns;
            _MatchDetailReply.CaseSensitive = true;
        }
        /// <summary>
        /// 接收資料
        /// </summary>
        /// <param name="buffer">需解密的資料(简单编码)</param>
        /// <returns></returns>
        public byte[] Received(byte[] buffer)
        {
            // All of the steps share one try. An exception from decoding, from reading the head,
            // or from a ReceivedReturn or ReceivedOther subscriber is reported through onError,
            // and the frame is still returned. The seqs and message time are read for every head
            // kind, even kinds that never use them.
            try
            {
                // Decoding replaces the local buffer. The return value is therefore the decoded
                // frame when DataEncode is set and the input frame otherwise.
                if (_DataEncode)
                {
                    buffer = SockClientParserFunction.DecodeData(buffer);
                }
                string oldSeq, NewSeq;
                string SOLNOBEXMessageTime;
                oldSeq = SockClientParserFunction.getSOLNOBEXRawDataOldSeq(buffer);
                NewSeq = SockClientParserFunction.getSOLNOBEXRawDataNewSeq(buffer);
                SOLNOBEXMessageTime = SockClientParserFunction.getSOLNOBEXMessageTime(buffer);
                // Dispatch uses the first byte alone. Head values not listed here fall to default
                // and are dropped without raising an event.
                switch (buffer[0])
                {
                    case SockClientParserFunction.SOLNOBEXSocketHead.Connecting:
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.Alive:  //啟始傳送回報
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.Connected:  //連線成功
                        // Keeps the first five characters of NewSeq as the prefix for order seqs.
                        // A NewSeq shorter than five makes Substring throw; the catch reports it,
                        // no Connected event is raised, and _seq keeps its previous value.
                        _seq = NewSeq.Substring(0, 5);
                        onReceivedReturn(ReceivedAcion.ReceivedConnected, new ReplyObject());
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.GeneralTrade:  // 成功委託回報
                        onReceivedReturn(ReceivedAcion.ReceivedOrder, ReceivedOrder(oldSeq, NewSeq, SOLNOBEXMessageTime, buffer));
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.Reply:	// 改刪價量回報
                        // EXECTYPE 4 and 5 remove quantity, so they go to ReceivedDeleteReply.
                        // Every other EXECTYPE, including 0, M and unknown values, goes through
                        // ReceivedReply.
                        string exectype = SockClientParserFunction.getExecType(buffer);
                        switch (exectype)
                        {
                            case "4":
                            case "5":
                                onReceivedReturn(ReceivedAcion.ReceivedDeleteReply, ReceivedDeleteReply(oldSeq, NewSeq, SOLNOBEXMessageTime, buffer));
                                break;
                            default:
                                onReceivedReturn(ReceivedAcion.ReceivedReply, ReceivedReply(oldSeq, NewSeq, SOLNOBEXMessageTime, buffer));
                                break;
                        }
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.MatchReply:  //成交回報
                        onReceivedReturn(ReceivedAcion.ReceivedMatchReply, ReceivedMatchReply(oldSeq, NewSeq, SOLNOBEXMessageTime, buffer));
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.ReplyError:
                        onReceivedReturn(ReceivedAcion.ReceivedErrorReply, ReceivedErrorReply(oldSeq, NewSeq, SOLNOBEXMessageTime, buffer));
                        break;
                    case 0x32: // 錯誤訊息
                    case SockClientParserFunction.SOLNOBEXSocketHead.CATrade:  //失敗委託回報	
                        break;
                    case SockClientParserFunction.SOLNOBEXSocketHead.Other:  // 類股推送
                        // Other frames bypass the tables and go to ReceivedOther subscribers as
                        // raw bytes; with no subscriber they are dropped.
                        if (ReceiveOtherHandler != null)
                        {
                            ReceiveOtherHandler(buffer);
                        }
                        break;
                    case 0x30:  // 動作註冊
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buffer;
        }
        /// <summary>
        /// Builds a heartbeat frame: an Alive head with _seq padded to nine in both seq fields, no
        /// body, then the End byte. LENGTH is zero, so both of its bytes are zero in either byte
        /// order and need no swap. If building fails, onError is called and null is returned.
        /// </summary>
        public byte[] CombineAck()
        {
            byte[] buff = null;
            try
            {
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = new SockClientParserFunction.SOLNOBEXHead();
                SOLNOBEXHead.HEAD = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.Alive };
                // MESSAGETIME is local time as HHmmssfff, nine ASCII characters. Every builder in
                // this class uses the same form.
                SOLNOBEXHead.MESSAGETIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEXHead.OLDSEQ = ASCIIEncoding.ASCII.GetBytes(_seq.PadRight(9, ' '));
                SOLNOBEXHead.NEWSEQ = ASCIIEncoding.ASCII.GetBytes(_seq.PadRight(9, ' '));
                SOLNOBEXHead.USERID = ASCIIEncoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                SOLNOBEXHead.LENGTH = BitConverter.GetBytes(Convert.ToInt16(0));
                // The head struct is serialized first, and pobj is one byte longer so the End
                // marker can follow it.
                buff = SockClientParserFunction.StructureToByteArray(SOLNOBEXHead);
                byte[] pobj = new byte[buff.Length + 1];
                Array.Copy(buff, 0, pobj, 0, buff.Length);
                pobj[pobj.Length - 1] = SockClientParserFunction.SOLNOBEXSocketHead.End;
                buff = pobj;
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buff;
        }
        /// <summary>
        /// Builds the Connecting frame. Each comact entry is padded to ten characters (a longer
        /// entry is kept whole), and the entries are joined into the body. For example, {"A", "BC"}
        /// gives a 20-byte body and LENGTH 20, sent as bytes 0x00, 0x14. Both seq fields are nine
        /// spaces. A null comact or entry throws inside the try, so null is returned after onError.
        /// </summary>
        public byte[] CombineConnect(string[] comact)
        {
            byte[] buff = null;
            try
            {
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = new SockClientParserFunction.SOLNOBEXHead();
                string conm = "";
                byte[] _conm = null;
                for (int tmp = 0; tmp < comact.Length; tmp++)
                {
                    conm += comact[tmp].PadRight(10, ' ');
                }
                _conm = ASCIIEncoding.ASCII.GetBytes(conm);
                SOLNOBEXHead.HEAD = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.Connecting };
                SOLNOBEXHead.MESSAGETIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEXHead.OLDSEQ = ASCIIEncoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEXHead.NEWSEQ = ASCIIEncoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEXHead.USERID = ASCIIEncoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                SOLNOBEXHead.LENGTH = BitConverter.GetBytes(Convert.ToInt16(_conm.Length));
                // BitConverter writes host byte order. Reversing on little-endian machines puts
                // LENGTH in big-endian order, most significant byte first.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(SOLNOBEXHead.LENGTH);
                }
                buff = SockClientParserFunction.StructureToByteArray(SOLNOBEXHead);
                // Frame layout is the serialized head, then the body, then the End byte.
                byte[] pobj = new byte[buff.Length + _conm.Length + 1];
                Array.Copy(buff, 0, pobj, 0, buff.Length);
                Array.Copy(_conm, 0, pobj, buff.Length, _conm.Length);
                pobj[pobj.Length - 1] = SockClientParserFunction.SOLNOBEXSocketHead.End;
                buff = pobj;
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buff;
        }
        /// <summary>
        /// Builds the register frame. Its body is brokerid, act and subact, each padded to seven
        /// characters, which is 21 bytes when none of them is longer. For example, "B1", "A1", "S1"
        /// give LENGTH 21, sent big-endian. A null argument throws inside the try, so null is
        /// returned after onError.
        /// </summary>
        public byte[] CombineRegTradeAct(string brokerid, string act, string subact)
        {
            byte[] buff = null;
            try
            {
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = new SockClientParserFunction.SOLNOBEXHead();
                string conm = "";
                byte[] _conm = null;
                conm += brokerid.PadRight(7, ' ') + act.PadRight(7, ' ') + subact.PadRight(7, ' ');
                _conm = ASCIIEncoding.ASCII.GetBytes(conm);
                SOLNOBEXHead.HEAD = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.RegTradeAct };
                SOLNOBEXHead.MESSAGETIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEXHead.OLDSEQ = ASCIIEncoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEXHead.NEWSEQ = ASCIIEncoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEXHead.USERID = ASCIIEncoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                SOLNOBEXHead.LENGTH = BitConverter.GetBytes(Convert.ToInt16(_conm.Length));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(SOLNOBEXHead.LENGTH);
                }
                buff = SockClientParserFunction.StructureToByteArray(SOLNOBEXHead);
                byte[] pobj = new byte[buff.Length + _conm.Length + 1];
                Array.Copy(buff, 0, pobj, 0, buff.Length);
                Array.Copy(_conm, 0, pobj, buff.Length, _conm.Length);
                pobj[pobj.Length - 1] = SockClientParserFunction.SOLNOBEXSocketHead.End;
                buff = pobj;
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buff;
        }
        /// <summary>
        /// Builds the Connected frame with the given seq, padded to nine, in both seq fields and no
        /// body. Like CombineAck, its zero LENGTH needs no byte swap.
        /// </summary>
        public byte[] CombineConnected(string seq)
        {
            byte[] buff = null;
            try
            {
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = new SockClientParserFunction.SOLNOBEXHead();
                SOLNOBEXHead.HEAD = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.Connected };
                SOLNOBEXHead.MESSAGETIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEXHead.OLDSEQ = ASCIIEncoding.ASCII.GetBytes(seq.PadRight(9, ' '));
                SOLNOBEXHead.NEWSEQ = ASCIIEncoding.ASCII.GetBytes(seq.PadRight(9, ' '));
                SOLNOBEXHead.USERID = ASCIIEncoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                SOLNOBEXHead.LENGTH = BitConverter.GetBytes(Convert.ToInt16(0));
                buff = SockClientParserFunction.StructureToByteArray(SOLNOBEXHead);
                byte[] pobj = new byte[buff.Length + 1];
                Array.Copy(buff, 0, pobj, 0, buff.Length);
                pobj[pobj.Length - 1] = SockClientParserFunction.SOLNOBEXSocketHead.End;
                buff = pobj;
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buff;
        }
        /// <summary>
        /// Builds an order frame and records the order locally. Steps run in this order: fill the
        /// Order body and return its ASCII text in data; form the seq and build the head; update
        /// OrderReply under the lock according to EXECTYPE; serialize head, body and End. If _seq
        /// is not five characters, the method throws before seq is set. data is then already
        /// filled, seq stays empty, onError is called and null is returned.
        /// </summary>
        public byte[] Combine(string PRODUCTKIND, string EXECTYPE, string BROKERID, string ORDERNO,
                                string INVESTORACNO, string SUBACT, string COMMODITYID, string BS, string ORDERTYPE,
                                decimal ORDERPRICE, int ORDERQUANTITY, string ORDERCONDITION, string OPENOFFSETFLAG, string NETWORKID, string WEBCODE, string SOURCECODE,
                                out string seq, out string data)
        {
            byte[] buff = null;
            data = "";
            seq = "";
            try
            {
                SockClientParserFunction.Order Order = new SockClientParserFunction.Order();
                // Text fields are padded to fixed widths with spaces. PadRight never shortens, so
                // a value that is too long is passed to the struct as is. TRADEDATE goes in
                // unpadded.
                Order.TRADEDATE = ASCIIEncoding.ASCII.GetBytes(_Tradedate);
                Order.ORDERTIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmss"));
                Order.PRODUCTKIND = ASCIIEncoding.ASCII.GetBytes(PRODUCTKIND.PadRight(1, ' '));
                Order.EXECTYPE = ASCIIEncoding.ASCII.GetBytes(EXECTYPE.PadRight(1, ' '));
                Order.BROKERID = ASCIIEncoding.ASCII.GetBytes(BROKERID.PadRight(7, ' '));
                Order.ORDERNO = ASCIIEncoding.ASCII.GetBytes(ORDERNO.PadRight(5, ' '));
                Order.INVESTORACNO = ASCIIEncoding.ASCII.GetBytes(INVESTORACNO.PadRight(7, ' '));
                Order.SUBACT = ASCIIEncoding.ASCII.GetBytes(SUBACT.PadRight(7, ' '));
                Order.COMMODITYID = ASCIIEncoding.ASCII.GetBytes(COMMODITYID.PadRight(20, ' '));
                Order.BS = ASCIIEncoding.ASCII.GetBytes(BS.PadRight(1, ' '));
                // decimal.ToString uses the current culture, and the text is padded to eleven
                // characters. Where the culture uses a dot, 105.5 gives "105.5" followed by six
                // spaces.
                Order.ORDERPRICE = ASCIIEncoding.ASCII.GetBytes(ORDERPRICE.ToString().PadRight(11, ' '));
                Order.ORDERQUANTITY = ASCIIEncoding.ASCII.GetBytes(ORDERQUANTITY.ToString().PadRight(4, ' '));
                Order.ORDERCONDITION = ASCIIEncoding.ASCII.GetBytes(ORDERCONDITION.PadRight(1, ' '));
                Order.OPENOFFSETFLAG = ASCIIEncoding.ASCII.GetBytes(OPENOFFSETFLAG.PadRight(1, ' '));
                Order.ORDERTYPE = ASCIIEncoding.ASCII.GetBytes(ORDERTYPE.PadRight(1, ' '));
                Order.SOURCECODE = ASCIIEncoding.ASCII.GetBytes(SOURCECODE.PadRight(1, ' '));
                Order.NETWORKID = ASCIIEncoding.ASCII.GetBytes(NETWORKID.PadRight(10, ' '));
                Order.WEBCODE = ASCIIEncoding.ASCII.GetBytes(WEBCODE.PadRight(3, ' '));
                Order.IP = ASCIIEncoding.ASCII.GetBytes(WEBCODE.PadRight(30, ' '));
                // ORDERKIND is sent as a single space, and the new row stores the unpadded KIND.
                string KIND = "";
                Order.ORDERKIND = ASCIIEncoding.ASCII.GetBytes(KIND.PadRight(1, ' '));
                data = ASCIIEncoding.ASCII.GetString(SockClientParserFunction.StructureToByteArray(Order));
                // Interlocked.Increment gives each call its own serial even when orders are built
                // on several threads. The counter still advances when the length check on the next
                // line fails.
                int serial = Interlocked.Increment(ref OrderCurrentSerial);
                if (_seq.Length != 5) throw new Exception("seq error");
                // The seq is the five-character prefix followed by the serial text, left-padded
                // with zeros to four characters. With prefix "12345" and serial text "7", seq is
                // "123450007", nine characters, the width the other builders pad their seq fields
                // to. Serial text longer than four characters makes the seq longer than nine.
                seq = _seq + Function.Int2String(serial).PadLeft(4, '0');
                SockClientParserFunction.SOLNOBEXOrder SOLNOBEXOrder = new SockClientParserFunction.SOLNOBEXOrder();
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = new SockClientParserFunction.SOLNOBEXHead();
                SOLNOBEXHead.HEAD = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.GeneralTrade };
                SOLNOBEXHead.MESSAGETIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEXHead.OLDSEQ = ASCIIEncoding.ASCII.GetBytes(seq);
                SOLNOBEXHead.NEWSEQ = ASCIIEncoding.ASCII.GetBytes(seq);
                SOLNOBEXHead.USERID = ASCIIEncoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                // LENGTH is the marshalled size of the Order struct, sent big-endian. Reversing
                // bytes 0 and 1 covers the whole Int16.
                SOLNOBEXHead.LENGTH = BitConverter.GetBytes(Convert.ToInt16(Marshal.SizeOf(Order)));
                if (BitConverter.IsLittleEndian) Array.Reverse(SOLNOBEXHead.LENGTH, 0, 2);

                string tradedate = _Tradedate;

                SOLNOBEXOrder.Head = SOLNOBEXHead;
                SOLNOBEXOrder.Order = Order;
                SOLNOBEXOrder.End = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.End };
                // The trimmed seq is what the new row stores and what _SeqData is keyed on. This
                // matches the trimmed seqs the reply handlers look up.
                seq = seq.Trim();
                // The local record is updated after the frame parts are ready but before
                // serialization. A failure inside this block leaves buff null even though data and
                // seq are already set.
                lock (_OrderReply)
                {
                    DataRow dr;
                    // EXECTYPE 0 adds a row. Types 5, 4 and M mark an existing row as ORDERINGDEL,
                    // ORDERINGCANCEL or ORDERINGCHANGE. Any other EXECTYPE changes nothing
                    // locally, but the frame is still built and returned.
                    switch (EXECTYPE)
                    {
                        // A new order starts with zero matched, unmatched and deleted quantity,
                        // STATUSCODE START and RAWSTATUS 1. It is indexed by seq only. Its
                        // NETWORKID or ORDERNO key is added later, when ReceivedOrder or
                        // ReceivedReply handles EXECTYPE 0 for it.
                        case "0":
                            dr = _OrderReply.NewRow();
                            dr["TRADEDATE"] = _Tradedate;
                            dr["ORDERNO"] = ORDERNO;
                            dr["ORDERTIME"] = DateTime.Now.ToString("HH:mm:ss");
                            dr["BROKERID"] = BROKERID;
                            dr["INVESTORACNO"] = INVESTORACNO;
                            dr["SUBACT"] = SUBACT;
                            dr["BS"] = BS;
                            dr["PRODUCTID"] = COMMODITYID;
                            dr["ORDERPRICE"] = ORDERPRICE;
                            dr["ORDERQTY"] = ORDERQUANTITY;
                            dr["MATCHQTY"] = 0;
                            dr["NOMATCHQTY"] = 0;
                            dr["DELQTY"] = 0;
                            dr["STATUSCODE"] = START;
                            dr["ORDERSTATUS"] = ORDERING;
                            dr["NETWORKID"] = NETWORKID;
                            dr["WEBCODE"] = WEBCODE;
                            dr["PRODUCTKIND"] = PRODUCTKIND;
                            dr["OPENOFFSETFLAG"] = OPENOFFSETFLAG;
                            dr["ORDERCONDITION"] = ORDERCONDITION;
                            dr["ORDERTYPE"] = ORDERTYPE;
                            dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            dr["SEQ"] = seq;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                            dr["SOURCECODE"] = SOURCECODE;
                            dr["ORDERKIND"] = KIND;
                            dr["RAWSTATUS"] = "1";
                            this._OrderReply.Rows.Add(dr);
                            // Dictionary.Add, unlike the indexer used everywhere else, throws
                            // ArgumentException when the seq is already present. The catch then
                            // reports it and the method returns null.
                            _SeqData.Add(seq, dr);
                            break;
                        case "5":
                            // Existing orders are found only through the key indexes. LIV uses
                            // BROKERID + ORDERNO; other WEBCODEs use tradedate + WEBCODE +
                            // NETWORKID, built from the unpadded arguments. A miss leaves dr null
                            // and changes no row, but the frame is still sent.
                            if (WEBCODE != "LIV")
                                _NetWorkidData.TryGetValue(tradedate + WEBCODE + NETWORKID, out dr);
                            else
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);

                            // The row, if found, is wrapped in an array of length zero or one, so
                            // the edit below runs only on a hit.
                            DataRow[] _dr;
                            if (dr == null)
                            {
                                _dr = new DataRow[0];
                            }
                            else
                            {
                                _dr = new DataRow[1] { dr };
                            }

                            if (_dr.Length > 0)
                            {
                                // BeginEdit and EndEdit group the changes into one row edit.
                                // Column-change events and constraint checks happen once, at
                                // EndEdit.
                                _dr[0].BeginEdit();
                                // The history is reset to "1" until the reply arrives.
                                _dr[0]["ORDERSTATUS"] = ORDERINGDEL;
                                _dr[0]["RAWSTATUS"] = "1";
                                _dr[0]["SOURCECODE"] = SOURCECODE;
                                _dr[0].EndEdit();
                            }
                            break;
                        // A cancel request uses the same lookup as a reduce, marks ORDERINGCANCEL
                        // and resets RAWSTATUS to 1.
                        case "4":
                            if (WEBCODE != "LIV")
                                _NetWorkidData.TryGetValue(tradedate + WEBCODE + NETWORKID, out dr);
                            else
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            if (dr == null)
                            {
                                _dr = new DataRow[0];
                            }
                            else
                            {
                                _dr = new DataRow[1] { dr };
                            }
                            if (_dr.Length > 0)
                            {
                                _dr[0].BeginEdit();
                                _dr[0]["RAWSTATUS"] = "1";
                                _dr[0]["ORDERSTATUS"] = ORDERINGCANCEL;
                                _dr[0]["SOURCECODE"] = SOURCECODE;
                                _dr[0].EndEdit();
                            }
                            break;
                        // A change request also stores the requested ORDERTYPE. ORDERPRICE stays
                        // until ReceivedReply writes the price the reply carries.
                        case "M":
                            if (WEBCODE != "LIV")
                                _NetWorkidData.TryGetValue(tradedate + WEBCODE + NETWORKID, out dr);
                            else
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            if (dr == null)
                            {
                                _dr = new DataRow[0];
                            }
                            else
                            {
                                _dr = new DataRow[1] { dr };
                            }
                            if (_dr.Length > 0)
                            {
                                _dr[0].BeginEdit();
                                _dr[0]["ORDERSTATUS"] = ORDERINGCHANGE;
                                _dr[0]["RAWSTATUS"] = "1";
                                _dr[0]["SOURCECODE"] = SOURCECODE;
                                _dr[0]["ORDERTYPE"] = ORDERTYPE;
                                _dr[0].EndEdit();
                            }
                            break;
                    }
                }

                // Serializes head, body and End as one struct; this is the value returned.
                buff = SockClientParserFunction.StructureToByteArray(SOLNOBEXOrder);
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buff;
        }
        /// <summary>
        /// Builds a signed-order frame: the head, then CombinedDATA, ID padded to 15, CertSerial
        /// padded to 8, Signature, and the End byte. LENGTH counts the four body parts, for example
        /// 120 + 15 + 8 + 344 = 487, and is sent big-endian as UInt16. A total above 65535 makes
        /// Convert.ToUInt16 throw, so null is returned after onError. The seq is encoded exactly as
        /// given, without padding, and no table is changed.
        /// </summary>
        public byte[] CombineCA(string CombinedDATA, string Signature, string ID, string CertSerial, string seq)
        {
            byte[] buff = null;
            try
            {
                byte[] cCombinedDATA = ASCIIEncoding.ASCII.GetBytes(CombinedDATA);
                byte[] cID = ASCIIEncoding.ASCII.GetBytes(ID.PadRight(15, ' '));
                byte[] cCertSerial = ASCIIEncoding.ASCII.GetBytes(CertSerial.PadRight(8, ' '));
                byte[] cSignature = ASCIIEncoding.ASCII.GetBytes(Signature);
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = new SockClientParserFunction.SOLNOBEXHead();
                SOLNOBEXHead.HEAD = new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.CATrade };
                SOLNOBEXHead.MESSAGETIME = ASCIIEncoding.ASCII.GetBytes(DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEXHead.OLDSEQ = ASCIIEncoding.ASCII.GetBytes(seq);
                SOLNOBEXHead.NEWSEQ = ASCIIEncoding.ASCII.GetBytes(seq);
                SOLNOBEXHead.USERID = ASCIIEncoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                int Length = cID.Length + cCertSerial.Length + cCombinedDATA.Length + cSignature.Length;
                SOLNOBEXHead.LENGTH = BitConverter.GetBytes(Convert.ToUInt16(Length));
                if (BitConverter.IsLittleEndian) Array.Reverse(SOLNOBEXHead.LENGTH, 0, 2);

                byte[] head = SockClientParserFunction.StructureToByteArray(SOLNOBEXHead);
                List<byte> pobj = new List<byte>();
                pobj.AddRange(head);
                pobj.AddRange(cCombinedDATA);
                pobj.AddRange(cID);
                pobj.AddRange(cCertSerial);
                pobj.AddRange(cSignature);
                pobj.AddRange(new byte[] { SockClientParserFunction.SOLNOBEXSocketHead.End });
                buff = pobj.ToArray();
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return buff;
        }
        /// <summary>
        /// Copies every value of Src into Des by column position. Both rows must share the
        /// OrderReply or MatchDetailReply schema. Every caller passes a fresh NewRow() as Des,
        /// which yields a detached snapshot.
        /// </summary>
        private void CopySrcToDesRow(DataRow Des, DataRow Src)
        {
            // Copies by ordinal index, so column order must match, not names. Des needs at least
            // as many columns as Src.
            for (int i = 0; i < Src.ItemArray.Length; i++)
            {
                Des[i] = Src[i];
            }
        }
        /// <summary>
        ///  1:表示傳送連線成功回報可送下單動作
        /// 2:表示連線MQ失敗
        /// 3:驗印失敗 
        /// 都不等於1 都要讓前端知道不能下單
        /// </summary> 
        /// <param name="RawStatus"></param>
        /// <returns></returns>
        private bool getRawStatus(string RawStatus)
        {
            return true;
        }

        /// <summary>
        /// Handles the exchange echo of an order frame. It finds the local row, refreshes the time,
        /// routing and source fields, and sets RAWSTATUS back to 1; for EXECTYPE 0 it also indexes
        /// the row under its key. With no row, it creates one unless the order is already closed in
        /// _DelTmp. A found row is handed out live in ret.ReplyDr, whereas the reply, error, fill
        /// and delete handlers hand out a detached copy of a found row.
        /// </summary>
        private ReplyObject ReceivedOrder(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ret = new ReplyObject();
            try
            {
                ret.OldSeq = seq;
                ret.NewSeq = NewSeq;
                SockClientParserFunction.SOLNOBEXOrder SOLNOBEXOrder = new SockClientParserFunction.SOLNOBEXOrder();
                // The echo is parsed from offset 0 as a whole SOLNOBEXOrder, header included, the
                // layout Combine builds. The other reply handlers read their body from offset 50.
                ParserStruct<SockClientParserFunction.SOLNOBEXOrder>.ByteArrayToStructure(buffer, ref SOLNOBEXOrder);
                SockClientParserFunction.Order Order = SOLNOBEXOrder.Order;
                SockClientParserFunction.SOLNOBEXHead SOLNOBEXHead = SOLNOBEXOrder.Head;
                string MESSAGETIME = ASCIIEncoding.ASCII.GetString(SOLNOBEXHead.MESSAGETIME);
                string OLDSEQ = ASCIIEncoding.ASCII.GetString(SOLNOBEXHead.OLDSEQ);
                string NEWSEQ = ASCIIEncoding.ASCII.GetString(SOLNOBEXHead.NEWSEQ);
                string USERID = ASCIIEncoding.ASCII.GetString(SOLNOBEXHead.USERID);
                string LENGTH = ASCIIEncoding.ASCII.GetString(SOLNOBEXHead.LENGTH);
                string PRODUCTKIND = ASCIIEncoding.ASCII.GetString(Order.PRODUCTKIND);
                string EXECTYPE = ASCIIEncoding.ASCII.GetString(Order.EXECTYPE);
                string BROKERID = ASCIIEncoding.ASCII.GetString(Order.BROKERID);
                string ORDERNO = ASCIIEncoding.ASCII.GetString(Order.ORDERNO);
                string INVESTORACNO = ASCIIEncoding.ASCII.GetString(Order.INVESTORACNO);
                string SUBACT = ASCIIEncoding.ASCII.GetString(Order.SUBACT);
                string COMMODITYID = ASCIIEncoding.ASCII.GetString(Order.COMMODITYID);
                string BS = ASCIIEncoding.ASCII.GetString(Order.BS);
                string ORDERPRICE = ASCIIEncoding.ASCII.GetString(Order.ORDERPRICE);
                string ORDERQUANTITY = ASCIIEncoding.ASCII.GetString(Order.ORDERQUANTITY);
                string ORDERCONDITION = ASCIIEncoding.ASCII.GetString(Order.ORDERCONDITION);
                string OPENOFFSETFLAG = ASCIIEncoding.ASCII.GetString(Order.OPENOFFSETFLAG);
                string ORDERTYPE = ASCIIEncoding.ASCII.GetString(Order.ORDERTYPE);
                string SOURCECODE = ASCIIEncoding.ASCII.GetString(Order.SOURCECODE);
                string NETWORKID = ASCIIEncoding.ASCII.GetString(Order.NETWORKID);
                string WEBCODE = ASCIIEncoding.ASCII.GetString(Order.WEBCODE);
                string IP = ASCIIEncoding.ASCII.GetString(Order.IP);
                string KIND = ASCIIEncoding.ASCII.GetString(Order.ORDERKIND);
                // Wire fields keep their fixed-width padding. The index keys below are built from
                // the padded strings.
                string TRADEDATE = ASCIIEncoding.ASCII.GetString(Order.TRADEDATE);
                lock (_OrderReply)
                {
                    DataRow[] _dr;
                    DataRow dr;
                    // For a new order the echo's OLDSEQ is tried first, because Combine indexed
                    // the row only by seq. If that misses, or for any other EXECTYPE, the key
                    // index chosen by WEBCODE is used.
                    if (EXECTYPE == "0")
                    {
                        if (OLDSEQ.Trim() != "")
                        {
                            _SeqData.TryGetValue(OLDSEQ.Trim(), out dr);
                            if (dr == null)
                            {
                                if (WEBCODE != "LIV")
                                {
                                    _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                                }
                                else
                                {
                                    _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                                }
                            }
                        }
                        else
                        {
                            if (WEBCODE != "LIV")
                            {
                                _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (WEBCODE != "LIV")
                        {
                            _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        _dr = new DataRow[0];
                    }
                    else
                    {
                        _dr = new DataRow[1] { dr };
                    }
                    if (_dr.Length > 0)
                    {
                        {
                            _dr[0].BeginEdit();
                            // ORDERTIME gets local time with hundredths of a second, unlike the
                            // HH:mm:ss used when rows are created.
                            _dr[0]["ORDERTIME"] = DateTime.Now.ToString("HH:mm:ss.ff");
                            // Reduce, cancel and change echoes leave ORDERPRICE as it is. Other
                            // EXECTYPEs store the echoed price text, which the decimal column
                            // parses; text it cannot parse throws and the echo goes to onError.
                            if (EXECTYPE == "4" || EXECTYPE == "5" || EXECTYPE == "M")
                            {
                            }
                            else
                                _dr[0]["ORDERPRICE"] = ORDERPRICE;
                            _dr[0]["WEBCODE"] = WEBCODE;
                            _dr[0]["NETWORKID"] = NETWORKID;
                            _dr[0]["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            _dr[0]["SOURCECODE"] = SOURCECODE;
                            _dr[0]["SUBACT"] = SUBACT;
                            _dr[0]["ORDERKIND"] = KIND;
                            _dr[0]["IP"] = IP;
                            // RAWSTATUS is reset to 1, so the next ReceivedReply makes it 12, a
                            // value its closing check skips.
                            _dr[0]["RAWSTATUS"] = "1";
                            _dr[0].EndEdit();
                            ret.ReplyDr = _dr[0];

                            // Only new orders are re-indexed, under the echo's own key. If
                            // WEBCODE/NETWORKID or BROKERID/ORDERNO is blank, no key entry is
                            // made, and the row can then be reached only by seq.
                            if (EXECTYPE == "0")
                            {
                                if (WEBCODE != "LIV")
                                {
                                    if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                        _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                                }
                                else
                                {
                                    if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                        _OrderNoData[BROKERID + ORDERNO] = dr;
                                }
                            }
                        }
                    }
                    else
                    {
                        {
                            // No row was found. If the key is in _DelTmp, the order is closed and
                            // its snapshot is returned unchanged. Otherwise a row is built from
                            // the echo with ORDERING status and RAWSTATUS 1, and indexed by OLDSEQ
                            // and by key.
                            bool closed = false;
                            if (WEBCODE != "LIV")
                            {
                                closed = _DelTmp.ContainsKey(TRADEDATE + WEBCODE + NETWORKID);
                            }
                            else
                            {
                                closed = _DelTmp.ContainsKey(BROKERID + ORDERNO);
                            }
                            if (!closed)
                            {
                                dr = this._OrderReply.NewRow();
                                dr["TRADEDATE"] = TRADEDATE;
                                dr["ORDERTIME"] = DateTime.Now.ToString("HH:mm:ss");
                                dr["INVESTORACNO"] = INVESTORACNO;
                                dr["SUBACT"] = SUBACT;
                                dr["BS"] = BS;
                                dr["PRODUCTKIND"] = PRODUCTKIND;
                                dr["PRODUCTID"] = COMMODITYID;
                                dr["ORDERPRICE"] = ORDERPRICE;
                                dr["ORDERQTY"] = ORDERQUANTITY;
                                dr["STATUSCODE"] = START;
                                dr["ORDERSTATUS"] = ORDERING;
                                dr["NETWORKID"] = NETWORKID;
                                dr["PRODUCTKIND"] = PRODUCTKIND;
                                dr["OPENOFFSETFLAG"] = OPENOFFSETFLAG;
                                dr["ORDERTYPE"] = ORDERTYPE;
                                dr["ORDERCONDITION"] = ORDERCONDITION;
                                dr["SEQ"] = OLDSEQ.Trim();
                                dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                                dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                                dr["SOURCECODE"] = SOURCECODE;
                                dr["BROKERID"] = BROKERID;
                                dr["WEBCODE"] = WEBCODE;
                                dr["ORDERKIND"] = KIND;
                                dr["IP"] = IP;
                                dr["RAWSTATUS"] = "1";
                                // Rows.Add throws ConstraintException if another row has the same
                                // five key values. The catch reports it, and ret.ReplyDr is not
                                // set by this call.
                                this._OrderReply.Rows.Add(dr);
                                ret.ReplyDr = dr;
                                if (OLDSEQ.Trim() != "")
                                {
                                    _SeqData[OLDSEQ.Trim()] = dr;
                                }
                                if (WEBCODE != "LIV")
                                {
                                    if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                        _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                                }
                                else
                                {
                                    if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                        _OrderNoData[BROKERID + ORDERNO] = dr;
                                }
                            }
                            else
                            {
                                if (WEBCODE != "LIV")
                                {
                                    ret.ReplyDr = _DelTmp[TRADEDATE + WEBCODE + NETWORKID];
                                }
                                else
                                {
                                    ret.ReplyDr = _DelTmp[BROKERID + ORDERNO];
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return ret;
        }
        /// <summary>
        /// Handles replies other than reduce and cancel. The body is parsed from offset 50, which
        /// is the size of the head fields as the builders fill them (1 + 9 + 9 + 9 + 20 + 2). The
        /// handler finds the row, copies the reply's fields, works out NOMATCHQTY and status,
        /// appends 2 to RAWSTATUS and may close the order. A found row is returned as a detached
        /// copy; a new row is returned live.
        /// </summary>
        private ReplyObject ReceivedReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ret = new ReplyObject();
            try
            {
                ret.OldSeq = seq;
                ret.NewSeq = NewSeq;
                SockClientParserFunction.Reply Reply = new SockClientParserFunction.Reply();
                ParserStruct<SockClientParserFunction.Reply>.ByteArrayToStructure(buffer, 50, ref Reply);
                string NETWORKID = ASCIIEncoding.ASCII.GetString(Reply.NETWORKID);
                string PRODUCTKIND = ASCIIEncoding.ASCII.GetString(Reply.PRODUCTKIND);
                string INVESTORACNO = ASCIIEncoding.ASCII.GetString(Reply.INVESTORACNO);
                string SUBACT = ASCIIEncoding.ASCII.GetString(Reply.SUBACT);
                string EXECTYPE = ASCIIEncoding.ASCII.GetString(Reply.EXECTYPE);
                ret.Exectype = EXECTYPE;
                string ORDERNO = ASCIIEncoding.ASCII.GetString(Reply.ORDERNO);
                string BS = ASCIIEncoding.ASCII.GetString(Reply.BS);
                string COMMODITYID = ASCIIEncoding.ASCII.GetString(Reply.COMMODITYID);
                string ORDERTYPE = ASCIIEncoding.ASCII.GetString(Reply.ORDERTYPE);
                // decimal.Parse and int.Parse use the current culture and accept surrounding
                // spaces. Non-numeric price or quantity text throws, and the reply is dropped
                // through onError before the lock is taken.
                decimal ORDERPRICE = decimal.Parse(ASCIIEncoding.ASCII.GetString(Reply.ORDERPRICE));
                int ORDERQTY = int.Parse(ASCIIEncoding.ASCII.GetString(Reply.ORDERQUANTITY));
                // NoMatchQty takes the AFTERQUANTITY field. int.Parse accepts the space
                // padding but throws on an all-blank field, and that drops the whole reply through
                // onError before any table change.
                int NoMatchQty = int.Parse(ASCIIEncoding.ASCII.GetString(Reply.AFTERQUANTITY));
                int BEFOREQUANTITY = int.Parse(ASCIIEncoding.ASCII.GetString(Reply.BEFOREQUANTITY));
                string OPENOFFSETFLAG = ASCIIEncoding.ASCII.GetString(Reply.OPENOFFSETFLAG);
                string ORDERCONDITION = ASCIIEncoding.ASCII.GetString(Reply.ORDERCONDITION);
                string BROKERID = ASCIIEncoding.ASCII.GetString(Reply.BROKERID);
                string SOURCECODE = ASCIIEncoding.ASCII.GetString(Reply.SOURCECODE);
                string TRADEDATE = ASCIIEncoding.ASCII.GetString(Reply.TRADEDATE);
                string ORDERTIME = ASCIIEncoding.ASCII.GetString(Reply.ORDERTIME);
                string WEBCODE = ASCIIEncoding.ASCII.GetString(Reply.WEBCODE);
                string KIND = ASCIIEncoding.ASCII.GetString(Reply.ORDERKIND);
                // ORDERTIME arrives as HHmmss and becomes HH:mm:ss, so 093015 becomes 09:30:15.
                // Fewer than six characters makes Substring throw.
                ORDERTIME = ORDERTIME.Substring(0, 2) + ":" + ORDERTIME.Substring(2, 2) + ":" + ORDERTIME.Substring(4, 2);
                // Trimmed to match the trimmed seqs that Combine and the handlers store in
                // _SeqData.
                seq = seq.Trim();
                lock (_OrderReply)
                {
                    DataRow[] _dr;
                    DataRow dr;
                    // The seq index is tried only for EXECTYPE 0 replies. Change and other replies
                    // go straight to the key index chosen by WEBCODE.
                    if (EXECTYPE == "0")
                    {
                        if (seq.Trim() != "")
                        {
                            _SeqData.TryGetValue(seq.Trim(), out dr);
                            if (dr == null)
                            {
                                if (WEBCODE != "LIV")
                                {
                                    _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                                }
                                else
                                {
                                    _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                                }
                            }
                        }
                        else
                        {
                            if (WEBCODE != "LIV")
                            {
                                _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (WEBCODE != "LIV")
                        {
                            _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                        }
                    }
                    // The row, if found, is wrapped in an array of length zero or one, so the
                    // update runs only on a hit.
                    if (dr == null)
                    {
                        _dr = new DataRow[0];
                    }
                    else
                    {
                        _dr = new DataRow[1] { dr };
                    }
                    if (_dr.Length > 0)
                    {
                        {
                            _dr[0].BeginEdit();
                            _dr[0]["ORDERNO"] = ORDERNO;
                            _dr[0]["TRADEDATE"] = TRADEDATE;
                            _dr[0]["ORDERQTY"] = ORDERQTY;
                            _dr[0]["ORDERTIME"] = ORDERTIME;
                            _dr[0]["ORDERPRICE"] = ORDERPRICE;
                            _dr[0]["ORDERQTY"] = ORDERQTY;
                            // An E in RAWSTATUS means a fill, delete or error reached the row
                            // before any reply appended 2. The row's own counts are then newer
                            // than AFTERQUANTITY, so NOMATCHQTY is recomputed as ORDERQTY −
                            // MATCHQTY − DELQTY, floored at 0. For example, ORDERQTY 5, MATCHQTY
                            // 2, DELQTY 0 and RAWSTATUS 4E give 3, whatever AFTERQUANTITY says.
                            if (_dr[0]["RAWSTATUS"].ToString().Contains("E") == false)
                                _dr[0]["NOMATCHQTY"] = NoMatchQty;
                            else
                            {
                                if (((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] - (int)_dr[0]["DELQTY"]) >= 0)
                                    _dr[0]["NOMATCHQTY"] = (int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] - (int)_dr[0]["DELQTY"];
                                else
                                    _dr[0]["NOMATCHQTY"] = 0;
                            }
                            _dr[0]["PRODUCTKIND"] = PRODUCTKIND;
                            _dr[0]["BROKERID"] = BROKERID;
                            // SOURCECODE is taken from the reply only for new orders. A change or
                            // cancel keeps the source that Combine recorded with the request.
                            if (EXECTYPE == "0")
                            {
                                _dr[0]["SOURCECODE"] = SOURCECODE;
                            }
                            _dr[0]["OPENOFFSETFLAG"] = OPENOFFSETFLAG.Trim();
                            _dr[0]["SUBACT"] = SUBACT;
                            _dr[0]["ORDERTYPE"] = ORDERTYPE;
                            _dr[0]["ORDERCONDITION"] = ORDERCONDITION;
                            _dr[0]["WEBCODE"] = WEBCODE;
                            _dr[0]["ORDERKIND"] = KIND;
                            // SEQ is part of the primary key. If the reply's seq gives this row
                            // the same five key values as another row, EndEdit throws and the
                            // reply goes to onError.
                            _dr[0]["SEQ"] = seq.Trim();
                            // A row whose STATUSCODE is ERRDS48 keeps its status text and code,
                            // but its quantities and RAWSTATUS still change.
                            if (_dr[0]["STATUSCODE"].ToString() != "ERRDS48")
                            {
                                if (_dr[0]["RAWSTATUS"].ToString().Contains("E") == false)
                                {
                                    // Without E, a new-order reply sets ORDERED. A change reply
                                    // sets MATCHED when fills cover the whole order and
                                    // ORDEREDCHANGE otherwise: ORDERQTY 3 with MATCHQTY 3 gives
                                    // MATCHED, and MATCHQTY 1 gives ORDEREDCHANGE. Other EXECTYPEs
                                    // keep the current status.
                                    switch (EXECTYPE)
                                    {
                                        case "0":
                                            _dr[0]["ORDERSTATUS"] = ORDERED;
                                            _dr[0]["STATUSCODE"] = ORDERED_CODE;
                                            break;
                                        case "M":                                                                           
                                            if ((int)_dr[0]["MATCHQTY"]>0)
                                            {
                                                if ((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] <= 0)
                                                {
                                                    _dr[0]["ORDERSTATUS"] = MATCHED;
                                                    _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                                }
                                                else
                                                {
                                                    _dr[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                    _dr[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                                }
                                            }
                                            else
                                            {
                                                _dr[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                _dr[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                            }
                                            
                                            break;
                                        default: break;
                                    }
                                }
                                else
                                {
                                    //E的狀況下 表示exchange做過刪改了 
                                    //所以如果是刪單就要看MATCH了幾筆 減掉下單數量
                                    switch (EXECTYPE)
                                    {
                                        case "0": //書面 0:類型是櫃台網路交易借來用的 非exchange
                                            switch (ORDERCONDITION)  //這邊是exchange送回來的 非櫃台
                                            {
                                                case "R":    //ROD
                                                    if ((int)_dr[0]["MATCHQTY"] > 0) //如果成交量有大於0就繼續檢查數量合理性
                                                    {                                                        
                                                        if ((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] <= 0)
                                                        {
                                                            _dr[0]["ORDERSTATUS"] = MATCHED;
                                                            _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                                        }
                                                        else
                                                        {
                                                            _dr[0]["ORDERSTATUS"] = MATCHEDPART;
                                                            _dr[0]["STATUSCODE"] = MATCHEDPART_CODE;
                                                        }//部分成交
                                                    }
                                                    else
                                                    {
                                                        _dr[0]["ORDERSTATUS"] = ORDERED;
                                                        _dr[0]["STATUSCODE"] = ORDERED_CODE;
                                                    }
                                                    break;
                                                case "I":   //IOC
                                                case "F":   //FOK
                                                    if ((int)_dr[0]["MATCHQTY"] > 0)
                                                    {
                                                        if ((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] <= 0)
                                                        {
                                                            _dr[0]["ORDERSTATUS"] = MATCHED;
                                                            _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                                        }
                                                        else
                                                        {
                                                            _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                                            _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                                        _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                                    }
                                                    break;
                                            }
                                            break;
                                        // Reduce and cancel replies with E leave the status
                                        // unchanged.
                                        case "5":
                                        case "4":
                                            break;
                                        case "M":
                                            switch (ORDERCONDITION)
                                            {
                                                case "I":   //IOC
                                                case "F":   //FOK
                                                    if (((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"]) == 0)
                                                    {
                                                        _dr[0]["ORDERSTATUS"] = MATCHED;
                                                        _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                                    }
                                                    else
                                                    {
                                                        _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                                        _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                                    }
                                                    break;
                                                default:
                                                    if ((int)_dr[0]["MATCHQTY"] > 0)
                                                    {
                                                        if (((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"]) == 0)
                                                        {
                                                            _dr[0]["ORDERSTATUS"] = MATCHED;
                                                            _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                                        }
                                                        else
                                                        {
                                                            _dr[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                            _dr[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _dr[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                        _dr[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                                    }
                                                    break;
                                            }
                                            break;
                                    }
                                }
                            }
                            _dr[0]["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            _dr[0]["NETWORKID"] = NETWORKID;
                            // Appending 2 records that a reply has been applied. The closing
                            // checks here and in the other handlers require a 2 before they drop a
                            // row.
                            _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "2";
                            _dr[0].EndEdit();
                            // A new-order reply re-indexes the row under the reply's key. Later
                            // fills and deletes that look up by key then find it. Blank key parts
                            // mean no entry is made.
                            if (EXECTYPE == "0")
                            {
                                if (WEBCODE != "LIV")
                                {
                                    if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                        _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                                }
                                else
                                {
                                    if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                        _OrderNoData[BROKERID + ORDERNO] = dr;
                                }
                            }
                            // The returned row is a detached copy taken after the edit, so
                            // subscribers see this reply's result even if the live row is removed
                            // below.
                            ret.ReplyDr = this._OrderReply.NewRow();
                            CopySrcToDesRow(ret.ReplyDr, _dr[0]);
                            // Without E, the row closes when NOMATCHQTY is zero, RAWSTATUS is
                            // neither 12 nor 2, and ORDERTYPE is not M. A fresh order's first
                            // reply gives 12 and stays open even at zero. A row at 124, because a
                            // fill came after its reply, becomes 1242 on another reply and closes.
                            // Closing stores the snapshot in _DelTmp, drops the seq and key
                            // entries and removes the row from the table.
                            if (_dr[0]["RAWSTATUS"].ToString().Contains("E") == false)
                            {
                                if (_dr[0]["RAWSTATUS"].ToString() != "12" && _dr[0]["RAWSTATUS"].ToString() != "2")
                                {
                                    if ((int)_dr[0]["NOMATCHQTY"] == 0 && _dr[0]["RAWSTATUS"].ToString().Contains("2") && ORDERTYPE!="M")
                                    {
                                        if (WEBCODE != "LIV")
                                            _DelTmp[TRADEDATE + WEBCODE + NETWORKID] = ret.ReplyDr;
                                        else
                                            _DelTmp[BROKERID + ORDERNO] = ret.ReplyDr;
                                        _SeqData.Remove(seq);
                                        if (WEBCODE != "LIV")
                                            _NetWorkidData.Remove(TRADEDATE + WEBCODE + NETWORKID);
                                        else
                                            _OrderNoData.Remove(BROKERID + ORDERNO);
                                        this._OrderReply.Rows.Remove(_dr[0]);
                                    }
                                }
                            }
                            else
                            {
                                // With E, the snapshot is stored in _DelTmp when NOMATCHQTY is
                                // zero, but the live row stays in the table and its indexes. Later
                                // messages still reach it through the indexes, which are checked
                                // before _DelTmp.
                                if ((int)_dr[0]["NOMATCHQTY"] == 0 && _dr[0]["RAWSTATUS"].ToString().Contains("2"))
                                {
                                    if (WEBCODE != "LIV")
                                        _DelTmp[TRADEDATE + WEBCODE + NETWORKID] = ret.ReplyDr;
                                    else
                                        _DelTmp[BROKERID + ORDERNO] = ret.ReplyDr;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No row was found. A key in _DelTmp marks a closed order, and its
                        // snapshot is returned; for a change reply the snapshot's ORDERPRICE is
                        // updated and DbUpateRow is raised while the lock is still held. Otherwise
                        // a new row is built from the reply.
                        bool closed = false;
                        if (WEBCODE != "LIV")
                        {
                            closed = _DelTmp.ContainsKey(TRADEDATE + WEBCODE + NETWORKID);
                        }
                        else
                        {
                            closed = _DelTmp.ContainsKey(BROKERID + ORDERNO);
                        }
                        if (!closed)
                        {
                            dr = this._OrderReply.NewRow();

                            dr["ORDERNO"] = ORDERNO;
                            dr["TRADEDATE"] = TRADEDATE;
                            dr["ORDERTIME"] = ORDERTIME;
                            dr["INVESTORACNO"] = INVESTORACNO;
                            dr["SUBACT"] = SUBACT;
                            dr["BS"] = BS;
                            dr["PRODUCTID"] = COMMODITYID;
                            dr["ORDERPRICE"] = ORDERPRICE;
                            dr["ORDERQTY"] = ORDERQTY;
                            dr["NOMATCHQTY"] = NoMatchQty;
                            dr["STATUSCODE"] = "";
                            dr["NETWORKID"] = NETWORKID;
                            dr["PRODUCTKIND"] = PRODUCTKIND;
                            dr["OPENOFFSETFLAG"] = OPENOFFSETFLAG;
                            dr["ORDERTYPE"] = ORDERTYPE;
                            dr["ORDERCONDITION"] = ORDERCONDITION;
                            dr["NETWORKID"] = NETWORKID;
                            dr["SEQ"] = seq;
                            dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            dr["ORDERTYPE"] = ORDERTYPE;
                            dr["SOURCECODE"] = SOURCECODE;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                            if (EXECTYPE == "0")
                            {
                                dr["SOURCECODE"] = SOURCECODE;
                            }
                            dr["ORDERKIND"] = KIND;
                            dr["BROKERID"] = BROKERID;
                            dr["WEBCODE"] = WEBCODE;
                            // A row created by a reply takes its status from EXECTYPE alone, and M
                            // leaves STATUSCODE empty. RAWSTATUS starts as DBNull, whose ToString
                            // is an empty string, so the append below gives 2.
                            switch (EXECTYPE)
                            {
                                case "0":
                                    dr["ORDERSTATUS"] = ORDERED;
                                    dr["STATUSCODE"] = ORDERED_CODE;
                                    break;
                                case "5":
                                    dr["ORDERSTATUS"] = ORDERINGDEL;
                                    dr["STATUSCODE"] = ORDEREDDEL_CODE;
                                    break;
                                case "4":
                                    dr["ORDERSTATUS"] = ORDERINGCANCEL;
                                    dr["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                    break;
                                case "M":
                                    dr["ORDERSTATUS"] = ORDEREDCHANGE;
                                    dr["STATUSCODE"] = "";
                                    break;
                            }
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "2";
                            // Rows.Add throws ConstraintException if another row has the same five
                            // key values. The catch reports it, and no index is changed.
                            this._OrderReply.Rows.Add(dr);
                            ret.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (WEBCODE != "LIV")
                            {
                                if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                    _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                            }
                            else
                            {
                                if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                    _OrderNoData[BROKERID + ORDERNO] = dr;
                            }
                        }
                        else
                        {
                            if (WEBCODE != "LIV")
                            {
                                ret.ReplyDr = _DelTmp[TRADEDATE + WEBCODE + NETWORKID];
                            }
                            else
                            {
                                ret.ReplyDr = _DelTmp[BROKERID + ORDERNO];
                            }
                            if (EXECTYPE == "M")
                            {
                                ret.ReplyDr["ORDERPRICE"] = ORDERPRICE;
                                onDbUpateRow(ret.ReplyDr);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return ret;
        }
        /// <summary>
        /// Handles an error reply. The wire's STATUSCODE and ORDERSTATUS replace the row's status,
        /// and 5 is appended to RAWSTATUS. A row with zero NOMATCHQTY that has already seen a reply
        /// is closed. A row without 2 gets E, so its next reply works out NOMATCHQTY from the row's
        /// own counts. For an order already closed, the snapshot's status is overwritten and
        /// DbUpateRow is raised.
        /// </summary>
        private ReplyObject ReceivedErrorReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ret = new ReplyObject();
            try
            {
                ret.OldSeq = seq;
                ret.NewSeq = NewSeq;
                SockClientParserFunction.ReplyError ReplyError = new SockClientParserFunction.ReplyError();
                ParserStruct<SockClientParserFunction.ReplyError>.ByteArrayToStructure(buffer, 50, ref ReplyError);
                string NETWORKID = ASCIIEncoding.ASCII.GetString(ReplyError.NETWORKID);
                string PRODUCTKIND = ASCIIEncoding.ASCII.GetString(ReplyError.PRODUCTKIND);
                string INVESTORACNO = ASCIIEncoding.ASCII.GetString(ReplyError.INVESTORACNO);
                string SUBACT = ASCIIEncoding.ASCII.GetString(ReplyError.SUBACT);
                string EXECTYPE = ASCIIEncoding.ASCII.GetString(ReplyError.EXECTYPE);
                ret.Exectype = EXECTYPE;
                string ORDERNO = ASCIIEncoding.ASCII.GetString(ReplyError.ORDERNO);
                string BS = ASCIIEncoding.ASCII.GetString(ReplyError.BS);
                string COMMODITYID = ASCIIEncoding.ASCII.GetString(ReplyError.COMMODITYID);
                string ORDERTYPE = ASCIIEncoding.ASCII.GetString(ReplyError.ORDERTYPE);
                decimal ORDERPRICE = decimal.Parse(ASCIIEncoding.ASCII.GetString(ReplyError.ORDERPRICE));
                int ORDERQTY = int.Parse(ASCIIEncoding.ASCII.GetString(ReplyError.ORDERQUANTITY));
                int NoMatchQty = int.Parse(ASCIIEncoding.ASCII.GetString(ReplyError.AFTERQUANTITY));
                int BEFOREQUANTITY = int.Parse(ASCIIEncoding.ASCII.GetString(ReplyError.BEFOREQUANTITY));
                string OPENOFFSETFLAG = ASCIIEncoding.ASCII.GetString(ReplyError.OPENOFFSETFLAG);
                string ORDERCONDITION = ASCIIEncoding.ASCII.GetString(ReplyError.ORDERCONDITION);
                string BROKERID = ASCIIEncoding.ASCII.GetString(ReplyError.BROKERID);
                string TRADEDATE = ASCIIEncoding.ASCII.GetString(ReplyError.TRADEDATE);
                string ORDERTIME = ASCIIEncoding.ASCII.GetString(ReplyError.ORDERTIME);
                string STATUSCODE = ASCIIEncoding.ASCII.GetString(ReplyError.STATUSCODE);
                string WEBCODE = ASCIIEncoding.ASCII.GetString(ReplyError.WEBCODE);
                string SOURCECODE = ASCIIEncoding.ASCII.GetString(ReplyError.SOURCECODE);
                // Decoded with Encoding.Default, the system code page, so non-ASCII status text is
                // kept. ASCII decoding would turn each byte above 0x7F into a question mark.
                string ORDERSTATUS = System.Text.Encoding.Default.GetString(ReplyError.ORDERSTATUS);
                // HHmmss becomes HH:mm:ss, so 153000 becomes 15:30:00. Fewer than six characters
                // makes Substring throw and the error reply is dropped through onError.
                ORDERTIME = ORDERTIME.Substring(0, 2) + ":" + ORDERTIME.Substring(2, 2) + ":" + ORDERTIME.Substring(4, 2);
                string KIND = ASCIIEncoding.ASCII.GetString(ReplyError.ORDERKIND);

                seq = seq.Trim();
                lock (_OrderReply)
                {
                    DataRow[] _dr;
                    DataRow dr;
                    // This handler, like the fill and delete handlers, tries the seq index first
                    // for every EXECTYPE when the seq is not blank.
                    if (seq.Trim() != "")
                    {
                        _SeqData.TryGetValue(seq.Trim(), out dr);
                        if (dr == null)
                        {
                            if (WEBCODE != "LIV")
                            {
                                _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (WEBCODE != "LIV")
                        {
                            _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        _dr = new DataRow[0];
                    }
                    else
                    {
                        _dr = new DataRow[1] { dr };
                    }
                    if (_dr.Length > 0)
                    {
                        {
                            _dr[0].BeginEdit();
                            // Quantities are left alone here. Only identity, timing and status
                            // fields take the reply's values.
                            _dr[0]["ORDERNO"] = ORDERNO;
                            _dr[0]["TRADEDATE"] = TRADEDATE;
                            _dr[0]["ORDERTIME"] = ORDERTIME;
                            _dr[0]["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            _dr[0]["SUBACT"] = SUBACT;
                            _dr[0]["NETWORKID"] = NETWORKID;
                            _dr[0]["STATUSCODE"] = STATUSCODE;
                            _dr[0]["ORDERSTATUS"] = ORDERSTATUS;
                            _dr[0]["WEBCODE"] = WEBCODE;
                            _dr[0]["ORDERKIND"] = KIND;
                            _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "5";
                            _dr[0].EndEdit();
                            ret.ReplyDr = this._OrderReply.NewRow();
                            CopySrcToDesRow(ret.ReplyDr, _dr[0]);
                            // The 5 is appended after any 2, so Contains("2") here means some
                            // reply has already reached the row. For example, RAWSTATUS 12 with
                            // NOMATCHQTY 0 becomes 125 and closes, while a row at 1 becomes 15E
                            // and stays open.
                            if ((int)_dr[0]["NOMATCHQTY"] == 0 && _dr[0]["RAWSTATUS"].ToString().Contains("2"))
                            {
                                if (WEBCODE != "LIV")
                                    _DelTmp[TRADEDATE + WEBCODE + NETWORKID] = ret.ReplyDr;
                                else
                                    _DelTmp[BROKERID + ORDERNO] = ret.ReplyDr;
                                _SeqData.Remove(seq);
                                if (WEBCODE != "LIV")
                                    _NetWorkidData.Remove(TRADEDATE + WEBCODE + NETWORKID);
                                else
                                    _OrderNoData.Remove(BROKERID + ORDERNO);
                                this._OrderReply.Rows.Remove(_dr[0]);
                            }
                            else
                            {
                                if (_dr[0]["RAWSTATUS"].ToString().Contains("2") == false)
                                {
                                    _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "E";
                                }
                            }

                        }
                    }
                    else
                    {
                        bool closed = false;
                        if (WEBCODE != "LIV")
                        {
                            closed = _DelTmp.ContainsKey(TRADEDATE + WEBCODE + NETWORKID);
                        }
                        else
                        {
                            closed = _DelTmp.ContainsKey(BROKERID + ORDERNO);
                        }

                        // A row created from an error keeps NOMATCHQTY at its default of 0 and
                        // gets RAWSTATUS 5E. A later reply therefore works out the unmatched count
                        // from ORDERQTY − MATCHQTY − DELQTY.
                        if (!closed)
                        {
                            dr = this._OrderReply.NewRow();
                            dr["ORDERNO"] = ORDERNO;
                            dr["TRADEDATE"] = TRADEDATE;
                            dr["ORDERTIME"] = ORDERTIME;
                            dr["INVESTORACNO"] = INVESTORACNO;
                            dr["SUBACT"] = SUBACT;
                            dr["BS"] = BS;
                            dr["PRODUCTID"] = COMMODITYID;
                            dr["NETWORKID"] = NETWORKID;
                            dr["ORDERPRICE"] = ORDERPRICE;
                            dr["ORDERQTY"] = ORDERQTY;
                            dr["PRODUCTKIND"] = PRODUCTKIND;
                            dr["OPENOFFSETFLAG"] = OPENOFFSETFLAG.Trim();
                            dr["ORDERCONDITION"] = ORDERCONDITION;
                            dr["NETWORKID"] = NETWORKID;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                            dr["STATUSCODE"] = STATUSCODE;
                            dr["ORDERSTATUS"] = ORDERSTATUS;
                            dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            dr["SEQ"] = seq.Trim();
                            dr["WEBCODE"] = WEBCODE;
                            dr["BROKERID"] = BROKERID;
                            dr["ORDERTYPE"] = ORDERTYPE;
                            dr["SOURCECODE"] = SOURCECODE;
                            dr["ORDERKIND"] = KIND;
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "5";
                            if (dr["RAWSTATUS"].ToString().Contains("2") == false)
                            {
                                dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "E";
                            }
                            this._OrderReply.Rows.Add(dr);
                            ret.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (WEBCODE != "LIV")
                            {
                                if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                    _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                            }
                            else
                            {
                                if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                    _OrderNoData[BROKERID + ORDERNO] = dr;
                            }
                        }
                        else
                        {
                            if (WEBCODE != "LIV")
                            {
                                ret.ReplyDr = _DelTmp[TRADEDATE + WEBCODE + NETWORKID];
                            }
                            else
                            {
                                ret.ReplyDr = _DelTmp[BROKERID + ORDERNO];
                            }
                            // The snapshot is changed in place. Any object returned earlier for
                            // this closed order is the same row, so it shows the new status too.
                            ret.ReplyDr["STATUSCODE"] = STATUSCODE;
                            ret.ReplyDr["ORDERSTATUS"] = ORDERSTATUS;
                            onDbUpateRow(ret.ReplyDr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return ret;
        }
        /// <summary>
        /// Handles a fill. It adds the fill to MATCHQTY, recomputes NOMATCHQTY and the filled
        /// status, appends 4 to RAWSTATUS and may close the order. Then, under the separate
        /// _MatchDetailReply lock, it builds a fill-detail row with both legs. The detail row is
        /// built even when the order row is missing or closed.
        /// </summary>
        private ReplyObject ReceivedMatchReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ret = new ReplyObject();
            try
            {
                ret.OldSeq = seq;
                ret.NewSeq = NewSeq;
                SockClientParserFunction.MatchReply MatchReply = new SockClientParserFunction.MatchReply();
                ParserStruct<SockClientParserFunction.MatchReply>.ByteArrayToStructure(buffer, 50, ref MatchReply);
                string MATCHTIME = ASCIIEncoding.ASCII.GetString(MatchReply.MATCHTIME);
                string NETWORKID = ASCIIEncoding.ASCII.GetString(MatchReply.NETWORKID);
                string PRODUCTKIND = ASCIIEncoding.ASCII.GetString(MatchReply.PRODUCTKIND);
                string BROKERID = ASCIIEncoding.ASCII.GetString(MatchReply.BROKERID);
                string ORDERNO = ASCIIEncoding.ASCII.GetString(MatchReply.ORDERNO);
                string INVESTORACNO = ASCIIEncoding.ASCII.GetString(MatchReply.INVESTORACNO);
                string SUBACT = ASCIIEncoding.ASCII.GetString(MatchReply.SUBACT);
                // Only this handler trims COMMODITYID. PRODUCTID on rows it creates carries no
                // padding, while other handlers store it padded.
                string COMMODITYID = ASCIIEncoding.ASCII.GetString(MatchReply.COMMODITYID).Trim();
                string BS = ASCIIEncoding.ASCII.GetString(MatchReply.BS);
                string ORDERTYPE = ASCIIEncoding.ASCII.GetString(MatchReply.ORDERTYPE);
                string ORDERCONDITION = ASCIIEncoding.ASCII.GetString(MatchReply.ORDERCONDITION);
                string OPENOFFSETFLAG = ASCIIEncoding.ASCII.GetString(MatchReply.OPENOFFSETFLAG);
                decimal MATCHPRICE = decimal.Parse(ASCIIEncoding.ASCII.GetString(MatchReply.MATCHPRICE));
                int MATCHQUNTITY = int.Parse(ASCIIEncoding.ASCII.GetString(MatchReply.MATCHQUNTITY));


                string multiplekind = Function.getMultipleKind(PRODUCTKIND, COMMODITYID);
                // getMultipleProductID is called twice and read at index 0 and index 1. A result
                // with fewer than two elements throws, and the fill is dropped through onError
                // before any table change.
                string productid1 = Function.getMultipleProductID(multiplekind, COMMODITYID)[0];
                string BS1 = ASCIIEncoding.ASCII.GetString(MatchReply.BS1);
                decimal MATCHPRICE1 = decimal.Parse(ASCIIEncoding.ASCII.GetString(MatchReply.MATCHPRICE1));
                int MATCHQUNTITY1 = int.Parse(ASCIIEncoding.ASCII.GetString(MatchReply.MATCHQUNTITY1));
                string productid2 = Function.getMultipleProductID(multiplekind, COMMODITYID)[1];
                string BS2 = ASCIIEncoding.ASCII.GetString(MatchReply.BS2);
                decimal MATCHPRICE2 = decimal.Parse(ASCIIEncoding.ASCII.GetString(MatchReply.MATCHPRICE2));
                int MATCHQUNTITY2 = int.Parse(ASCIIEncoding.ASCII.GetString(MatchReply.MATCHQUNTITY2));
                string SEQUENCENO = ASCIIEncoding.ASCII.GetString(MatchReply.SEQUENCENO);
                string TRADEDATE = ASCIIEncoding.ASCII.GetString(MatchReply.TRADEDATE);
                string WEBCODE = ASCIIEncoding.ASCII.GetString(MatchReply.WEBCODE);
                // MATCHTIME arrives as HHmmss and becomes HH:mm:ss. It is used as ORDERTIME for
                // new rows and as MATCHTIME for the detail row.
                MATCHTIME = MATCHTIME.Substring(0, 2) + ":" + MATCHTIME.Substring(2, 2) + ":" + MATCHTIME.Substring(4, 2);
                string KIND = ASCIIEncoding.ASCII.GetString(MatchReply.ORDERKIND);
                seq = seq.Trim();

                lock (_OrderReply)
                {
                    DataRow[] _dr;
                    DataRow dr;
                    if (seq.Trim() != "")
                    {
                        _SeqData.TryGetValue(seq.Trim(), out dr);
                        if (dr == null)
                        {
                            if (WEBCODE != "LIV")
                            {
                                _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (WEBCODE != "LIV")
                        {
                            _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        _dr = new DataRow[0];
                    }
                    else
                    {
                        _dr = new DataRow[1] { dr };
                    }

                    if (_dr.Length > 0)
                    {
                        {
                            _dr[0].BeginEdit();
                            _dr[0]["ORDERNO"] = ORDERNO;
                            _dr[0]["TRADEDATE"] = TRADEDATE;
                            // MATCHQTY accumulates over every fill. When ORDERQTY is known, NOMATCHQTY
                            // becomes ORDERQTY − MATCHQTY − DELQTY clamped at 0. Example: ORDERQTY
                            // 5, MATCHQTY 1, fill 2, DELQTY 0 gives MATCHQTY 3, NOMATCHQTY 2 and
                            // the partly filled status.
                            _dr[0]["MATCHQTY"] = int.Parse(_dr[0]["MATCHQTY"].ToString()) + MATCHQUNTITY;
                            // NOMATCHQTY is recomputed only when ORDERQTY is known. A row with
                            // ORDERQTY 0, such as one created by a fill or a delete, keeps its
                            // stored value.
                            if ((int)_dr[0]["ORDERQTY"] > 0)
                            {
                                if (((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] - (int)_dr[0]["DELQTY"]) > 0)
                                    _dr[0]["NOMATCHQTY"] = (int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] - (int)_dr[0]["DELQTY"];
                                else
                                    _dr[0]["NOMATCHQTY"] = 0;
                            }
                            if (_dr[0]["STATUSCODE"].ToString() != "ERRDS48")
                            {
                                // With ORDERQTY 0 the order size is unknown, and any fill is
                                // treated as MATCHED.
                                if ((int)_dr[0]["ORDERQTY"] > 0)
                                {
                                    if ((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] <= 0)
                                    {
                                        _dr[0]["ORDERSTATUS"] = MATCHED;
                                        _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                    }
                                    else
                                    {
                                        _dr[0]["ORDERSTATUS"] = MATCHEDPART;
                                        _dr[0]["STATUSCODE"] = MATCHEDPART_CODE;
                                    }
                                }
                                else
                                {
                                    _dr[0]["ORDERSTATUS"] = MATCHED;
                                    _dr[0]["STATUSCODE"] = MATCHED_CODE;
                                }
                            }
                            _dr[0]["BROKERID"] = BROKERID;
                            _dr[0]["NETWORKID"] = NETWORKID;
                            _dr[0]["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            _dr[0]["OPENOFFSETFLAG"] = OPENOFFSETFLAG;
                            _dr[0]["WEBCODE"] = WEBCODE;
                            _dr[0]["SUBACT"] = SUBACT;
                            _dr[0]["ORDERKIND"] = KIND;
                            // The closing test is the same as in the delete and error handlers.
                            // Zero NOMATCHQTY after a reply closes the row; without a prior reply
                            // the row gains E and stays in the table.
                            _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "4";
                            _dr[0].EndEdit();
                            ret.ReplyDr = _OrderReply.NewRow();
                            CopySrcToDesRow(ret.ReplyDr, _dr[0]);
                            if ((int)_dr[0]["NOMATCHQTY"] == 0 && _dr[0]["RAWSTATUS"].ToString().Contains("2"))
                            {
                                if (WEBCODE != "LIV")
                                    _DelTmp[TRADEDATE + WEBCODE + NETWORKID] = ret.ReplyDr;
                                else
                                    _DelTmp[BROKERID + ORDERNO] = ret.ReplyDr;
                                _SeqData.Remove(seq);
                                if (WEBCODE != "LIV")
                                    _NetWorkidData.Remove(TRADEDATE + WEBCODE + NETWORKID);
                                else
                                    _OrderNoData.Remove(BROKERID + ORDERNO);
                                this._OrderReply.Rows.Remove(_dr[0]);
                            }
                            else
                            {
                                if (_dr[0]["RAWSTATUS"].ToString().Contains("2") == false)
                                {
                                    _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "E";
                                }
                            }
                        }
                    }
                    else
                    {
                        bool closed = false;
                        if (WEBCODE != "LIV")
                        {
                            closed = _DelTmp.ContainsKey(TRADEDATE + WEBCODE + NETWORKID);
                        }
                        else
                        {
                            closed = _DelTmp.ContainsKey(BROKERID + ORDERNO);
                        }

                        // A fill for an order that is neither open nor closed creates a row with
                        // MATCHQTY equal to the fill, ORDERPRICE set to the fill price, status
                        // MATCHED and RAWSTATUS 4E. ORDERQTY stays 0 until a reply supplies it.
                        if (!closed)
                        {
                            dr = this._OrderReply.NewRow();
                            dr["ORDERNO"] = ORDERNO;
                            dr["TRADEDATE"] = TRADEDATE;
                            dr["ORDERTIME"] = MATCHTIME;
                            dr["INVESTORACNO"] = INVESTORACNO;
                            dr["SUBACT"] = SUBACT;
                            dr["PRODUCTKIND"] = PRODUCTKIND;
                            dr["BS"] = BS;
                            dr["PRODUCTID"] = COMMODITYID;
                            // MATCHQTY starts from its column default of 0, so the new row holds
                            // exactly this fill.
                            dr["MATCHQTY"] = (int)dr["MATCHQTY"] + MATCHQUNTITY;
                            dr["ORDERPRICE"] = MATCHPRICE;
                            dr["NETWORKID"] = NETWORKID;
                            dr["SEQ"] = seq.Trim();
                            dr["ORDERSTATUS"] = MATCHED;
                            dr["STATUSCODE"] = MATCHED_CODE;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                            dr["BROKERID"] = BROKERID;
                            dr["WEBCODE"] = WEBCODE;
                            dr["ORDERKIND"] = KIND;
                            dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            dr["ORDERTYPE"] = ORDERTYPE;
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "4";
                            if (dr["RAWSTATUS"].ToString().Contains("2") == false)
                            {
                                dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "E";
                            }
                            this._OrderReply.Rows.Add(dr);
                            ret.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (WEBCODE != "LIV")
                            {
                                if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                    _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                            }
                            else
                            {
                                if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                    _OrderNoData[BROKERID + ORDERNO] = dr;
                            }
                        }
                        else
                        {
                            if (WEBCODE != "LIV")
                            {
                                ret.ReplyDr = _DelTmp[TRADEDATE + WEBCODE + NETWORKID];
                            }
                            else
                            {
                                ret.ReplyDr = _DelTmp[BROKERID + ORDERNO];
                            }
                        }
                    }
                }
                // Adding the detail row runs the table's key and type checks. The row is then
                // copied into ReplyMatchDr and removed, so the table keeps no fill history and
                // each call finds it empty.
                lock (_MatchDetailReply)
                {
                    DataRow dr = _MatchDetailReply.NewRow();
                    dr["INVESTORACNO"] = INVESTORACNO;
                    dr["SUBACT"] = SUBACT;
                    dr["ORDERNO"] = ORDERNO;
                    dr["TRADEDATE"] = TRADEDATE;
                    dr["MATCHTIME"] = MATCHTIME;
                    dr["BS"] = BS;
                    dr["PRODUCTID"] = COMMODITYID;
                    dr["MATCHPRICE"] = MATCHPRICE;
                    dr["MATCHQTY"] = MATCHQUNTITY;
                    dr["BS1"] = BS1;
                    dr["PRODUCTID1"] = productid1;
                    dr["MATCHPRICE1"] = MATCHPRICE1;
                    dr["MATCHQTY1"] = MATCHQUNTITY1;
                    dr["BS2"] = BS2;
                    dr["PRODUCTID2"] = productid2;
                    dr["MATCHPRICE2"] = MATCHPRICE2;
                    dr["MATCHQTY2"] = MATCHQUNTITY2;
                    dr["NETWORKID"] = NETWORKID;
                    dr["PRODUCTKIND"] = PRODUCTKIND;
                    dr["OPENOFFSETFLAG"] = OPENOFFSETFLAG;
                    dr["BROKERID"] = BROKERID;
                    dr["WEBCODE"] = WEBCODE;
                    dr["MATCHSEQ"] = SEQUENCENO;
                    dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                    dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                    dr["ORDERKIND"] = KIND;
                    this._MatchDetailReply.Rows.Add(dr);
                    ret.ReplyMatchDr = this._MatchDetailReply.NewRow();
                    CopySrcToDesRow(ret.ReplyMatchDr, dr);
                    this._MatchDetailReply.Rows.Remove(dr);
                }
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return ret;
        }
        /// <summary>
        /// Handles reduce (EXECTYPE 5) and cancel (EXECTYPE 4) replies. The quantity removed is
        /// BEFOREQUANTITY − AFTERQUANTITY. It is added to DELQTY, then NOMATCHQTY and status are
        /// recomputed, 3 is appended to RAWSTATUS, and the order may close.
        /// </summary>
        private ReplyObject ReceivedDeleteReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ret = new ReplyObject();
            try
            {
                ret.OldSeq = seq;
                ret.NewSeq = NewSeq;
                SockClientParserFunction.Reply Reply = new SockClientParserFunction.Reply();
                ParserStruct<SockClientParserFunction.Reply>.ByteArrayToStructure(buffer, 50, ref Reply);
                string NETWORKID = ASCIIEncoding.ASCII.GetString(Reply.NETWORKID);
                string PRODUCTKIND = ASCIIEncoding.ASCII.GetString(Reply.PRODUCTKIND);
                string INVESTORACNO = ASCIIEncoding.ASCII.GetString(Reply.INVESTORACNO);
                string SUBACT = ASCIIEncoding.ASCII.GetString(Reply.SUBACT);
                string EXECTYPE = ASCIIEncoding.ASCII.GetString(Reply.EXECTYPE);
                ret.Exectype = EXECTYPE;
                string ORDERNO = ASCIIEncoding.ASCII.GetString(Reply.ORDERNO);
                string BS = ASCIIEncoding.ASCII.GetString(Reply.BS);
                string COMMODITYID = ASCIIEncoding.ASCII.GetString(Reply.COMMODITYID);
                string ORDERTYPE = ASCIIEncoding.ASCII.GetString(Reply.ORDERTYPE);
                decimal ORDERPRICE = decimal.Parse(ASCIIEncoding.ASCII.GetString(Reply.ORDERPRICE));
                int ORDERQTY = int.Parse(ASCIIEncoding.ASCII.GetString(Reply.ORDERQUANTITY));
                // As in the reply handler, NoMatchQty holds the after value. BEFOREQUANTITY minus
                // NoMatchQty is the quantity this message removes.
                int NoMatchQty = int.Parse(ASCIIEncoding.ASCII.GetString(Reply.AFTERQUANTITY));
                int BEFOREQUANTITY = int.Parse(ASCIIEncoding.ASCII.GetString(Reply.BEFOREQUANTITY));
                string OPENOFFSETFLAG = ASCIIEncoding.ASCII.GetString(Reply.OPENOFFSETFLAG);
                string ORDERCONDITION = ASCIIEncoding.ASCII.GetString(Reply.ORDERCONDITION);
                string BROKERID = ASCIIEncoding.ASCII.GetString(Reply.BROKERID);
                string TRADEDATE = ASCIIEncoding.ASCII.GetString(Reply.TRADEDATE);
                string ORDERTIME = ASCIIEncoding.ASCII.GetString(Reply.ORDERTIME);
                string WEBCODE = ASCIIEncoding.ASCII.GetString(Reply.WEBCODE);
                string SOURCECODE = ASCIIEncoding.ASCII.GetString(Reply.SOURCECODE);
                ORDERTIME = ORDERTIME.Substring(0, 2) + ":" + ORDERTIME.Substring(2, 2) + ":" + ORDERTIME.Substring(4, 2);
                string KIND = ASCIIEncoding.ASCII.GetString(Reply.ORDERKIND);
                seq = seq.Trim();

                lock (_OrderReply)
                {
                    DataRow[] _dr;
                    DataRow dr;
                    if (seq.Trim() != "")
                    {
                        _SeqData.TryGetValue(seq.Trim(), out dr);
                        if (dr == null)
                        {
                            if (WEBCODE != "LIV")
                            {
                                _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (WEBCODE != "LIV")
                        {
                            _NetWorkidData.TryGetValue(TRADEDATE + WEBCODE + NETWORKID, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        _dr = new DataRow[0];
                    }
                    else
                    {
                        _dr = new DataRow[1] { dr };
                    }
                    if (_dr.Length > 0)
                    {
                        {
                            _dr[0].BeginEdit();
                            _dr[0]["ORDERNO"] = ORDERNO;
                            _dr[0]["TRADEDATE"] = TRADEDATE;
                            _dr[0]["ORDERTIME"] = ORDERTIME;
                            _dr[0]["SUBACT"] = SUBACT;
                            _dr[0]["WEBCODE"] = WEBCODE;
                            _dr[0]["ORDERKIND"] = KIND;

                            // The removed amount is added only while deletes and fills still fit
                            // within ORDERQTY, so a repeated message is not counted twice. Take
                            // ORDERQTY 5, MATCHQTY 1, DELQTY 0, before 4 and after 0: 5 − 1 − 4 =
                            // 0, so DELQTY becomes 4. The same message again gives 5 − 1 − 8 = −4,
                            // and DELQTY stays 4. With ORDERQTY 0 the amount is always added.
                            if ((int)_dr[0]["ORDERQTY"] > 0)
                            {
                                if (((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["MATCHQTY"] - ((int)_dr[0]["DELQTY"] + (BEFOREQUANTITY - NoMatchQty))) >= 0)
                                    _dr[0]["DELQTY"] = (int)_dr[0]["DELQTY"] + (BEFOREQUANTITY - NoMatchQty);
                            }
                            else
                                _dr[0]["DELQTY"] = (int)_dr[0]["DELQTY"] + (BEFOREQUANTITY - NoMatchQty);

                            // NOMATCHQTY is then ORDERQTY − DELQTY − MATCHQTY, floored at 0. In
                            // the example above that is 5 − 4 − 1 = 0.
                            if ((int)_dr[0]["ORDERQTY"] > 0)
                            {
                                if (((int)_dr[0]["ORDERQTY"] - (int)_dr[0]["DELQTY"] - (int)_dr[0]["MATCHQTY"]) > 0)
                                    _dr[0]["NOMATCHQTY"] = (int)_dr[0]["ORDERQTY"] - (int)_dr[0]["DELQTY"] - (int)_dr[0]["MATCHQTY"];
                                else
                                    _dr[0]["NOMATCHQTY"] = 0;
                            }
                            if (_dr[0]["STATUSCODE"].ToString() != "ERRDS48")
                            {
                                // Status after a delete depends on fills. With fills, condition R
                                // gives ORDEREDCANCEL for EXECTYPE 4 and ORDEREDDEL otherwise, and
                                // any other condition gives ORDEREDCANCEL. Without fills, EXECTYPE
                                // 4 or zero NOMATCHQTY gives ORDEREDCANCEL, and a partial reduce
                                // gives ORDEREDDEL. For example, no fills, ORDERQTY 5 and a reduce
                                // of 2 leave NOMATCHQTY 3 and ORDEREDDEL.
                                if ((int)_dr[0]["MATCHQTY"] > 0)
                                {
                                    // The condition is read from the stored row, not from this
                                    // message.
                                    string conditioncode = _dr[0]["ORDERCONDITION"].ToString();
                                    if (conditioncode == "R")
                                    {
                                        //已成交之掛單回報,由Exchange主動刪單,為ORDERED
                                        //主動刪單為E5// 成交eap自動刪除為E4
                                        if (EXECTYPE == "4")
                                        {
                                            _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                            _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                        }
                                        else
                                        {
                                            _dr[0]["ORDERSTATUS"] = ORDEREDDEL;
                                            _dr[0]["STATUSCODE"] = ORDEREDDEL_CODE;
                                        }
                                    }
                                    else
                                    {
                                        //非ROD且有成交過 已成交之掛單回報,由Exchange主動刪單,為ORDERED
                                        _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                        _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                    }
                                }
                                else
                                {
                                    //先過濾出刪單
                                    if (EXECTYPE == "4")
                                    {
                                        _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                        _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                    }
                                    else
                                    {
                                        if ((int)_dr[0]["NOMATCHQTY"] == 0) // 未成交數量為0
                                        {
                                            //非IOC的過濾01
                                            _dr[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                            _dr[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                        }
                                        else  //預約單在送出下單指令後, 下單結果成功前，會檢查市場是否成交，
                                        //若成交就在回原始單(E1)，若未成交原始單打成ERROR並在送個E5來
                                        {
                                            _dr[0]["ORDERSTATUS"] = ORDEREDDEL;
                                            _dr[0]["STATUSCODE"] = ORDEREDDEL_CODE;
                                        }
                                    }
                                }
                            }

                            _dr[0]["NETWORKID"] = NETWORKID;
                            _dr[0]["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "3";
                            _dr[0].EndEdit();

                            ret.ReplyDr = this._OrderReply.NewRow();
                            CopySrcToDesRow(ret.ReplyDr, _dr[0]);
                            // Same closing test as the fill and error handlers. Zero NOMATCHQTY
                            // after a reply closes the row; otherwise a row without 2 gains E.
                            if ((int)_dr[0]["NOMATCHQTY"] == 0 && _dr[0]["RAWSTATUS"].ToString().Contains("2"))
                            {
                                if (WEBCODE != "LIV")
                                    _DelTmp[TRADEDATE + WEBCODE + NETWORKID] = ret.ReplyDr;
                                else
                                    _DelTmp[BROKERID + ORDERNO] = ret.ReplyDr;
                                _SeqData.Remove(seq);
                                if (WEBCODE != "LIV")
                                    _NetWorkidData.Remove(TRADEDATE + WEBCODE + NETWORKID);
                                else
                                    _OrderNoData.Remove(BROKERID + ORDERNO);
                                this._OrderReply.Rows.Remove(_dr[0]);
                            }
                            else
                            {
                                if (_dr[0]["RAWSTATUS"].ToString().Contains("2") == false)
                                {
                                    _dr[0]["RAWSTATUS"] = _dr[0]["RAWSTATUS"].ToString() + "E";
                                }
                            }
                        }
                    }
                    else
                    {
                        bool closed = false;
                        if (WEBCODE != "LIV")
                        {
                            closed = _DelTmp.ContainsKey(TRADEDATE + WEBCODE + NETWORKID);
                        }
                        else
                        {
                            closed = _DelTmp.ContainsKey(BROKERID + ORDERNO);
                        }

                        if (!closed)
                        {
                            // A delete for an order that is neither open nor closed creates a row
                            // with NOMATCHQTY taken from AFTERQUANTITY and DELQTY equal to the
                            // removed amount. ORDERQTY stays 0, and RAWSTATUS becomes 3E.
                            dr = this._OrderReply.NewRow();
                            dr["ORDERNO"] = ORDERNO;
                            dr["TRADEDATE"] = TRADEDATE;
                            dr["ORDERTIME"] = ORDERTIME;
                            dr["INVESTORACNO"] = INVESTORACNO;
                            dr["SUBACT"] = SUBACT;
                            dr["BS"] = BS;
                            dr["PRODUCTID"] = COMMODITYID;
                            dr["PRODUCTKIND"] = PRODUCTKIND;
                            dr["NOMATCHQTY"] = NoMatchQty;
                            dr["DELQTY"] = (int)dr["DELQTY"] + (BEFOREQUANTITY - NoMatchQty);
                            if (EXECTYPE == "4")
                            {
                                //先過濾出刪單
                                dr["ORDERSTATUS"] = ORDEREDCANCEL;
                                dr["STATUSCODE"] = ORDEREDCANCEL_CODE;
                            }
                            else
                            {
                                //再來處理刪單
                                dr["ORDERSTATUS"] = ORDEREDDEL;
                                dr["STATUSCODE"] = ORDEREDDEL_CODE;
                            }
                            dr["NETWORKID"] = NETWORKID;
                            dr["SEQ"] = seq.Trim();
                            dr["BROKERID"] = BROKERID;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                            dr["MDATE"] = DateTime.Now.ToString(MDATE_FORMAT);
                            dr["WEBCODE"] = WEBCODE;
                            dr["ORDERTYPE"] = ORDERTYPE;
                            dr["SOURCECODE"] = SOURCECODE;
                            dr["ORDERKIND"] = KIND;
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "3";
                            if (dr["RAWSTATUS"].ToString().Contains("2") == false)
                            {
                                dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "E";
                            }
                            // Rows.Add throws ConstraintException if another row has the same five
                            // key values. The catch reports it, and no index is changed.
                            this._OrderReply.Rows.Add(dr);
                            ret.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (WEBCODE != "LIV")
                            {
                                if (WEBCODE.Trim().Length > 0 && NETWORKID.Trim().Length > 0)
                                    _NetWorkidData[TRADEDATE + WEBCODE + NETWORKID] = dr;
                            }
                            else
                            {
                                if (BROKERID.Trim().Length > 0 && ORDERNO.Trim().Length > 0)
                                    _OrderNoData[BROKERID + ORDERNO] = dr;
                            }
                        }
                        else
                        {
                            if (WEBCODE != "LIV")
                            {
                                ret.ReplyDr = _DelTmp[TRADEDATE + WEBCODE + NETWORKID];
                            }
                            else
                            {
                                ret.ReplyDr = _DelTmp[BROKERID + ORDERNO];
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                onError(e.StackTrace + e.Message);
            }
            return ret;
        }
        /// <summary>
        /// With no subscriber, the message is dropped and the caller carries on with whatever it
        /// had built so far.
        /// </summary>
        private void onError(string msg)
        {
            if (ErrorHandler != null)
            {
                ErrorHandler(msg);
            }
        }
        /// <summary>
        /// Every handler returns a ReplyObject it created before its try block. The event therefore
        /// fires even when the handler failed and reported only through onError, and the
        /// ReplyObject then holds only what was set before the failure.
        /// </summary>
        private void onReceivedReturn(ReceivedAcion ReceiveAcion, ReplyObject ReplyObject)
        {
            if (this.ReceivedReturnHandler != null)
            {
                if (ReplyObject != null) this.ReceivedReturnHandler(new ReceivedReturnEventArgs(ReceiveAcion, ReplyObject));
            }
        }

        /// <summary>
        /// Always called from inside lock(_OrderReply). A subscriber runs with the lock held, so
        /// other threads calling Clear, AddRow, Combine or Received wait until it returns.
        /// </summary>
        private void onDbUpateRow(DataRow dr)
        {
            if (DbUpateRowHandler != null)
            {
                DbUpateRowHandler(dr);
            }
        }
    }
}
