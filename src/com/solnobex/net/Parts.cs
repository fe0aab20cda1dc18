/*
 * Reads an exact number of bytes from a blocking socket by calling Receive repeatedly until the
 * requested count has arrived. It either fills a new array or writes into a range of a caller's
 * buffer. A read that returns no data is reported as a SocketException with ConnectionReset.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace com.solnobex.net
{
    public class Parts
    {
        //修补粘包情况丢失数据导致取包集合为空的异常
        public static byte[] ReceiveRawBuffer(int Size, Socket RcvS)
        {
            
            try
            {
                int rev = 0;
                int revOnly = 0;
                byte[] RcvBuffer = new byte[Size];
                // A first Receive that returns 0 for a non-empty buffer means the peer closed the
                // stream, so it goes to the ConnectionReset branch below. A zero-length request is
                // let through without waiting for data.
                rev += RcvS.Receive(RcvBuffer, 0, RcvBuffer.Length, SocketFlags.None);
                if (rev > 0 || RcvBuffer.Length == 0)
                {
                    while (rev != RcvBuffer.Length)
                    {
                        // Each pass asks only for the bytes still missing, at the offset where the
                        // last read stopped. For example, with Size 50 and a first read of 20, the
                        // next call reads up to 30 bytes into index 20.
                        rev += revOnly = RcvS.Receive(RcvBuffer, rev, RcvBuffer.Length - rev, SocketFlags.None);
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
                return RcvBuffer;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same loop as above, but it fills RcvBuffer from SourceIndex to SourceIndex + Size - 1
        /// instead of allocating. The caller must make sure that range fits inside the buffer.
        /// </summary>
        public static void ReceiveRawBuffer(byte[] RcvBuffer, int SourceIndex, int Size, Socket RcvS)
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
                        rev += revOnly = RcvS.Receive(RcvBuffer, SourceIndex + rev, Size - rev, SocketFlags.None);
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
