// Stand-in for SharePoint Server, the host program that loads the web part and can't be had here.
// It holds only the members that SolneNia.cs calls, answering as SharePoint 2010 (version 14) would.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local { get { return new SPFarm(); } }

        /// <summary>
        /// Fixed at 14 here; the real farm reports its installed build.
        /// </summary>
        public Version BuildVersion { get { return new Version(14, 0, 0, 0); } }
    }
}

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current { get { return new SPContext(); } }

        public SPSite Site { get { return new SPSite(); } }
    }

    public class SPSite
    {
        public SPWeb RootWeb { get { return new SPWeb(); } }
    }

    public class SPWeb
    {
        // The root URL of the running site: scheme, host and port of the current request.
        public string Url { get { return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority); } }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class CssRegistration
    {
        // Links the stylesheet in the current page's head.
        public static void Register(string url)
        {
            Page page = (Page)HttpContext.Current.Handler;
            HtmlLink link = new HtmlLink();
            link.Href = url;
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            page.Header.Controls.Add(link);
        }
    }
}
