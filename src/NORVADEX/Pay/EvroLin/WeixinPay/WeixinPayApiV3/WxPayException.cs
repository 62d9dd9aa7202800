/*
 * Exception that carries only a message, passed to the base Exception constructor.
 */
using System;

namespace NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3
{
    public class WxPayException : Exception
    {
        public WxPayException(string msg) : base(msg)
        {
        }
    }
}
