/*
 * Looks up a network adapter's MAC address through WMI.
 */
namespace NORVADEX.Pay.EvroLin.MeldeNo.code
{
    public class Tools
    {
        public static string GetMacAddress()
        {
            try
            {
                string MAC = string.Empty;
                #region C#
                System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");

                foreach (System.Management.ManagementObject mo in mc.GetInstances())
                {
                    // The loop keeps overwriting MAC, so the last IP-enabled adapter wins; with
                    // none the result is an empty string, and any WMI or cast failure returns
                    // unknown.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        MAC = mo["MacAddress"].ToString();
                    }
                }

                #endregion
                return MAC;
            }
            catch
            {
                return "unknown";
            }
        }

    }
}
