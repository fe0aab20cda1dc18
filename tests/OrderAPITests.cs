/*
 * End-to-end tests of OrderAPI against a Gateway listening on a local port; most tests open one
 * Link, which wires the API to it. Link records each ReceivedReturn event as its seq plus a short
 * action-and-status text. Tests send orders through the API and then poll that record until the
 * expected text appears. Connect must come before any order, because an unconnected API refuses to
 * number orders. Log reads the day's OrderAPI log so a test can search only the text appended
 * after a length it saved first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using com.solnobex.BI;
using DCOrderAPI;
using Stubs;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    /// <summary>
    /// An OrderAPI linked to the gateway stand-in on a free port of 127.0.0.1.
    /// </summary>
    class Link : IDisposable
    {
        public const string Broker = "F000001", Act = "1234567", Tradedate = "20261214";
        /// <summary>
        /// FreePort comes from Helpers; the Gateway and Connect both read this same field, so they
        /// meet on one port.
        /// </summary>
        public int Port = FreePort();
        public Gateway Gateway;
        public OrderAPI Api = new OrderAPI();
        /// <summary>
        /// Events is also the lock object guarding both it and _Said; Said and the match lookup in
        /// the crossing test take the same lock.
        /// </summary>
        public List<ReceivedReturnEventArgs> Events = new List<ReceivedReturnEventArgs>();
        /// <summary>
        /// Each entry is {seq, text}: the trimmed OldSeq ("" when the event has none), and the
        /// action name, followed by the row's ORDERSTATUS and STATUSCODE when there is a row, e.g.
        /// "ReceivedReply 委託成功 0000" or just "ReceivedConnected".
        /// </summary>
        private List<string[]> _Said = new List<string[]>();

        /// <summary>
        /// encode sets DataEncode on both the Gateway and ReplyIntegration so they agree on the
        /// wire form; start false leaves the Gateway not listening, which the reconnect test needs.
        /// </summary>
        public Link(bool encode = false, bool start = true)
        {
            Gateway = new Gateway(Port, encode);
            if (start) Gateway.Start();
            // ReplyIntegration gets the same trade date the tests use when they build DelTmp keys.
            Api.ReplyIntegration.Tradedate = Tradedate;
            Api.ReplyIntegration.DataEncode = encode;
            Api.ReplyIntegration.ReceivedReturn += e =>
            {
                lock (Events)
                {
                    Events.Add(e);
                    DataRow row = e.ReplyObject.ReplyDr;
                    // The text is built when the event fires, so later changes to the shared row
                    // do not alter what Said reports.
                    _Said.Add(new[] { (e.ReplyObject.OldSeq ?? "").Trim(), e.ReceiveAcion + (row == null ? "" : " " + row["ORDERSTATUS"].ToString().Trim() + " " + row["STATUSCODE"].ToString().Trim()) });
                }
            };
        }

        /// <summary>
        /// Blocks, through Saw, until a ReceivedConnected event with no seq is recorded; register
        /// false lets a test order for an account never passed to RegTradeAct.
        /// </summary>
        public void Connect(bool register = true)
        {
            Api.Connect("127.0.0.1", Port, new[] { "DCOrderAPI" });
            Assert.True(Saw(null, "ReceivedConnected"));
            if (register) Api.RegTradeAct(Broker, Act, "");
        }

        public string Order(string exec, string bs, decimal price, int quantity, string networkId)
        {
            // Everything except exec, side, price, quantity and network id is fixed. The returned
            // seq is null when the API refuses to send, as the rate-limit and error-log tests
            // check.
            return Api.SendOrder("1", exec, Broker, "", Act, "", "TXFL6", bs, "L", price, quantity, "R", "0", networkId, "WEB", "1");
        }

        /// <summary>
        /// A new order, once the gateway has placed it.
        /// </summary>
        public string Placed(string bs, decimal price, int quantity, string networkId)
        {
            string seq = Order("0", bs, price, quantity, networkId);
            Assert.True(Saw(seq, "ReceivedReply 委託成功 0000"));
            return seq;
        }

        /// <summary>
        /// What the ReceivedReturn events of one seq said when raised: action, ORDERSTATUS and STATUSCODE of their row.
        /// </summary>
        public List<string> Said(string seq)
        {
            // A null seq is matched as "", which is how events without OldSeq, such as the connect
            // event, were stored.
            lock (Events) return _Said.Where(said => said[0] == (seq ?? "")).Select(said => said[1]).ToList();
        }

        public bool Saw(string seq, string said)
        {
            // Until is handed a predicate that re-reads the record on every call, so events that
            // arrive after Saw starts still count.
            return Until(() => Said(seq).Contains(said));
        }

        public void Dispose()
        {
            Api.Dispose();
            Gateway.Stop();
        }

        public static string Log()
        {
            // The path uses today's date from the clock, not Tradedate; a missing file reads as
            // "", so a saved baseline length is 0.
            string day = DateTime.Now.ToString("yyyyMMdd"), path = "C:\\Program Files\\AEFutureMaster(branozo)_LOG\\API\\Log\\" + day + "\\OrderAPI" + day + ".txt";
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }

    public class OrderAPITests
    {
        [Fact]
        public void LicenceComesFromTheProvider()
        {
            using OrderAPI api = new OrderAPI();
            // LicenseManager.Validate throws LicenseException when no valid licence is granted, so
            // reaching the asserts means one was issued.
            License license = LicenseManager.Validate(typeof(OrderAPI), api);
            Assert.IsType<APILicense>(license);
            Assert.False(string.IsNullOrEmpty(license.LicenseKey));
        }

        [Fact]
        public void ConnectLogsInAndTheHeartbeatCarriesTheSessionPrefix()
        {
            using Link link = new Link();
            link.Connect();
            // Bytes 10 to 18 of the handshake buffer hold the session prefix, here "00001", and
            // the next order's seq starts with the same prefix.
            Assert.Equal("00001", Encoding.ASCII.GetString(link.Api.TcpClient.HandShakeBuffer, 10, 9).Trim());
            Assert.StartsWith("00001", link.Order("0", "B", 100m, 1, "N000000001"));
        }

        [Fact]
        public void HeartbeatIsAnsweredAndKeepsTheLinkUp()
        {
            using Link link = new Link();
            int beats = 0;
            // Counts sent buffers whose first byte is 0x13; the handler is attached before Connect
            // so the first beat is not missed.
            link.Api.TcpClient.Sended += (s, buffer) => { if (buffer[0] == 0x13) Interlocked.Increment(ref beats); return null; };
            // Set before Connect; the 3.5 second sleep then has to cover at least two beats.
            link.Api.TcpClient.HandShakeTime = 1;
            link.Connect();
            Thread.Sleep(3500);
            // an unanswered beat makes the next one drop the link
            Assert.True(beats >= 2);
            Assert.True(link.Api.TcpClient.Socket != null && link.Api.TcpClient.Socket.Connected);
        }

        [Fact]
        public void ReconnectTimerConnectsAndLogsInOnceTheGatewayListens()
        {
            using Link link = new Link(start: false);
            // With nothing listening the first connect fails; ReconnectTime makes the API retry.
            // The empty Said(null) after 1.5 s shows no connect event was raised while the Gateway
            // was down.
            link.Api.TcpClient.ReconnectTime = 1;
            link.Api.Connect("127.0.0.1", link.Port, new[] { "DCOrderAPI" });
            Thread.Sleep(1500);
            Assert.Empty(link.Said(null));
            link.Gateway.Start();
            // Only after Start can a retry reach the Gateway and raise ReceivedConnected.
            Assert.True(link.Saw(null, "ReceivedConnected"));
        }

        [Fact]
        public void RegisteredAccountsOrdersAreTaken()
        {
            using Link link = new Link();
            link.Connect(register: false);
            // Registering after connecting, as a separate step, is enough for the order to be
            // accepted.
            link.Api.RegTradeAct(Link.Broker, Link.Act, "");
            link.Placed("B", 100m, 1, "N000000001");
        }

        [Fact]
        public void UnregisteredAccountsOrderIsRejectedWithTheGatewaysCodeAndText()
        {
            using Link link = new Link();
            link.Connect(register: false);
            string seq = link.Order("0", "B", 100m, 1, "N000000001");
            // The gateway's ERRACNO code reaches the event text and is also written to STATUSCODE
            // of the seq's row.
            Assert.True(link.Saw(seq, "ReceivedErrorReply 帳號未註冊 ERRACNO"));
            Assert.Equal("ERRACNO", link.Api.ReplyIntegration.SeqData[seq]["STATUSCODE"]);
        }

        [Fact]
        public void PlacedOrderGoesFromPendingToPlaced()
        {
            using Link link = new Link();
            link.Connect();
            string seq = link.Placed("B", 100m, 2, "N000000001");
            // Exactly two events for the seq, in this order: the pending row, then the reply.
            Assert.Equal(new[] { "ReceivedOrder 委託中 STAR", "ReceivedReply 委託成功 0000" }, link.Said(seq));
            DataRow row = link.Api.ReplyIntegration.SeqData[seq];
            // Tuple equality compares the boxed cells with Equals, so ORDERNO must hold a string
            // and NOMATCHQTY an int for this to pass.
            Assert.Equal(("00001", 2), (row["ORDERNO"], row["NOMATCHQTY"]));
        }

        [Fact]
        public void ReduceChangePriceAndCancelThroughTheGateway()
        {
            using Link link = new Link();
            link.Connect();
            string seq = link.Placed("B", 100m, 5, "N000000001");
            DataRow row = link.Api.ReplyIntegration.SeqData[seq];

            // Each change reuses the placed order's network id, and the row fetched above is the
            // one that changes. Worked numbers: 5 placed; a reduce of 2 leaves 3 open with DELQTY
            // 2; the price change to 101 keeps 3 open; the cancel removes the last 3, giving
            // DELQTY 5, NOMATCHQTY 0, price 101.
            foreach (var (exec, price, quantity, pending, done) in new[] { ("5", 100m, 2, "減量中", "ReceivedDeleteReply 減量成功 0001"),
                ("M", 101m, 5, "改價中", "ReceivedReply 改價成功 0006"), ("4", 101m, 0, "取消中", "ReceivedDeleteReply 取消成功 0002") })
            {
                string change = link.Order(exec, "B", price, quantity, "N000000001");
                Assert.True(link.Saw(change, done));
                // The first event recorded for each change seq is its pending ReceivedOrder.
                Assert.StartsWith("ReceivedOrder " + pending, link.Said(change)[0]);
            }
            Assert.Equal((5, 0, 101m), (row["DELQTY"], row["NOMATCHQTY"], row["ORDERPRICE"]));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CrossingOrdersFillAndTheClosedOneLeavesForDelTmp(bool encode)
        {
            using Link link = new Link(encode);
            link.Connect();
            string buy = link.Placed("B", 100m, 2, "N000000001");
            // The sell at 99 crosses the resting buy at 100. One lot trades at the buy's price of
            // 100, filling the sell fully and the buy 1 of 2.
            string sell = link.Order("0", "S", 99m, 1, "N000000002");
            Assert.True(link.Saw(sell, "ReceivedMatchReply 完全成交 0004"));
            Assert.True(link.Saw(buy, "ReceivedMatchReply 部份成交 0003"));

            ReplyIntegration ri = link.Api.ReplyIntegration;
            Assert.Equal((1, 1), (ri.SeqData[buy]["MATCHQTY"], ri.SeqData[buy]["NOMATCHQTY"]));
            // The fully filled sell leaves SeqData and is kept in DelTmp under trade date + web
            // code + network id.
            Assert.False(ri.SeqData.ContainsKey(sell));
            Assert.Equal(0, ri.DelTmp[Link.Tradedate + "WEB" + "N000000002"]["NOMATCHQTY"]);
            DataRow match;
            // Read under the same lock that guards Events.
            lock (link.Events) match = link.Events.Last(e => e.ReceiveAcion == ReceivedAcion.ReceivedMatchReply).ReplyObject.ReplyMatchDr;
            Assert.Equal((100m, 1), (match["MATCHPRICE"], match["MATCHQTY"]));
        }

        [Fact]
        public void CaOrdersAreVerifiedByTheGateway()
        {
            string cn = "OrderAPICA" + Guid.NewGuid().ToString("N");
            // Valid from a day ago for ten days; the unique CN lets findCert pick this certificate
            // alone.
            X509Certificate2 cert = AddCert(cn, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(10));
            using Link link = new Link();
            try
            {
                link.Connect();
                Assert.True(link.Api.Sign2Hex.findCert(cn, null, null, null, 0));
                // SerialNumber is a hex string, so 8 characters here.
                Assert.Equal(8, link.Api.Sign2Hex.targetCert.SerialNumber.Length);
                // algoId 7 without raw, then algoId 0 with raw; the network id ends in the algoId,
                // giving N000000007 and N000000000.
                foreach (var (algoId, raw) in new[] { (7, false), (0, true) })
                {
                    string seq = link.Api.SendCAOrder("1", "0", Link.Broker, "", Link.Act, "", "TXFL6", "B", "L", 100m, 1, "R", "0", "N00000000" + algoId, "WEB", "1", "A123456789", algoId, raw);
                    Assert.True(link.Saw(seq, "ReceivedReply 委託成功 0000"));
                }
            }
            finally
            {
                // The certificate leaves the store even if an assert throws; link outlives the
                // try, so the refused order below goes over the same connection.
                RemoveCert(cert);
            }
            // Sent after the certificate has been removed, with algoId 3 and raw; the expected
            // error text is built from ERR3 and ERR3_CODE.
            string refused = link.Api.SendCAOrder("1", "0", Link.Broker, "", Link.Act, "", "TXFL6", "B", "L", 100m, 1, "R", "0", "N000000009", "WEB", "1", "A123456789", 3, true);
            Assert.True(link.Saw(refused, "ReceivedErrorReply " + ReplyIntegration.ERR3 + " " + ReplyIntegration.ERR3_CODE));
        }

        [Fact]
        public void SixthOrderWithinASecondIsRefusedAndLogged()
        {
            // Baseline length, so only text logged during this test is searched.
            int logged = Link.Log().Length;
            using (Link link = new Link())
            {
                link.Connect();
                // Five orders pass within the second and the sixth returns null; after a 1.1 s
                // wait a further order is accepted again.
                for (int i = 1; i <= 5; i++) Assert.NotNull(link.Order("0", "B", 100m, 1, "N00000000" + i));
                Assert.Null(link.Order("0", "B", 100m, 1, "N000000006"));
                Thread.Sleep(1100);
                Assert.NotNull(link.Order("0", "B", 100m, 1, "N000000007"));
            }
            // The log is read after the link is disposed.
            Assert.Contains("下單過量", Link.Log().Substring(logged));
        }

        [Fact]
        public void ErrorsAreAppendedToTheDaysLog()
        {
            int logged = Link.Log().Length;
            using (OrderAPI api = new OrderAPI())
            {
                api.ReplyIntegration.Tradedate = Link.Tradedate;
                // Without Connect there is no session prefix, so the order cannot be numbered;
                // SendOrder returns null and logs "seq error".
                Assert.Null(api.SendOrder("1", "0", Link.Broker, "", Link.Act, "", "TXFL6", "B", "L", 100m, 1, "R", "0", "N000000001", "WEB", "1"));
            }
            Assert.Contains("seq error", Link.Log().Substring(logged));
        }
    }
}
