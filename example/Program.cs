// Connects to the gateway (the stand-in: dotnet run --project stubs/Gateway -- PORT), registers an
// account, places a buy of 2 and a sell of 1 that crosses it, cancels what is left of the buy once
// its fill has come back, and prints each reply and then the order table.
// Run: dotnet run --project example -- 127.0.0.1 PORT
using System;
using System.Data;
using System.Threading;
using com.solnobex.BI;
using DCOrderAPI;

namespace Example
{
    class Program
    {
        const string Broker = "F000001", Act = "1234567";

        static void Main(string[] args)
        {
            using (OrderAPI api = new OrderAPI())
            {
                // Each event is set by the reply handler on its own thread and awaited by Main,
                // which keeps the connect, fill and cancel steps in order.
                ManualResetEvent connected = new ManualResetEvent(false), filled = new ManualResetEvent(false), cancelled = new ManualResetEvent(false);
                // Stays null until the first SendOrder returns; the handler compares match replies
                // against it, so a match reply seen before then is not counted.
                string buy = null;
                api.ReplyIntegration.Tradedate = DateTime.Now.ToString("yyyyMMdd");
                api.ReplyIntegration.ReceivedReturn += e =>
                {
                    DataRow row = e.ReplyObject.ReplyDr;
                    // Replies without a data row print only their action, so connect notices and
                    // similar replies need no order columns.
                    if (row == null)
                        Console.WriteLine(e.ReceiveAcion);
                    else
                        Console.WriteLine("{0} ORDERNO={1} ORDERSTATUS={2} MATCHQTY={3} NOMATCHQTY={4}",
                            e.ReceiveAcion, row["ORDERNO"], row["ORDERSTATUS"].ToString().Trim(), row["MATCHQTY"], row["NOMATCHQTY"]);
                    if (e.ReceiveAcion == ReceivedAcion.ReceivedConnected) connected.Set();
                    // Only a match reply whose OldSeq, once trimmed, equals the buy's returned
                    // value releases the cancel step; fills of the sell are ignored.
                    if (e.ReceiveAcion == ReceivedAcion.ReceivedMatchReply && e.ReplyObject.OldSeq.Trim() == buy) filled.Set();
                    if (e.ReceiveAcion == ReceivedAcion.ReceivedDeleteReply) cancelled.Set();
                };

                api.Connect(args[0], int.Parse(args[1]), new[] { "Example" });
                // After five seconds with no connect reply it gives up, and the using block still
                // disposes the API.
                if (!connected.WaitOne(5000))
                {
                    Console.WriteLine("no answer from the gateway at " + args[0] + ":" + args[1]);
                    return;
                }
                api.RegTradeAct(Broker, Act, "");
                buy = api.SendOrder("1", "0", Broker, "", Act, "", "TXFL6", "B", "L", 100m, 2, "R", "0", "EX00000001", "WEB", "1");
                // Same instrument and price 100 as the buy, so this sell of 1 crosses it, leaving
                // 1 of the 2 open.
                api.SendOrder("1", "0", Broker, "", Act, "", "TXFL6", "S", "L", 100m, 1, "R", "0", "EX00000002", "WEB", "1");
                // The timeout result is ignored, so the cancel goes out after five seconds even
                // without a fill.
                filled.WaitOne(5000);
                // Repeats the buy's fields and "EX00000001", differing only in the second argument
                // "4" and quantity 0.
                api.SendOrder("1", "4", Broker, "", Act, "", "TXFL6", "B", "L", 100m, 0, "R", "0", "EX00000001", "WEB", "1");
                cancelled.WaitOne(5000);

                Console.WriteLine("OrderReply:");
                foreach (DataRow row in api.ReplyIntegration.OrderReply.Rows)
                    Console.WriteLine("SEQ={0} ORDERNO={1} BS={2} ORDERQTY={3} MATCHQTY={4} DELQTY={5} NOMATCHQTY={6} ORDERSTATUS={7}",
                        row["SEQ"], row["ORDERNO"], row["BS"], row["ORDERQTY"], row["MATCHQTY"], row["DELQTY"], row["NOMATCHQTY"], row["ORDERSTATUS"]);
            }
        }
    }
}
