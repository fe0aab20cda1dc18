using System;
using System.IO;
using System.Diagnostics;

namespace com.solnobex.tool
{
   /// <summary> 寫LOG Class
    /// 寫Log類別
    /// </summary>
    public class WriterLOG
    {
        /// <summary> 紀錄訊息
        /// 
        /// </summary>
        /// <param name="source">訊息來源</param>
        /// <param name="errorLine">訊息來源行數</param>
        /// <param name="message">訊息</param>
        /// <param name="logentrytype">訊息類型</param>
        protected internal void WriteError(string source,String errorLine, String message, EventLogEntryType logentrytype)
        {
            string logDateTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            // Removes CRLF pairs so each entry stays on one log line; a lone \n or \r is kept.
            message = message.Replace("\r\n", "");
            string LSTR_message = "日期：" + logDateTime + ", 訊息來源：" + source + ",訊息來源行數：" + errorLine + " , 訊息類型：" + logentrytype.ToString() + " , 訊息明細：" + message.Trim();
            WriteEntryData(LSTR_message);
            
        }
       

        protected internal string ASTR_FileName = null;
        private const string FilePath = "C:\\Program Files\\AEFutureMaster(branozo)_LOG\\API";
        protected internal string ASTR_FolderName = null;
        /// <summary> 開啟檔案
        /// </summary>
        /// <param name="STR_FileName">檔案名稱</param>
        protected internal WriterLOG(string STR_FileName)
        {
            try
            {
                ASTR_FileName = STR_FileName;
                // The day is fixed at construction, so an instance kept open past midnight keeps
                // writing to the previous day's folder and file.
                ASTR_FolderName = FilePath + "\\Log\\" + DateTime.Now.ToString("yyyyMMdd");

                if (!Directory.Exists(ASTR_FolderName))
                {
                    Directory.CreateDirectory(ASTR_FolderName);
                }
                //宣告檔案路徑
                string LSTR_FilePath = ASTR_FolderName + "\\" + ASTR_FileName + DateTime.Now.ToString("yyyyMMdd") + ".txt";

                // Appending rather than recreating means reopening the same name on the same day
                // keeps the earlier entries.
                if (File.Exists(LSTR_FilePath))
                {
                    sw_Log = File.AppendText(LSTR_FilePath);
                }
                else
                {
                    sw_Log = File.CreateText(LSTR_FilePath);
                }
                //紀錄寫入時間
                sw_Log.WriteLine(DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff") + " -->:Open Log File");
                // Flush pushes the line out of the writer's buffer at once instead of holding it
                // until Close.
                sw_Log.Flush();
                
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary> 關閉檔案
        /// </summary>
        protected internal void Close()
        {
            try
            {
                // sw_Log stays null when the constructor failed before the file was opened.
                if (sw_Log != null)
                {
                    sw_Log.Close();
                    sw_Log.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        //主要寫檔功能
        /// <param name="LSTR_LogData"></param>
        protected internal void WriteEntryData(string LSTR_LogData)
        {
            try
            {
                // When sw_Log is null or closed, the exception lands in the empty catch and the
                // entry is dropped.
                sw_Log.WriteLine(DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff") + " 4.0.0.0-->:" + LSTR_LogData);
                sw_Log.Flush();
            }
            catch (Exception)
            {
            }
        }
        private StreamWriter sw_Log;
        

    }
}
