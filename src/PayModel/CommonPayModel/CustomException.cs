/*
 * Two identical exception types live in different namespaces, PayModel.CommonPayModel and
 * CommonPayModel; a catch for one does not catch the other.
 */
using System;

namespace PayModel.CommonPayModel
{
    /// <summary>
    /// 业务异常(提示信息直接返回收银机)
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}

namespace CommonPayModel
{
    /// <summary>
    /// 业务异常(提示信息直接返回收银机)
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}
