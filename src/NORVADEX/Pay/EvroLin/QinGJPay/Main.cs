/*
 * Drives a payment gateway through HTTP form posts for activation, login, pay, order query and
 * refund, and returns the XML string built by Tools.BuildResult. Configuration and the session
 * token are static, so every instance in the process shares them. The constructor loads
 * configuration once, activates when the activation file is missing, and then fills the terminal
 * serial and key from that file. Pay, Serch and Refund log in lazily when no token is held and
 * sign their fields with the terminal key. After any outcome other than SUCCESS or INPROCESS they
 * clear the token, so the next call logs in again.
 */
using System;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Collections.Generic;


namespace NORVADEX.Pay.EvroLin.QinGJPay
{
    public class Main
    {
        /// <summary>
        /// Set only by the first constructor call that finds it null; later instances reuse it even
        /// when they are given another file name.
        /// </summary>
        private static Entities.Config config { set; get; }

        private static readonly string directory = AppDomain.CurrentDomain.BaseDirectory + "App_Data/QinGJPay";

        /// <summary>
        /// The constructor checks whether this file exists to decide whether to activate again.
        /// </summary>
        private static readonly string path = directory + "/data.txt";

        /// <summary>
        /// Session token returned by Login and shared by all instances. A null or empty value makes
        /// the next Pay, Serch or Refund log in first.
        /// </summary>
        private static string token { set; get; }

        public Main(string filename)
        {
            if (config == null)
                config = Tools.InitConfig(filename);

            //如果激活文件不存在,则执行激活
            if (!System.IO.File.Exists(path))
                Activation(config.activation_Code, config.os_info);

            // InitConfig never sets these two values, so the first construction reads them from
            // the saved activation JSON; later constructions find them filled and skip the read.
            if (string.IsNullOrEmpty(config.terminal_Key) && string.IsNullOrEmpty(config.terminal_Sn))
            {
                Entities.ActivationResult result = JsonConvert.DeserializeObject<Entities.ActivationResult>(Tools.ReadFile(path));
                config.terminal_Key = result.terminal_key;
                config.terminal_Sn = result.terminal_sn;
            }
        }

        public void Activation(string activationCode, string osInfo)
        {
            // Activation is posted without a sign field, and terminal_type is the fixed value 5.
            SortedDictionary<string, string> Parameters = new SortedDictionary<string, string>();
            Parameters.Add("activation_code", activationCode);
            Parameters.Add("terminal_type", "5");
            Parameters.Add("os_info", osInfo);
            Entities.RootResult root = JsonConvert.DeserializeObject<Entities.RootResult>(Tools.PostMoths(config.url + "/mclient/home/activate", Parameters));
            // On success, the data object is saved, and the constructor later reads terminal_key
            // and terminal_sn from it. On failure, the file is removed before throwing, so the
            // next construction attempts activation again.
            if (root.errCode == 0)
                Tools.WriteData(directory, path, root.data.ToString());//激活成功存储终端号和密钥
            else
            {
                Tools.DeleteFile(path); //激活失败删除激活文件
                throw new Exception("激活失败：无法获取设备号和密钥");
            }
        }

        public string Login()
        {
            SortedDictionary<string, string> Parameters = new SortedDictionary<string, string>();
            Parameters.Add("terminal_sn", config.terminal_Sn);
            Parameters.Add("account", config.account);
            // The password is sent as its lowercase MD5 hex. The sign covers terminal_sn, account
            // and that hash, with the terminal key appended.
            Parameters.Add("pwd", Tools.MD5(config.pwd).ToLower());
            string sign = Tools.Sign(Parameters, config.terminal_Key);
            Parameters.Add("sign", sign);
            // A non-zero errCode becomes an exception carrying errMsg; otherwise only the token
            // field of data is returned.
            Entities.RootResult root = JsonConvert.DeserializeObject<Entities.RootResult>(Tools.PostMoths(config.url + "/mclient/home/login", Parameters));
            if (root.errCode == 0)
                return JsonConvert.DeserializeObject<Entities.LoginResult>(root.data.ToString()).token;
            else
                throw new Exception("登陆失败：" + root.errMsg);
        }

