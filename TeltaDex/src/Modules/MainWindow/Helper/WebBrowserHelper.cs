/*
 * Attached property HtmlText that loads its string into a WebBrowser as the page, after turning
 * every character above 127 into an HTML numeric reference. On any other element type the value is
 * stored but has no effect.
 */
using System.Windows.Controls;
using System.Windows;
using System.Text;

namespace TeltaDex.Modules.MainWindow.Helper
{
    public class WebBrowserHelper
    {
        public static readonly DependencyProperty HtmlTextProperty = DependencyProperty.RegisterAttached("HtmlText", typeof(string), typeof(WebBrowserHelper), new PropertyMetadata(null, HtmlTextPropertyChanged));

        public static string GetHtmlText(DependencyObject obj)
        {
            return (string)obj.GetValue(HtmlTextProperty);
        }

        public static void SetHtmlText(DependencyObject obj, string value)
        {
            obj.SetValue(HtmlTextProperty, value);
        }

        public static void HtmlTextPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is WebBrowser webbrowser)
            {
                string newVal = e.NewValue as string;
                // For null or empty text, NavigateToString is not called, so the browser keeps
                // whatever it already shows.
                if (!string.IsNullOrEmpty(newVal))
                {
                    var content = ConvertExtendedASCII(newVal);
                    webbrowser.NavigateToString(content);
                }
            }
        }

        /// <summary>
        /// Worked examples: "é" (U+00E9) becomes "&amp;#233;". A surrogate pair such as U+1F600
        /// becomes one "&amp;#128512;", and the extra i++ skips its low surrogate. A lone surrogate
        /// gets its own code unit value, and ASCII characters are copied unchanged.
        /// </summary>
        public static string ConvertExtendedASCII(string HTML)
        {
            StringBuilder retVal = new StringBuilder();
            //遍历HTML文件中的各个字符 
            for (int i = 0; i < HTML.Length; i++)
            {
                char t = HTML[i];
                //将此字符转换为其 ASCII 编码。 
                if (System.Convert.ToInt32(t) > 127)
                {
                    // A surrogate pair is one character and gets one reference.
                    retVal.Append("&#" + (char.IsSurrogatePair(HTML, i) ? char.ConvertToUtf32(HTML, i++) : System.Convert.ToInt32(t)).ToString() + ";");
                }
                else
                {
                    retVal.Append(t);
                }
            }
            return retVal.ToString();
        }



    }
}
