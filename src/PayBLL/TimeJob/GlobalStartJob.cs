/*
 * Launches four periodic jobs at startup: the WeChat token job, log file deletion and two UpAct
 * jobs, each on its own thread.
 */
using System.Threading;
using NORVADEX.Pay.EvroLin.WeixinPay;
using Common;

namespace PayBLL.TimeJob
{
    public class GlobalStartJob
    {
        public void Start()
        {
            // Background threads do not keep the process alive, so these jobs end when the
            // foreground threads finish.
            Thread tm_wx_RefToken = new Thread(new ThreadStart(WxHelper.TimeJob))
            {
                IsBackground = true
            };
            tm_wx_RefToken.Start();
            Thread tm_del_logFile = new Thread(new ThreadStart(LoggerHelper.DeleteLog))
            {
                IsBackground = true
            };
            tm_del_logFile.Start();
            Thread tm_act = new Thread(new ThreadStart(UpAct.UpdateAct))
            {
                IsBackground = true
            };
            tm_act.Start();
            Thread tm_Reda = new Thread(new ThreadStart(UpAct.RefreshActSwitchRuleJob))
            {
                IsBackground = true
            };
            tm_Reda.Start();
        }
    }
}
