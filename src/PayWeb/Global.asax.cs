/*
 * Starts the background jobs once, when the ASP.NET application starts.
 */
using System;
using System.Web;
using PayBLL.TimeJob;

namespace PayWeb
{
    /// <summary>
    /// 应用程序启动：启动后台定时任务（账户刷新、切换规则、日志清理、微信令牌）
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            new GlobalStartJob().Start();
        }
    }
}