        public string Pay(string orderNo, string authCode, int money)
        {
            bool flag = false;
            // Login runs before the try, so a login failure is thrown to the caller rather than
            // becoming an EXCEPTION result.
            if (string.IsNullOrEmpty(token))
                token = Login();
            SortedDictionary<string, string> Parameters = new SortedDictionary<string, string>();
            Parameters.Add("terminal_sn", config.terminal_Sn);
            Parameters.Add("token", token);
            // The amount is divided by 100: 1250 is sent as "12.5" and 100 as "1".
            Parameters.Add("total_amount", (Convert.ToDouble(money) / 100).ToString());
            Parameters.Add("auth_code", authCode);
            // Tools drops empty values from both the sign and the posted body, so these four
            // fields are never actually sent.
            Parameters.Add("undiscount_amount", string.Empty);
            Parameters.Add("code", string.Empty);
            Parameters.Add("if_member_discount", string.Empty);
            Parameters.Add("coupon_id_list", string.Empty);
            Parameters.Add("pay_channel_type", "1");
            Parameters.Add("out_trade_no", orderNo);
            try
            {
                // The sign is computed before it is added, so it covers every other non-empty
                // field but not itself.
                string sign = Tools.Sign(Parameters, config.terminal_Key);
                Parameters.Add("sign", sign);
                // Parameters stays intact for the post; only this logged copy hides the token.
                SortedDictionary<string, string> logParameters = new SortedDictionary<string, string>(Parameters);
                logParameters["token"] = "***";
                Submit.Log("QinGJPay","request-----" + orderNo + "----"+JsonConvert.SerializeObject(logParameters));
                string resultData = Tools.PostMoths(config.url + "/mtrade/order/add", Parameters);
                Submit.Log("QinGJPay", "response-----" + orderNo + "----" + JsonConvert.SerializeObject(resultData));
                Entities.RootResult root = JsonConvert.DeserializeObject<Entities.RootResult>(resultData);
                // Only errCode 0 with third_code SUCCESS or INPROCESS sets flag. SUCCESS maps to
                // SUCCESS and INPROCESS to USER_PAYING, both carrying the gateway's order_no as
                // pay_nd. Any other third_code gives FAIL with only order_id, and a non-zero
                // errCode gives FAIL without it.
                if (root.errCode == 0)
                {
                    Entities.PayResult result = JsonConvert.DeserializeObject<Entities.PayResult>(root.data.ToString());
                    if (result.third_code == "SUCCESS")
                    {
                        flag = true;
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "SUCCESS", return_msg = root.errMsg, order_id = orderNo, pay_nd = result.order_no });
                    }
                    else if (result.third_code == "INPROCESS")
                    {
                        flag = true;
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "USER_PAYING", return_msg = root.errMsg, order_id = orderNo, pay_nd = result.order_no });
                    }
                    else
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "FAIL", return_msg = root.errMsg, order_id = orderNo });
                }
                else
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "FAIL", return_msg = root.errMsg });
            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "EXCEPTION", return_msg = ex.Message });
            }
            finally
            {
                // Runs on every exit from the try, including through the catch, so a FAIL or
                // EXCEPTION result discards the token.
                if (!flag)
                    token = string.Empty;
            }
        }

        public string Serch(string orderNo, string payNd)
        {
            bool flag = false;
            if (string.IsNullOrEmpty(token))
                token = Login();
            SortedDictionary<string, string> Parameters = new SortedDictionary<string, string>();
            Parameters.Add("terminal_sn", config.terminal_Sn);
            Parameters.Add("token", token);
            // payNd goes out as order_no; this is the gateway number that Pay returns in pay_nd.
            // The caller's own number goes out as out_trade_no.
            Parameters.Add("order_no", payNd);
            Parameters.Add("out_trade_no", orderNo);
            try
            {
                string sign = Tools.Sign(Parameters, config.terminal_Key);
                Parameters.Add("sign", sign);
                Entities.RootResult root = JsonConvert.DeserializeObject<Entities.RootResult>(Tools.PostMoths(config.url + "/mtrade/order/query", Parameters));
                // third_code maps to results as in Pay, and the token is kept or cleared on the
                // same outcomes.
                if (root.errCode == 0)
                {
                    Entities.SerchResult result = JsonConvert.DeserializeObject<Entities.SerchResult>(root.data.ToString());
                    if (result.third_code == "SUCCESS")
                    {
                        flag = true;
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "SUCCESS", return_msg = root.errMsg, order_id = orderNo, pay_nd = result.order_no });
                    }
                    else if (result.third_code == "INPROCESS")
                    {
                        flag = true;
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "USER_PAYING", return_msg = root.errMsg, order_id = orderNo, pay_nd = result.order_no });
                    }
                    else
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "FAIL", return_msg = root.errMsg, order_id = orderNo });
                }
                else
                {
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "FAIL", return_msg = root.errMsg });
                }

            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "EXCEPTION", return_msg = ex.Message });
            }
            finally
            {
                if (!flag)
                    token = string.Empty;
            }
        }

        public string Refund(string refundId, string orderid, string payNd, int refundFee)
        {
            bool flag = false;
            if (string.IsNullOrEmpty(token))
                token = Login();
            SortedDictionary<string, string> Parameters = new SortedDictionary<string, string>();
            Parameters.Add("terminal_sn", config.terminal_Sn);
            Parameters.Add("token", token);
            // The refund names the gateway order by payNd and the refund itself by refundId;
            // flow_no is empty and so is not sent.
            Parameters.Add("order_no", payNd);
            Parameters.Add("flow_no", string.Empty);
            Parameters.Add("refund_order_no", refundId);
            // refundFee is divided by 100, so 550 is sent as "5.5".
            Parameters.Add("refund_money", (Convert.ToDouble(refundFee) / 100).ToString());
            try
            {
                string sign = Tools.Sign(Parameters, config.terminal_Key);
                Parameters.Add("sign", sign);
                Entities.RootResult root = JsonConvert.DeserializeObject<Entities.RootResult>(Tools.PostMoths(config.url + "/mtrade/order/refund", Parameters));
                // Refund results carry neither order_id nor pay_nd, and INPROCESS still maps to
                // USER_PAYING.
                if (root.errCode == 0)
                {
                    Entities.RefundResult result = JsonConvert.DeserializeObject<Entities.RefundResult>(root.data.ToString());
                    if (result.third_code == "SUCCESS")
                    {
                        flag = true;
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "SUCCESS", return_msg = root.errMsg });
                    }
                    else if (result.third_code == "INPROCESS")
                    {
                        flag = true;
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "USER_PAYING", return_msg = root.errMsg });
                    }
                    else
                        return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "FAIL", return_msg = root.errMsg });
                }
                else
                {
                    return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "FAIL", return_msg = root.errMsg });
                }
            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new Entities.ResultInfo() { company = "亲管家", return_code = "EXCEPTION", return_msg = ex.Message });
            }
            finally
            {
                if (!flag)
                    token = string.Empty;
            }
        }
    }
}
