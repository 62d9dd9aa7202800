/*
 * Declares an empty public AppConstants class with no members yet.
 */
using System.Runtime.InteropServices.ComTypes;
using System.Web;

namespace uniondemo.com.allinpay.syb{
	public class AppConstants
	{
	}
}
