/*
 * Exercises ReplyIntegration without a socket. Each test builds frames with the object's own
 * Combine and CombineConnected, or gateway-style answers from Answer, and hands them straight to
 * Received. Connected feeds the connect frame first, which gives the object its seq prefix; only
 * then does Combine return a frame. Place follows a new order: the order frame comes back as its
 * echo, a reply marks it placed, and Fill frames then drain NOMATCHQTY until the row moves to
 * DelTmp. Feed runs a frame through EncodeData when DataEncode is on, so plain and encoded paths
 * can be compared.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using com.solnobex.BI;
using Stubs;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class ReplyIntegrationTests
    {
        /// <summary>
        /// Tradedate, Web and NetworkId together make the DelTmp and NetWorkidData key, e.g.
        /// Tradedate + "WEB" + "N000000001".
        /// </summary>
        const string Tradedate = "20261214", Broker = "F000001", Act = "1234567", NetworkId = "N000000001", Web = "WEB", OrderNo = "00001";

        private static ReplyIntegration Connected(bool encode)
        {
            ReplyIntegration ri = new ReplyIntegration();
            ri.Tradedate = Tradedate;
            ri.DataEncode = encode;
            // "AB123" becomes the seq prefix, so each seq is "AB123" followed by a four-digit
            // serial.
            Feed(ri, ri.CombineConnected("AB123"));
            return ri;
        }

        private static void Feed(ReplyIntegration ri, byte[] frame)
        {
            // Only this path encodes; tests that call Received directly use a ReplyIntegration
            // with DataEncode off.
            ri.Received(ri.DataEncode ? SockClientParserFunction.EncodeData(frame) : frame);
        }

        private static byte[] Order(ReplyIntegration ri, string exec, decimal price, int quantity, out string seq)
        {
            string data;
            return ri.Combine("1", exec, Broker, "", Act, "", "TXFL6", "B", "L", price, quantity, "R", "0", NetworkId, Web, "1", out seq, out data);
        }

        private static byte[] Reply(byte[] order, string exec, int before, int after)
        {
            // Answer builds a frame of the given type from the order and overrides the named
            // fields. before and after go out as BEFOREQUANTITY and AFTERQUANTITY; e.g. a reduce
            // of 2 on 5 open is sent as 5 and 3.
            return Answer(0x40, typeof(SockClientParserFunction.Reply), order, "EXECTYPE", exec, "ORDERNO", OrderNo, "ORDERTIME", "093000",
                "BEFOREQUANTITY", before.ToString(), "AFTERQUANTITY", after.ToString());
        }

        private static byte[] Fill(byte[] order, int quantity, string sequenceNo)
        {
            // SEQUENCENO becomes the match row's MATCHSEQ, as the fill test checks; the numbered
            // second and third price and quantity fields are zero.
            return Answer(0x42, typeof(SockClientParserFunction.MatchReply), order, "ORDERNO", OrderNo, "MATCHTIME", "093001", "MATCHPRICE", "100",
                "MATCHQUNTITY", quantity.ToString(), "SEQUENCENO", sequenceNo, "MATCHPRICE1", "0", "MATCHQUNTITY1", "0", "MATCHPRICE2", "0", "MATCHQUNTITY2", "0");
        }

        // the order, its echo and its order reply
        private static byte[] Place(ReplyIntegration ri, int quantity)
        {
            string seq;
            byte[] order = Order(ri, "0", 100m, quantity, out seq);
            Feed(ri, order);
            Feed(ri, Reply(order, "0", 0, quantity));
            return order;
        }

        private static string Status(DataRow row)
        {
            // Same status text that Link records for events.
            return row["ORDERSTATUS"].ToString().Trim() + " " + row["STATUSCODE"].ToString().Trim();
        }

        [Fact]
        public void CombineWaitsForTheConnectAnswerThenBuildsTheFrameAndPendingRow()
        {
            ReplyIntegration ri = new ReplyIntegration();
            ri.Tradedate = Tradedate;
            List<string> errors = new List<string>();
            ri.Error += errors.Add;
            string seq;
            // Before the connect frame there is no prefix: Combine returns null and raises exactly
            // one Error.
            Assert.Null(Order(ri, "0", 100m, 3, out seq));
            Assert.Contains("seq error", errors.Single());

            ri.Received(ri.CombineConnected("AB123"));
            byte[] frame = Order(ri, "0", 100m, 3, out seq);
            // 177 bytes for this order; the checks pin byte 0, bytes 48 and 49, and the final
            // 0x0a.
            Assert.Equal(177, frame.Length);
            Assert.Equal(new byte[] { 0x20, 0x00, 0x7e, 0x0a }, new byte[] { frame[0], frame[48], frame[49], frame[176] });
            // the refused call used up serial 1
            Assert.Equal("AB1230002", seq);
            DataRow row = ri.OrderReply.Rows.Cast<DataRow>().Single();
            Assert.Equal("委託中 STAR", Status(row));
            // SeqData holds the same DataRow object as OrderReply, so updates through either are
            // seen by both.
            Assert.Same(row, ri.SeqData[seq]);
        }

        [Fact]
        public void OrderReplyThenFillsCloseTheRowIntoDelTmp()
        {
            ReplyIntegration ri = Connected(false);
            List<ReceivedReturnEventArgs> returns = new List<ReceivedReturnEventArgs>();
            ri.ReceivedReturn += returns.Add;
            byte[] order = Place(ri, 3);
            DataRow row = ri.OrderReply.Rows[0];
            Assert.Equal(new[] { ReceivedAcion.ReceivedOrder, ReceivedAcion.ReceivedReply }, returns.Select(r => r.ReceiveAcion));
            Assert.Equal("委託成功 0000", Status(row));
            Assert.Equal((OrderNo, 3), (row["ORDERNO"], row["NOMATCHQTY"]));

            // Fill of 1 of 3: partial, MATCHQTY 1, NOMATCHQTY 2.
            ri.Received(Fill(order, 1, "00000001"));
            Assert.Equal("部份成交 0003", Status(row));
            Assert.Equal((1, 2), (row["MATCHQTY"], row["NOMATCHQTY"]));

            // The remaining 2 close the order. The row leaves OrderReply and moves to DelTmp with
            // MATCHQTY 3 and NOMATCHQTY 0.
            ri.Received(Fill(order, 2, "00000002"));
            Assert.Empty(ri.OrderReply.Rows);
            DataRow closed = ri.DelTmp[Tradedate + Web + NetworkId];
            Assert.Equal("完全成交 0004", Status(closed));
            Assert.Equal((3, 0), (closed["MATCHQTY"], closed["NOMATCHQTY"]));
            DataRow match = returns.Last().ReplyObject.ReplyMatchDr;
            Assert.Equal(("00000002", 2), (match["MATCHSEQ"], match["MATCHQTY"]));

            // A fill that arrives after the close is reported against the DelTmp row and does not
            // bring a row back into OrderReply.
            ri.Received(Fill(order, 1, "00000003"));
            Assert.Same(closed, returns.Last().ReplyObject.ReplyDr);
            Assert.Empty(ri.OrderReply.Rows);
        }

        [Fact]
        public void ReduceChangeAndCancelMarkTheRowThenTheirRepliesSettleIt()
        {
            ReplyIntegration ri = Connected(false);
            Place(ri, 5);
            DataRow row = ri.OrderReply.Rows[0];
            // Combine marks the row pending; the echo and the gateway's reply settle it
            void Change(string exec, decimal price, int quantity, string pending, int before, int after)
            {
                string seq;
                byte[] change = Order(ri, exec, price, quantity, out seq);
                Assert.Equal(pending, row["ORDERSTATUS"]);
                ri.Received(change);
                ri.Received(Reply(change, exec, before, after));
            }

            // 5 open; the reduce of 2 is answered as 5 to 3, giving DELQTY 2 and NOMATCHQTY 3.
            Change("5", 100m, 2, ReplyIntegration.ORDERINGDEL, 5, 3);
            Assert.Equal("減量成功 0001", Status(row));
            Assert.Equal((2, 3), (row["DELQTY"], row["NOMATCHQTY"]));

            // The price change keeps the quantity, with before and after both 3; only ORDERPRICE
            // moves, to 101.
            Change("M", 101m, 5, ReplyIntegration.ORDERINGCHANGE, 3, 3);
            Assert.Equal("改價成功 0006", Status(row));
            Assert.Equal(101m, row["ORDERPRICE"]);

            // The cancel takes the last 3: DELQTY 2 + 3 = 5, NOMATCHQTY 0.
            Change("4", 101m, 0, ReplyIntegration.ORDERINGCANCEL, 3, 0);
            Assert.Equal("取消成功 0002", Status(row));
            Assert.Equal((5, 0), (row["DELQTY"], row["NOMATCHQTY"]));
        }

        [Fact]
        public void ErrorReplyWritesTheWireCodeAndText()
        {
            ReplyIntegration ri = Connected(false);
            string seq;
            byte[] order = Order(ri, "0", 100m, 3, out seq);
            ri.Received(order);
            // The wire's STATUSCODE and ORDERSTATUS end up in the row exactly as sent.
            ri.Received(Answer(0x41, typeof(SockClientParserFunction.ReplyError), order, "ORDERTIME", "093000", "BEFOREQUANTITY", "0", "AFTERQUANTITY", "0",
                "STATUSCODE", "ERR0042", "ORDERSTATUS", "價格超過漲跌停"));
            Assert.Equal("價格超過漲跌停 ERR0042", Status(ri.SeqData[seq]));
        }

        [Fact]
        public void DataEncodeGivesTheSameRowAsPlain()
        {
            string[] columns = { "SEQ", "ORDERNO", "ORDERSTATUS", "STATUSCODE", "ORDERPRICE", "ORDERQTY", "NOMATCHQTY", "NETWORKID", "RAWSTATUS" };
            ReplyIntegration a = Connected(false), b = Connected(true);
            Place(a, 3);
            Place(b, 3);
            DataRow plain = a.OrderReply.Rows[0], encoded = b.OrderReply.Rows[0];
            Assert.Equal("委託成功 0000", Status(encoded));
            // Compared value by value over the listed columns, RAWSTATUS included.
            Assert.Equal(columns.Select(c => plain[c]), columns.Select(c => encoded[c]));

            // The body's bits turn one place round; the header and the end byte stay.
            byte[] frame = new byte[52];
            // '1' is 0x31 (00110001); turned one bit gives 10011000, which is 0x98.
            frame[50] = (byte)'1';
            frame[51] = 0x0a;
            byte[] wire = SockClientParserFunction.EncodeData(frame);
            Assert.Equal(new byte[] { 0x98, 0x0a }, wire.Skip(50));
            // DecodeData turns it back, so the round trip restores the whole frame.
            Assert.Equal(frame, SockClientParserFunction.DecodeData(wire));
        }

        [Fact]
        public void OtherPushesAddRowAndClear()
        {
            // No connect frame is fed here; the push below still reaches ReceivedOther.
            ReplyIntegration ri = new ReplyIntegration();
            byte[] pushed = null;
            ri.ReceivedOther += b => pushed = b;
            // Received passes a frame of this type to ReceivedOther with equal contents.
            byte[] push = Gateway.Frame(0x22, "", Encoding.ASCII.GetBytes("TXF"));
            ri.Received(push);
            Assert.Equal(push, pushed);

            // The second source row has NOMATCHQTY 0 and is not kept, so only the first is left.
            foreach (var (seq, left) in new[] { ("A00000001", 2), ("A00000002", 0) })
            {
                DataRow source = ri.OrderReply.NewRow();
                source["TRADEDATE"] = Tradedate;
                source["SEQ"] = seq;
                source["NETWORKID"] = "N" + seq;
                source["WEBCODE"] = Web;
                source["NOMATCHQTY"] = left;
                ri.AddRow("TXF", source);
            }
            DataRow row = ri.OrderReply.Rows.Cast<DataRow>().Single();
            Assert.Same(row, ri.SeqData["A00000001"]);
            // The NetWorkidData key is trade date + web code + network id.
            Assert.Same(row, ri.NetWorkidData[Tradedate + Web + "NA00000001"]);

            // Clear empties the table and both indexes together.
            ri.Clear();
            Assert.Empty(ri.OrderReply.Rows);
            Assert.Empty(ri.SeqData);
            Assert.Empty(ri.NetWorkidData);
        }
    }
}
