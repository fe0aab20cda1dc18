/*
 * Throttles order submissions with two independent fixed-window counters. checkOrderCountBySecond
 * allows up to MaxCountSecond calls in each window of Second milliseconds (5 per 1000 by default),
 * and checkOrderCountByMinute allows up to MaxCountMinute calls per Minute milliseconds (100 per
 * 60000). Each counter pairs a call count with a Stopwatch: a window opens at the first accepted
 * call, and once its length has elapsed the count is cleared. Each check, accepted or refused,
 * appends a line to logFile through WriteLog; traceFlag only decides whether the private trace
 * events are also raised.
 */
using System;
using System.Text;
using System.IO;

namespace com.solnobex.tool
{
    /// <summary>
    /// 委托計數器
    /// </summary>
    public class watchCount : IDisposable
    {
        /// <summary>
        /// MS事件委托
        /// </summary>
        /// <param name="msg">訊息</param>
        /// <returns></returns>
        private delegate void tracehandlem(string msg);

        /// <summary>
        /// S事件委托
        /// </summary>
        /// <param name="msg">訊息</param>
        /// <returns></returns>
        private delegate void tracehandles(string msg);
        /// <summary>
        /// MS事件
        /// </summary>
        private event tracehandlem tracem;
       
        /// <summary>
        /// S事件
        /// </summary>
        private event tracehandles traces;
        /// <summary>
        /// 路徑
        /// </summary>
        private string _logfile = "C:\\Program Files\\AEFutureMaster(branozo)_LOG\\API\\watchCount.log";
       /// <summary>
       /// Second最大次數
       /// </summary>
        private int _Counts_MAX = 5;
        /// <summary>
        /// S次數
        /// </summary>
        private int _Counts = 0;
        /// <summary>
        /// MS最大次數
        /// </summary>
        private int _Countm_MAX = 100;
        /// <summary>
        /// S最大值
        /// </summary>
        private long _second_MAX = 1000;
        /// <summary>
        /// MS最大值
        /// </summary>
        private long _minute_MAX = 1000 * 60;
        /// <summary>
        /// MS 次數
        /// </summary>
        private int _Countm = 0;
       
