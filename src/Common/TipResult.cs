/*
 * Holds the outcome of an operation as a success flag, a message and a data string. RunWithTry
 * marks the result successful, runs the delegate with this instance so it can call SetResult
 * itself, and turns any exception into a failure through SetResult. When a failure carries no
 * data, SetResult fills Data with an XML error document in the WU_ROOT/HEAD shape. APITipResult
 * and PayChanneAct only carry values.
 */
using System;
using System.Security;

namespace Common
{
    /// <summary>
    /// 执行结果：RunWithTry 执行委托并把异常收进 Success/Message/Data
    /// </summary>
    public class TipResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 返回数据(失败时为失败报文)
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 执行委托：先置为成功，委托可自行置为失败；异常时置为失败，Message 为异常信息，Data 为失败报文
        /// </summary>
        public TipResult RunWithTry(Action<TipResult> action)
        {
            // Success is set before the delegate runs, so a delegate that never calls SetResult
            // leaves the result successful, and a null delegate does the same.
            Success = true;
            try
            {
                action?.Invoke(this);
            }
            catch (Exception ex)
            {
                // The inner exception message, if there is one, is appended with no separator.
                SetResult(false, ex.Message + ex.InnerException?.Message);
            }
            return this;
        }

        /// <summary>
        /// 设置结果；失败且没有 Data 时按系统错误报文格式生成 Data
        /// </summary>
        public TipResult SetResult(bool success, string message, string data = null)
        {
            Success = success;
            Message = message;
            if (data != null)
            {
                Data = data;
            }
            else if (!success)
            {
                // The message is XML-escaped, and a null message gives an empty MESSAGE element. A
                // success with null data keeps the previous Data.
                Data = "<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + SecurityElement.Escape(message ?? "") + "</MESSAGE></HEAD><BODY/></WU_ROOT>";
            }
            return this;
        }
    }

    /// <summary>
    /// 云端接口返回结果
    /// </summary>
    public class APITipResult
    {
        public bool Success { get; set; }
        public int code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// 数据：字符串、对象(JObject)或数组(JArray)
        /// </summary>
        public object data { get; set; }
    }

    /// <summary>
    /// 支付通道账户(GetPayChanneAct)
    /// </summary>
    public class PayChanneAct
    {
        public DynamoDB.CpnActMchinRcd cpnMchinAcctRlt { get; set; }
        public int IsLkdrw { get; set; }
        public bool IsUpGoods { get; set; }
        public string ActGoods { get; set; }
    }
}
