/*
 * Defines fixed-width, byte-packed message layouts for a socket protocol, together with the static
 * helpers that move those messages to and from raw bytes. A caller fills one of the Pack=1 structs
 * and flattens it with StructureToByteArray. The result can then go through EncodeData, which
 * rotates every bit after the 50-byte SOLNOBEXHead by one place while leaving the head and the
 * final byte as they are; DecodeData undoes that rotation. The three head readers return the same
 * text before or after decoding, because the head is never rotated, but getExecType reads a body
 * byte. The class holds no fields, so calls share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace com.solnobex.BI
{
    /// <summary>
    //将传过来的buffer结构化为相应字符串或常量
    /// </summary>
    public class SockClientParserFunction
    {
        #region 将结构体转化为字节数组并反过来
        /// <summary>   // 将结构体转换为字节数组  
        /// </summary>  
        /// <param name="structObj">要转换的结构体</param>  
        /// <returns>转换后的byte数组</returns>      
        public static byte[] StructureToByteArray(object structObj)
        {
            // Marshal.SizeOf on the boxed struct gives its packed unmanaged size, which is the
            // size of the returned array: for example 50 for SOLNOBEXHead and 177 for
            // SOLNOBEXOrder.
            int size = Marshal.SizeOf(structObj);
            // The unmanaged block exists only to stage the copy. The finally block releases it
            // even when StructureToPtr throws, for instance when an embedded byte[] is shorter
            // than its SizeConst.
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the newly allocated block holds no earlier marshaled
                // contents to release.
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                // With Pack=1 the bytes come out in field order with no padding, so the array
                // index of each field equals the running total of the sizes before it.
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        #endregion

     

        #region 各种包及最大公约数的byte反序列化为其结构体的结构化字段或类型

        /// <summary>
        /// The field sizes give fixed offsets: HEAD 0, MESSAGETIME 1–9, OLDSEQ 10–18, NEWSEQ 19–27,
        /// USERID 28–47 and LENGTH 48–49. The readers below and the shift routines use these
        /// offsets (HeadSize = 50) directly, so resizing any field moves them all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SOLNOBEXHead // 头的结构，50个byte
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] HEAD;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] MESSAGETIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] OLDSEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] NEWSEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] USERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] LENGTH;
        }

         
         /// <summary>
         /// Offset 10 skips the 1-byte HEAD and the 9-byte MESSAGETIME. A buffer shorter than 19
         /// bytes makes GetString throw ArgumentOutOfRangeException, and any byte above 0x7F comes
         /// back as '?'.
         /// </summary>
         public static string getSOLNOBEXRawDataOldSeq(byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer, 10, 9);
        }

        /// <summary>
        /// Offset 19 is 10 plus the 9 bytes of OLDSEQ, so the buffer must hold at least 28 bytes.
        /// </summary>
        public static string getSOLNOBEXRawDataNewSeq(byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer, 19, 9);
        }

        /// <summary>
        /// Offset 1 skips only the HEAD byte, so the nine characters are taken from offsets 1–9.
        /// </summary>
        public static string getSOLNOBEXMessageTime(byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer, 1, 9);
        }

        /// <summary>
        /// buffer[65]=回报的类型
        /// 0=普通报单
        /// 1=CA报单
        /// 10=明细行，指就行情成交回报、一码多户成交回报
        /// 66=清算报单
        /// 80=幂录反馈报
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string getExecType(byte[] buffer)
        {
            // The offset 65 is the 50-byte head plus TRADEDATE 8, ORDERTIME 6 and PRODUCTKIND 1.
            // That lands on the EXECTYPE byte of the Order, Reply and ReplyError bodies. Because
            // the byte lies after the head, an encoded buffer must go through DecodeData first.
            // The result is always a one-character string.
            return Encoding.ASCII.GetString(buffer, 65, 1);
        }
        #endregion

        #region 用于加密解密，首先byte[] 转成BItArray，左移之后再转回byte[]
        /// <summary>
        /// BitArray packs bit i into byte i/8 at bit position i%8, least significant bit first.
        /// This is the same order the BitArray(byte[]) constructor reads, so a round trip keeps the
        /// byte values.
        /// </summary>
        public static byte[] BitArrayToByteArray(BitArray bits)
        {
            // The integer division rounds down. The arrays passed here are built from whole byte
            // arrays, so their length is a multiple of 8 and no bit is dropped.
            byte[] bytes = new byte[bits.Length / 8];
            bits.CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// new BitArray copies the input, so when the shift runs, the result is a new array and the
        /// caller's buffer is left as it was. An empty or 1-byte input (Count 0 or 8) is returned
        /// as the same instance. Inputs of 2 to 50 bytes pass the Count check but throw
        /// ArgumentOutOfRangeException when BitArrayToShiftLeft reads bit 400.
        /// </summary>
        public static byte[] EncodeData(byte[] buffer)
        { 
            BitArray ba = new BitArray(buffer);
            if (ba.Count > 8) return BitArrayToByteArray(BitArrayToShiftLeft(ba));
            else return buffer;         
        }
        /// <summary>
        /// This mirrors EncodeData using the right rotation. For any buffer of 52 bytes or more,
        /// DecodeData(EncodeData(x)) gives back the original bytes, since the two rotations are
        /// exact inverses over the same span.
        /// </summary>
        public static byte[] DecodeData(byte[] buffer)
        {
            BitArray ba = new BitArray(buffer);
            if (ba.Count > 8) return BitArrayToByteArray(BitArrayToShiftRight(ba));
            else return buffer;
        }

        /// <summary>
        /// 用于加密
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static BitArray BitArrayToShiftLeft(BitArray bits)
        {
            // Marshal.SizeOf yields 50 here, so bit index 400 is the first bit of the first byte
            // after the head.
            int HeadSize = Marshal.SizeOf(typeof(SOLNOBEXHead));
            // The first body bit is saved before the loop overwrites it, then wrapped around to
            // the last rotated position.
            bool target = bits[(HeadSize * 8)];
            // The rotated span runs from bit 400 to bit Count-9, so the span holds something only
            // when the buffer is at least 52 bytes long. Going upward matters: at step i the loop
            // reads bits[i] before step i+1 replaces it. A downward pass would spread one bit
            // across the whole span.
            for (int i = 1 + (HeadSize * 8); i < bits.Count - 8; i++) // -8是为为了去报检验码不一起左移
            {
                // Each bit moves one index lower. With the LSB-first order, this halves each byte
                // and pulls the low bit of the next byte into its top bit, which amounts to
                // rotating the body, read as a little-endian number, one bit to the right.
                bits[i - 1] = bits[i];

            }
            // Count-9 is the top bit of the second-to-last byte. Worked example: a 53-byte buffer
            // whose body bytes are 0x01 and 0x02 ends with 0x00 and 0x81 (0x0201 rotated right by
            // one is 0x8100). Byte 52 is unchanged.
            bits[bits.Count - 9] = target;
            return bits;
        }
        /// <summary>
        /// 用于解密
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static BitArray BitArrayToShiftRight(BitArray bits)
        {
            // The same HeadSize of 50 fixes the lower end of the span at bit 400, matching the
            // left rotation exactly.
            int HeadSize = Marshal.SizeOf(typeof(SOLNOBEXHead));
            // The bit that the left rotation parked at Count-9 is saved first, so it can be put
            // back at the start of the body.
            bool target = bits[bits.Count - 9];
            // The loop goes downward so that each bits[i] is copied into i+1 before bits[i] itself
            // is overwritten. Starting at Count-10 keeps the writes inside the same span, up to
            // Count-9.
            for (int i = (bits.Count - 10); i >= HeadSize * 8; i--) // -8是为为了去报检验码不一起右移
            {
                bits[i + 1] = bits[i];
            }
            // The saved bit returns to position 400. Tracing the earlier example, body bytes 0x00
            // and 0x81 become 0x01 and 0x02 again.
            bits[HeadSize * 8] = target;
            return bits;

        }
        #endregion

        #region  socket传输数据有关常量
        /// <summary>
        /// These are byte codes, each value distinct. Being const, they are copied into calling
        /// assemblies at compile time, so changing a value means rebuilding those callers. The
        /// numbers are not listed in order; Other (34) follows GeneralTradeForAE (47). Reply,
        /// ReplyError and MatchReply share names with the structs below, but nothing here ties a
        /// code to a struct.
        /// </summary>
        public static class SOLNOBEXSocketHead
        {
            public const byte Connecting = 1;
            public const byte Connected = 2;
            public const byte RegTradeAct = 4;
            public const byte End = 10;
            public const byte Alive = 19;
            public const byte GeneralTrade = 32;
            public const byte CATrade = 33;
            public const byte GeneralTradeForAE = 47;
            public const byte Other = 34;
            public const byte Reply = 64;
            public const byte ReplyError = 65;
            public const byte MatchReply = 66;
            public const byte AccountSign = 80;
            public const byte AccountUnSign = 96;
        }
        #endregion
        #region 在DDSGW01中规范好了的结构体和对象摘录
        #region 报单
        /// <summary>
        ///REC_TRADEORDER （共126个byte）
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Order
        {
            /// <summary>
            /// Field order sets the byte offsets inside the 126-byte body. Reordering or resizing
            /// any field shifts every later field and the fixed offset 65 that getExecType reads.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] TRADEDATE;//8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ORDERTIME;//14
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] PRODUCTKIND;//15
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] EXECTYPE;//16
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] BROKERID;//23
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ORDERNO;//28
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] INVESTORACNO;//35
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] SUBACT;//42
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] COMMODITYID;//62
            /// <summary>
            /// Continuing the running totals: BS ends at 63, ORDERPRICE at 74, ORDERQUANTITY at 78,
            /// the four one-byte flags at 82, NETWORKID at 92 and WEBCODE at 95.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] ORDERPRICE;
            /// <summary>
            /// The quantity is kept as four raw bytes. Nothing in this class turns it into a
            /// number.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ORDERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OPENOFFSETFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SOURCECODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] NETWORKID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public byte[] IP;//125
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;//126
        }
        /// <summary>
        /// TradeOrder总结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SOLNOBEXOrder //TradeOrder
        {
            /// <summary>
            /// UnmanagedType.Struct places the nested layouts inline, giving 50 + 126 + 1 = 177
            /// bytes. Under EncodeData such a buffer has Count 1416, so bits 400 to 1407 are
            /// rotated, which is exactly the 126-byte Order body. The End byte is the last byte,
            /// which the rotation leaves alone.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public SOLNOBEXHead Head;
            [MarshalAs(UnmanagedType.Struct)]
            public Order Order;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] End;
        }
        /// <summary>
        /// TradeOrder总结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DDSCCAOrder
        {
            /// <summary>
            /// This struct totals 50 + 126 + 15 + 8 = 199 bytes and has no trailing one-byte field.
            /// If passed through EncodeData, the rotation would cover the Order body, the ID and
            /// all of CertSerial except its final byte.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public SOLNOBEXHead Head;
            [MarshalAs(UnmanagedType.Struct)]
            public Order Order;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public byte[] ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] CertSerial;
        }
        #endregion
        #region 一般回报
        /// <summary>
        /// REC_REPLY 通常回报
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Reply
        {
            /// <summary>
            /// This body is 111 bytes. It matches Order for the first 63 bytes (up to and including
            /// BS), then places ORDERTYPE before ORDERPRICE. From there on the two layouts differ,
            /// so an Order buffer cannot be read with this struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] TRADEDATE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ORDERTIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] PRODUCTKIND;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] EXECTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] BROKERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ORDERNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] INVESTORACNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] SUBACT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] COMMODITYID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;
            /// <summary>
            /// ORDERTYPE ends at body byte 64, followed by ORDERPRICE at 75, ORDERQUANTITY at 79,
            /// the two flags at 81, and BEFOREQUANTITY and AFTERQUANTITY at 85 and 89.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] ORDERPRICE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ORDERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OPENOFFSETFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] BEFOREQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] AFTERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SOURCECODE;

            /// <summary>
            /// SOURCECODE ended at 90. NETWORKID runs to 100, STATUSCODE to 107, WEBCODE to 110 and
            /// ORDERKIND to 111.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] NETWORKID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] STATUSCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;
        }
        #endregion
        #region 报单错误回报

        /// <summary>
        ///REC_REPLY  报单错误回报包
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReplyError
        {
            /// <summary>
            /// This body is the Reply layout byte for byte through WEBCODE, then adds the 50-byte
            /// ORDERSTATUS before ORDERKIND. That raises the total to 161 and moves ORDERKIND from
            /// body offset 110 to 160.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] TRADEDATE;//8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ORDERTIME;//14
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] PRODUCTKIND;//15
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] EXECTYPE; //16
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] BROKERID;//23
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ORDERNO;//28
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] INVESTORACNO;//35
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] SUBACT;//42
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] COMMODITYID;//62
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;//63
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERTYPE;//64
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] ORDERPRICE;//75
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ORDERQUANTITY; //79
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERCONDITION;//80
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OPENOFFSETFLAG;//81
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] BEFOREQUANTITY;//85
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] AFTERQUANTITY;//89
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SOURCECODE;//90
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] NETWORKID;//100
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] STATUSCODE;//107
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WEBCODE;//110
            /// <summary>
            /// ORDERSTATUS is the only field Reply lacks. Its 50 bytes come just before the last
            /// byte, so every earlier offset stays the same in both structs.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public byte[] ORDERSTATUS;//160 ORDERSTATUS
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;//161
        }
        #endregion
        #region 成交回报
        /// <summary>
        /// REC_MATCHREPLY
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MatchReply
        {
            /// <summary>
            /// This body is 154 bytes and has no EXECTYPE field. PRODUCTKIND comes right after
            /// TRADEDATE and before the time, the reverse of the Order and Reply bodies, so every
            /// later offset differs from theirs.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] TRADEDATE;//8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] PRODUCTKIND;//9
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MATCHTIME;//15
            /// <summary>
            /// BROKERID ends at 22, ORDERNO at 27, INVESTORACNO at 34, SUBACT at 41 and COMMODITYID
            /// at 61. The four one-byte fields that follow end at 65.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] BROKERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ORDERNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] INVESTORACNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] SUBACT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] COMMODITYID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OPENOFFSETFLAG;
            /// <summary>
            /// MATCHPRICE ends at 76, MATCHQUNTITY at 80, SEQUENCENO at 88 and NETWORKID at 98.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] MATCHPRICE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MATCHQUNTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SEQUENCENO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] NETWORKID;
            /// <summary>
            /// The two extra legs each take 10 + 1 + 11 + 4 = 26 bytes and end at 124 and 150.
            /// Their commodity ids are 10 bytes, against 20 for COMMODITYID.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] COMMODITYID1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] MATCHPRICE1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MATCHQUNTITY1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] COMMODITYID2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public byte[] MATCHPRICE2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MATCHQUNTITY2;
            /// <summary>
            /// WEBCODE ends at 153 and ORDERKIND closes the body at 154.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;
        }
        #endregion
        #endregion


        #region 对美商品结构体转化

        /// <summary>
        ///REC_AS400REPLY
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AS400QuoteResponse
        {
            /// <summary>
            /// This record has no SOLNOBEXHead and totals 256 bytes. Its first 23 bytes,
            /// HaveChinese through StatusCode, have the same layout in all five AS400 structs that
            /// follow.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] HaveChinese;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DataType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] SystemType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] OrderType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MsgKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MsgTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] StatusCode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FutureId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CompanyID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ProductId;
            /// <summary>
            /// After ProductId ends at 50, R02RECVTIME and R02RECVSEQ take bytes 50–65. NoTSECStart
            /// ends at 68, WebCode at 71, NetWorkId (8 bytes here, against 10 in the SOLNOBEX
            /// bodies) at 79 and MarketKind at 80.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] R02RECVTIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] R02RECVSEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] NetWorkId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] MarketKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] AE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] DATASOURCE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] MsgCode;
            /// <summary>
            /// MsgCode ended at 94, so ErrorCode runs to 154.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] ErrorCode;
            /// <summary>
            /// This 75-byte filler brings NoTSECEnd to bytes 229–230. All five AS400 structs put
            /// NoTSECEnd there and total 256 bytes, each through its own Space length (75, 76, 10,
            /// 19, 36). Growing a field here means shrinking Space by the same amount to keep both
            /// positions.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 75)]
            public byte[] Space;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECEnd;
            /// <summary>
            /// The 25-byte Modify trailer (8 + 6 + 10 + 1) fills bytes 231–255. Request and Order
            /// end with a 25-byte WebIP instead, so all five structs still finish at 256.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ModifyDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ModifyTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ModifyUser;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ModifyCode;
        }
        /// <summary>
        ///REC_AS400REPLY
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AS400QuoteRequest
        {
            /// <summary>
            /// This record is also 256 bytes. It matches the response up to ProductId (byte 50) but
            /// has no R02 fields; instead it carries OrderDate and OrderTime after AE, and
            /// TradeType and SourceCode after ErrorCode.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] HaveChinese;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DataType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] SystemType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] OrderType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MsgKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MsgTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] StatusCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FutureId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CompanyID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ProductId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] NetWorkId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] MarketKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] AE;
            /// <summary>
            /// AE ended at 70, so OrderDate and OrderTime occupy 70–83, MsgCode runs to 91,
            /// ErrorCode to 151, and TradeType and SourceCode to 153.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OrderDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] OrderTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] MsgCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] ErrorCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] TradeType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SourceCode;
            /// <summary>
            /// At 76 bytes, one more than the response's filler, Space makes up for the request's
            /// field mix so that NoTSECEnd still begins at byte 229.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 76)]
            public byte[] Space;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECEnd;
            /// <summary>
            /// WebIP takes the last 25 bytes, 231–255, where the response has its Modify fields.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public byte[] WebIP;


        }

        /// <summary>
        ///ResereR03AS400Reply
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AS400Reply
        {
            /// <summary>
            /// This record is 256 bytes. After StatusCode it carries the account fields: FutureId
            /// ends at 27, CompanyID at 30, TradingNo at 32, OrderSerial at 35, InvestorID at 41,
            /// and the one-byte InvestorAcno and InvestorCode at 43.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] HaveChinese;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DataType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] SystemType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] OrderType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MsgKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MsgTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] StatusCode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FutureId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CompanyID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] TradingNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OrderSerial;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] InvestorID;
            /// <summary>
            /// InvestorAcno is a single byte here, unlike the 7-byte INVESTORACNO of the SOLNOBEX
            /// bodies, so the two cannot be copied across as-is.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] InvestorAcno;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] InvestorCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ProductId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;
            /// <summary>
            /// OrderKind (byte 64) and ORDERKIND (byte 218) are two distinct fields whose names
            /// differ only by case.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OrderKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]

            public byte[] OrderPriceSign;
            /// <summary>
            /// The price takes a separate sign byte plus 8 bytes, ending at 74, where the SOLNOBEX
            /// bodies use one 11-byte ORDERPRICE. OrderQty then ends at 78.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OrderPrice;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] OrderQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OrderCondition;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OpenOffSetFlag;
            /// <summary>
            /// CloseAccount ends at 84, BeforeQty and AfterQty at 88 and 92, OrderReceiveTime and
            /// OrderReceiveID at 108, and NoTSECStart at 110.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] CloseAccount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] BeforeQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] AfterQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OrderReceiveTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OrderReceiveID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] NetWorkId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] MarketKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] AE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] DataSource;
            /// <summary>
            /// OldWebCode and OldNetWorkId, ending at 132 and 140, sit beside the current WebCode
            /// and NetWorkId, which end at 113 and 121.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OldWebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OldNetWorkId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] MsgCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] ErrorCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] IBCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SourceCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Ca;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] OrderInputTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;
            /// <summary>
            /// Only 10 bytes of filler are needed here because the fields before it already reach
            /// byte 219.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] Space;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECEnd;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ModifyDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ModifyTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ModifyUser;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ModifyCode;
        }


        /// <summary>
        ///REC_MATCHREPLY
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AS400Order
        {           
            /// <summary>
            /// This record is also 256 bytes. It repeats the AS400Reply layout through CloseAccount
            /// (byte 84) and then diverges: NoTSECStart ends at 86, WebCode at 89, NetWorkId at 97,
            /// MarketKind at 98, AE at 104, OrderDate at 112, OrderTime at 118 and ReplyTime at
            /// 124.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] HaveChinese;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DataType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] SystemType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] OrderType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MsgKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MsgTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] StatusCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FutureId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CompanyID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] TradingNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OrderSerial;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] InvestorID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] InvestorAcno;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] InvestorCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ProductId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OrderKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OrderPriceSign;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OrderPrice;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] OrderQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OrderCondition;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OpenOffSetFlag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] CloseAccount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] NetWorkId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] MarketKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] AE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OrderDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] OrderTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ReplyTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OldWebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] OldNetWorkId;
            /// <summary>
            /// MsgCode runs to 142 and ErrorCode to 202. The one-byte CancelReplyCode and TradeType
            /// follow, then IBCode, SourceCode, Ca and ORDERKIND end at 210.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] MsgCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] ErrorCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] CancelReplyCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] TradeType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] IBCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SourceCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Ca;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;
            /// <summary>
            /// The 19-byte filler spans 210–228 so that NoTSECEnd starts at 229, followed by a
            /// 25-byte WebIP to reach 256.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            public byte[] Space;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECEnd;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]

            public byte[] WebIP;
        }

        
        /// <summary>
        ///REC_MATCHREPLY
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AS400MatchReply
        {
            /// <summary>
            /// This record is also 256 bytes. ProductKind sits at byte 23, right after StatusCode,
            /// which pushes FutureId and every later field one byte further than in AS400Reply and
            /// AS400Order. ProductId therefore ends at 64 rather than 63.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] HaveChinese;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DataType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] SystemType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] OrderType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MsgKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MsgTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] StatusCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ProductKind;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FutureId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CompanyID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] TradingNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OrderSerial;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] InvestorID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] InvestorAcno;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] InvestorCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ProductId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OrderKind;
            /// <summary>
            /// MatchPriceSign and the 8-byte MatchPrice end at 75, MatchQty at 79, OpenOffSetFlag
            /// at 80, CloseAccount at 84, MatchTime at 92 and SequenceNo at 100.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] MatchPriceSign;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] MatchPrice;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MatchQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] OpenOffSetFlag;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] CloseAccount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] MatchTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SequenceNo;
            /// <summary>
            /// Each extra leg takes 10 + 1 + 9 + 4 = 24 bytes, ending at 124 and 148. The 9-byte
            /// leg prices differ from the 11-byte leg prices in the SOLNOBEX MatchReply.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ProductId1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] MatchPrice1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MatchQty1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ProductId2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] BS2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] MatchPrice2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MatchQty2;
            /// <summary>
            /// The leg product kinds end at 150. NoTSECStart follows to 152, WebCode to 155,
            /// NetWorkId to 163, AE to 169, IBCode to 172, and SourceCode and Ca to 174.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ProductKind1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ProductKind2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] WebCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] NetWorkId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] AE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] IBCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] SourceCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] Ca;
            /// <summary>
            /// TotalMatchQty, AfterQty and BeforeQty end at 178, 182 and 186, OrderTime at 192 and
            /// ORDERKIND at 193.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] TotalMatchQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] AfterQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] BeforeQty;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] OrderTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ORDERKIND;
            /// <summary>
            /// The 36-byte filler covers 193–228, so NoTSECEnd starts at 229 and the Modify trailer
            /// again closes the record at 256.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            public byte[] Space;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] NoTSECEnd;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ModifyDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ModifyTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ModifyUser;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] ModifyCode;
        }
        #endregion
    }

}
