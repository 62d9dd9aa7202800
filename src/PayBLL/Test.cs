/*
 * Loads PayBLL.dll from the bin folder under the application base directory by reflection, creates
 * PayBLL.AliPay.Submit and returns the text of its Show_Str(string) result for a fixed argument.
 */
using System;
using System.Reflection;

namespace PayBLL
{
    public class Test
    {
        public string f()
        {

            Assembly assembly = Assembly.LoadFile(AppDomain.CurrentDomain.BaseDirectory + "/bin/PayBLL.dll");
            Type t = assembly.GetType("PayBLL.AliPay.Submit");
            var obj = assembly.CreateInstance("PayBLL.AliPay.Submit");
            var types = new Type[1];
            types[0] = Type.GetType("System.String");
            var param = new object[1];
            param[0] = "demo_user";
            var p = t.GetMethod("Show_Str", types).Invoke(obj, param);
            return p.ToString();
        }
    }
}
