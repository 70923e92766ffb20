using System.Reflection;
using System.Windows.Controls;

namespace WPF_Synerex_VPN
{
    public static class clsWebBrowser_Errors
    {
        /// <summary>
        /// Sets Silent on the WebBrowser's ActiveX browser object, which hides script error
        /// dialogs. The object exists only once the browser has started, and until then nothing
        /// is set.
        /// </summary>
        public static void SuppressscriptErrors(WebBrowser browser, bool hide)
        {
            FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object activeX = field?.GetValue(browser);
            if (activeX == null)
            {
                return;
            }

            activeX.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { hide });
        }
    }
}