        /// <summary>
        /// 追蹤Flag
        /// </summary>
        private bool _traceFlag = false;
        /// <summary>
        /// S缓存
        /// </summary>
        private System.Diagnostics.Stopwatch _watchs;
        /// <summary>
        /// MS缓存
        /// </summary>
        private System.Diagnostics.Stopwatch _watchm;
        /// <summary>
        /// 初始化
        /// </summary>
        protected internal watchCount()
        {
            // Both stopwatches start stopped at zero, so the first check of each kind sees elapsed
            // 0 and count 0 and opens a new window.
            _watchs = new System.Diagnostics.Stopwatch();
            _watchm = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// S最大次數 (default 5)
        /// </summary>
        protected internal int MaxCountSecond
        {
            get
            {
                // Calls accepted per second window; a new value applies from the next check, even
                // mid-window.
                return _Counts_MAX;
            }
            set
            {
                _Counts_MAX = value;
            }
        }
        /// <summary>
        /// MS最大次數 (default 100)
        /// </summary>
        protected internal int MaxCountMinute
        {
            get
            {
                return _Countm_MAX;
            }
            set
            {
                _Countm_MAX = value;
            }
        }
       

        /// <summary>
        /// Log檔路徑
        /// </summary>
        protected internal  string logFile
        {
            get
            {
                return _logfile;
            }
            set
            {
                _logfile = value;
            }

        }
       /// <summary>
        /// 是否開啟Log Flag
       /// </summary>
        protected internal bool traceFlag
        {
            get
            {
                return _traceFlag;
            }
            set
            {
                _traceFlag = value;
            }
        }
        /// <summary>
        /// second最大值 (default 1000)
        /// </summary>
        protected internal long Second
        {
            get
            {
                // Window length in milliseconds; a window counts as ended when elapsed > value -
                // 1, which for whole milliseconds means at value ms or later.
                return _second_MAX;
            }
            set
            {
                _second_MAX = value;
            }
        }
        /// <summary>
        /// minute最大值 (default 1000 * 60)
        /// </summary>
        protected internal long Minute
        {
            get
            {
                return _minute_MAX;
            }
            set
            {
                _minute_MAX = value;
            }
        }
       

        /// <summary>
        /// 判斷每分鐘下單是否過量
        /// </summary>
        /// <returns>true：可下單；false：過量，不可下單</returns>
        protected internal bool checkOrderCountByMinute()
        {
            // Once a full window has passed, the count and stopwatch restart, so the current call
            // is judged in a fresh window.
            if (_watchm.ElapsedMilliseconds > _minute_MAX - 1)
            {
                _watchm.Reset();
                _watchm.Stop();
                _Countm = 0;
                _watchm.Start();
            }

            // A zero count means no call has been accepted in this window, so the window restarts
            // at this call; this is also what starts the stopwatch on the very first check.
            if (_Countm == 0)
            {
                _watchm.Reset();
                _watchm.Stop();

                _watchm.Start();
            }
            if (_Countm < _Countm_MAX)
            {
                // Reached only if the window ended between the checks above; the stopwatch is left
                // stopped with count 0 and the call refused, and the next call's zero count
                // restarts it.
                if (_watchm.ElapsedMilliseconds > _minute_MAX - 1)
                {
                    _watchm.Reset();
                    _watchm.Stop();
                    _Countm = 0;
                   
                    onTracem("ms : " + _watchm.ElapsedMilliseconds.ToString() + " count = " + _Countm.ToString());
                    return false;
                }
                else
                    _Countm++;
               
            }
            else
            {

                // For example, a 101st call 30000 ms into the window finds count 100 and 30000 <=
                // 59999, so it returns false.
                if (_watchm.ElapsedMilliseconds <= _minute_MAX - 1)
                {
                    
                    onTracem("ms : " + _watchm.ElapsedMilliseconds.ToString() + " count = " + _Countm.ToString());

                    return false;
                }
                else
                {
                    // Window over: it restarts and this call is accepted with the count left at 0,
                    // so this call is not counted.
                    _watchm.Reset();
                    _watchm.Stop();
                    _watchm.Start();
                    _Countm = 0;
                }
            }
            // Accepted calls are logged with the count after incrementing, e.g. "count = 1" for
            // the first call of a window.
            onTracem("ms : " + _watchm.ElapsedMilliseconds.ToString() + " count = " + _Countm.ToString());
            return true;
        }
        /// <summary>
        /// 判斷每S下單是否過量
        /// </summary>
        /// <returns>true：可下單；false：過量，不可下單</returns>
        protected internal bool checkOrderCountBySecond()
        {
            // Same window rule as checkOrderCountByMinute, using _second_MAX and _Counts_MAX.
            if (_watchs.ElapsedMilliseconds > _second_MAX - 1)
            {
                _watchs.Reset();
                _watchs.Stop();
                _Counts = 0;
                _watchs.Start();
            }

            if (_Counts == 0)
            {
                _watchs.Reset();
                _watchs.Stop();

                _watchs.Start();
            }
            if (_Counts < _Counts_MAX)
            {
                if (_watchs.ElapsedMilliseconds > _second_MAX - 1)
                {
                    _watchs.Reset();
                    _watchs.Stop();
                    _Counts = 0;

                    onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString());
                    return false;
                }
                else
                    _Counts++;

            }
            else
            {

                // With the defaults, calls at 0, 100, 200, 300 and 400 ms raise the count to 5 and
                // return true; a sixth call at 500 ms finds count 5 and 500 <= 999 and is refused
                // until the window reaches 1000 ms.
                if (_watchs.ElapsedMilliseconds <= _second_MAX - 1)
                {

                    onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString());

                    return false;
                }
                else
                {
                    // The call is accepted with the count left at 0, so it is not counted in the
                    // new window.
                    _watchs.Reset();
                    _watchs.Stop();
                    _watchs.Start();
                    _Counts = 0;
                }
            }
            onTraces("ms : " + _watchs.ElapsedMilliseconds.ToString() + " count = " + _Counts.ToString());

            return true;
        }

        /// <summary>
        /// 寫txt
        /// </summary>
        /// <param name="text">欲寫入內容</param>
        private void WriteLog(string text)
        {
            // Each line starts with a millisecond timestamp and ends in CRLF.
            string log = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")+"  " + text + "\r\n";
            try
            {
                // AppendAllText opens, appends and closes the file on every call, creating the
                // file but not its folder; text uses code page 950, and any failure is ignored so
                // logging never changes a check's result.
                File.AppendAllText(_logfile, log, System.Text.Encoding.GetEncoding(950));
                
            }
            catch (Exception)
            {
            }
            finally
            {
                if (logStreamWriter != null)
                {
                    logStreamWriter.Close();
                }
            }
        }
        /// <summary>
        /// S記數 writer
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        private void onTraces(string Data)
        {
            WriteLog(Data);
            // The file line is always written; the event is raised only when traceFlag is true and
            // a handler is attached.
            if (_traceFlag)
            {
                if (traces != null)
                    traces(Data);
            }
        }

        /// <summary>
        /// MS記數 writer
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        private void onTracem(string Data)
        {
            WriteLog(Data);
            // Same rule as onTraces, for the minute counter.
            if (_traceFlag)
            {
                if (tracem != null)
                    tracem(Data);
            }
        }

        /// <summary>
        /// Only suppresses finalization; counts, stopwatches and the log file are left as they are.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this); // 不呼叫解構函式            

        }

        private StreamWriter logStreamWriter;

    }
}
