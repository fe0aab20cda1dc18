/*
 * Carries data for a received-return event: ReceivedReturnEventArgs pairs a ReceivedAcion value
 * with a ReplyObject and exposes both read-only after construction. ReplyObject is a logic-free,
 * mutable holder for three strings and two DataRow references, so callers may fill it in any
 * order.
 */
using System;
using System.Data;

namespace com.solnobex.BI
{
    public class ReceivedReturnEventArgs:EventArgs
    {
        private ReplyObject m_ReplyObject;
        private ReceivedAcion m_ReceiveAcion;        
        /// <summary>
        /// Arguments are stored without null checks, so either getter may return null.
        /// </summary>
        public ReceivedReturnEventArgs(ReceivedAcion ReceiveAcion, ReplyObject ReplyObject)
        {
            m_ReplyObject = ReplyObject;
            m_ReceiveAcion = ReceiveAcion;
        }
        public ReceivedAcion ReceiveAcion
        {
            get { return m_ReceiveAcion; }            
        }
        public ReplyObject ReplyObject
        {
            get { return m_ReplyObject; }            
        }
    }
    public class ReplyObject
    {
        #region 內部變數
        private string m_Exectype;
        /// <summary>
        /// DataRow is a reference type, so later edits to the row show through this property.
        /// </summary>
        private DataRow m_ReplyDr;
        private string m_OldSeq;
        private string m_NewSeq;
        private DataRow m_ReplyMatchDr;        
        #endregion

        #region Property
        public string Exectype
        {
            get { return m_Exectype; }
            set { m_Exectype = value; }
        }
        public string OldSeq
        {
            get { return m_OldSeq; }
            set { m_OldSeq = value; }
        }
        public string NewSeq
        {
            get { return m_NewSeq; }
            set { m_NewSeq = value; }
        }
        public DataRow ReplyDr
        {
            get { return m_ReplyDr; }
            set { m_ReplyDr = value; }
        }        
        public DataRow ReplyMatchDr
        {
            get { return m_ReplyMatchDr; }
            set { m_ReplyMatchDr = value; }
        }
        #endregion
    }
}
