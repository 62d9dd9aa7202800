/*
 * Runs two endless background loops that refresh cached data. UpdateAct reads the cached list
 * under "PayMachineRcdACT" every five minutes and calls CheckActNotMac for each entry's CpnId and
 * Port. RefreshActSwitchRuleJob calls RefreshActSwitchRule every ten minutes. That method posts an
 * empty form to the GetActSwitchRule endpoint, unwraps the response data and stores the parsed
 * rule list in the cache under "ActSwitchRule". Each loop blocks its thread forever, so each must
 * run on a thread of its own.
 */
using Common;
using PayModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;

namespace PayBLL
{
    public static class UpAct
    {
        public static void UpdateAct()
        {
            LoggerHelper.Log($"账户配置更新启动");
            while (true)
            {
                try
                {
                    // When nothing is cached under this key the pass does nothing. The cast
                    // assumes the entry is a List<PayMachineRcdACT>; any other type throws, and
                    // the catch below logs it.
                    var cached = DataCache.GetCache("PayMachineRcdACT");
                    if (cached != null)
                    {
                        ((List<PayMachineRcdACT>)cached).ForEach(a =>
                        {
                            // An exception for one account ends the ForEach, so the remaining
                            // accounts wait until the next pass.
                            new AcctHelper().CheckActNotMac(a.CpnId, a.Port);
                            LoggerHelper.Log($"{a.CpnId}-{a.Port}-UpdateAct账户配置更新成功，{DateTime.Now}");
                        });
                    }
                }
                catch (Exception ex)
                {
                    Common.LoggerHelper.Log($"账户配置更新异常{ex.Message}{ex.InnerException?.Message}");
                }
                // 300000 ms is 5 minutes, and the wait also follows a failed pass.
                Thread.Sleep(300000);
            }
        }

        /// <summary>
        /// 拉取前置机切换规则表(GetActSwitchRule)并写入缓存
        /// 每10分钟执行一次
        /// </summary>
        public static void RefreshActSwitchRuleJob()
        {
            LoggerHelper.Log($"前置机切换规则表定时任务启动(每10分钟)");
            while (true)
            {
                try
                {
                    // RefreshActSwitchRule catches its own exceptions, so this catch is only a
                    // backstop that keeps the loop alive.
                    RefreshActSwitchRule();
                }
                catch (Exception ex)
                {
                    LoggerHelper.Log($"前置机切换规则表定时任务异常:{ex.Message}{ex.InnerException?.Message}");
                }
                Thread.Sleep(600000); // 10分钟 = 600000毫秒
            }
        }

        public static void RefreshActSwitchRule()
        {
            try
            {
                //配置中心配置链接
                string evroLinUpLogAddress = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
                // Without this setting the refresh is skipped silently, and the cached rules stay
                // as they were.
                if (string.IsNullOrEmpty(evroLinUpLogAddress))
                {
                    return;
                }
                var address = evroLinUpLogAddress.Split(',').FirstOrDefault();
                // The first comma-separated entry is used only when DEBUG is exactly "true".
                // Otherwise EvroLinApiAddress is used, or the fallback host if that setting is
                // absent.
                if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                {
                    address = evroLinUpLogAddress.Split(',').FirstOrDefault();
                }
                else
                {
                    // Outside DEBUG mode the configured address list is ignored and the
                    // EvroLinApiAddress setting (default: the pay API host) is used instead.
                    address = ConfigurationManager.AppSettings["EvroLinApiAddress"] ?? "http://payapi.example/";//pay
                }

                // The path is appended directly, so the base address must end with a slash.
                var refreshRule = address + "xml/PayLog/GetActSwitchRule";
                string responseData = Common.HttpHelper.Post(refreshRule, new Dictionary<string, object> { }, ContentType.Form_URLENCODED);
                var result = JsonConvert.DeserializeObject<APITipResult>(responseData);

                if (result != null && result.Success && result.code == 0 && result.data != null)
                {
                    string dataJson;
                    // data may arrive as a JSON string or as an already parsed object. The object
                    // is serialised back so both cases go through one deserialisation.
                    if (result.data is string str)
                        dataJson = str;
                    else
                        dataJson = JsonConvert.SerializeObject(result.data);
                    var rules = JsonConvert.DeserializeObject<List<ActSwitchRule>>(dataJson);
                    if (rules != null)
                    {
                        // This replaces the previous list with a lifetime argument of 60. A JSON
                        // null deserialises to null and leaves the old cache untouched.
                        DataCache.SetCache("ActSwitchRule", rules,60);
                        LoggerHelper.Log($"GetActSwitchRule 切换规则表更新成功,共{rules.Count}条");
                    }
                }
                else
                {
                    // result is null when the response body is empty or JSON null, hence the
                    // null-conditional.
                    LoggerHelper.Log($"GetActSwitchRule 切换规则表更新失败,{result?.Message}");
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log($"GetActSwitchRule 拉取切换规则表异常:{ex.Message}{ex.InnerException?.Message}");
            }
        }

 
    }

}
