// Stand-in for what Silverlight and its SDK had and WPF lacks: HttpUtility, HyperlinkButton and the
// SDK's XAML namespace, which here names WPF's own Label, TreeView and HierarchicalDataTemplate.
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk", "System.Windows.Controls", AssemblyName = "PresentationFramework")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk", "System.Windows", AssemblyName = "PresentationFramework")]

namespace System.Windows.Browser
{
    public static class HttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// A button that shows its content and opens NavigateUri when clicked.
    /// </summary>
    public class HyperlinkButton : ButtonBase
    {
        public HyperlinkButton()
        {
            Template = new ControlTemplate(typeof(HyperlinkButton)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        }

        public Uri NavigateUri { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            Process.Start(NavigateUri.AbsoluteUri);
        }
    }
}
