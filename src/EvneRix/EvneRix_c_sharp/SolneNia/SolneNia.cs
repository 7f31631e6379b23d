/*
 * Shows current weather for one or more locations in a SharePoint web part, using XML fetched from
 * the OpenWeatherMap current-weather endpoint. CreateChildControls reads the web part properties
 * and query-string overrides, then calls GetLocationXml to get one document per location, either
 * cached or fetched. It passes each document to RenderWeeksWeather, which adds a Location element
 * to a shared Locations root, and ConvertXml turns that root into HTML through Weather.xslt.
 * RenderContents first calls EnsureChildControls, because it relies on the fields that
 * CreateChildControls sets (colour, isEmbedded, isDisabled, trace). It then writes the child
 * controls, per-request CSS, an optional tooltip script and the trace log that dmp has built up
 * across all these methods.
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Net;

using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.IO;
using System.Xml.XPath;

namespace EvneRix
{
    /// <summary>
    /// ToolboxItemAttribute(false) keeps this web part out of the Visual Studio designer toolbox.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class SolneNia : WebPart
    {
        private string lit = "";
        /// <summary>
        /// Trace log as HTML list items, appended only while trace is on; written at the end of
        /// RenderContents, or added as a control when an error is caught.
        /// </summary>
        private string dmp = "";
        private int aetrace = 9999;
        /// <summary>
        /// Static, so one value is shared by every instance in the application domain; MyEditor
        /// shows it when it is non-empty.
        /// </summary>
        public static string licenseInfo = "";

        /// <summary>
        /// Base for CSS, script and font resources; CreateChildControls switches it to the
        /// /_layouts/15/ path on farms with major version 15 or later.
        /// </summary>
        string imagePath = "/_layouts/images/EvneRix/";
        /// <summary>
        /// Semicolon-separated entries, each optionally prefixed with "!" and suffixed with
        /// ":colour", for example "London:red;Paris".
        /// </summary>
        string weatherLocation = "";
        /// <summary>
        /// "f" or "c"; it selects imperial or metric units in the request, is part of the cache key
        /// and is upper-cased into the temperature text.
        /// </summary>
        string degreeUnit = "f";
        /// <summary>
        /// Set only from the text after the colon in the "loc" query value; when non-empty it
        /// overrides each configured entry's colour.
        /// </summary>
        string colour = "";

        public enum TemperatureMeasureType
        {
            Celsius = 0,
            Fahrenheit
        }

        public enum SpeedMeasureType
        {
            Mph = 0,
            Kph
        }

        /// <summary>
        /// The chosen value's name is written as the DisplayType attribute of the Locations root,
        /// where the XSLT can branch on it.
        /// </summary>
        public enum LayoutType
        {
            Horizontal = 0,
            Vertical,
            SummaryHorizontal,
            SummaryVertical
        }

        /// <summary>
        /// Uses the same entry format as weatherLocation; the "loc" query value replaces it for the
        /// request.
        /// </summary>
        [WebDescription("Weather Location")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [Category("Weather")]
        [WebDisplayName("Weather Location")]
        public string WeatherLocation { get; set; }

        /// <summary>
        /// Copied into numDays; a "days" query value replaces it.
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Weather")]
        [WebDisplayName("Number of Days forecast (Max 5)")]
        [WebDescription("Number of Days forecast (Max 5)")]
        public int NumDays { get; set; }

        /// <summary>
        /// Zero, the unset default, is treated as 150 in RenderContents.
        /// </summary>
        [Category("Weather")]
        [WebDisplayName("Tile Width (px)")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDescription("Tile Width in pixels")]
        public int TileSize { get; set; }

        /// <summary>
        /// A positive "days" query value replaces this with one of the summary layouts.
        /// </summary>
        [WebDescription("Choose a layout")]
        [Category("Weather")]
        [WebBrowsable(true)]
        [WebDisplayName("Layout")]
        [Personalizable(PersonalizationScope.Shared)]
        public LayoutType Layout { get; set; }

        /// <summary>
        /// Celsius sets degreeUnit to "c"; otherwise it stays "f" unless the "celsius" query value
        /// is present.
        /// </summary>
        [Category("Weather")]
        [WebDisplayName("Temperature Display")]
        [WebDescription("Temperature Display")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        public TemperatureMeasureType WeatherTempType { get; set; }

        [WebBrowsable(true)]
        [Category("Weather")]
        [WebDescription("Speed Display")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebDisplayName("Speed Display")]
        public SpeedMeasureType WeatherSpeedType { get; set; }

        /// <summary>
        /// Returns a collection holding only MyEditor, with its ID derived from this part's ID so
        /// that each instance on a page gets a distinct editor ID.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList editorArray = new ArrayList();
            MyEditor editor = new MyEditor();
            editor.ID = this.ID + "_editorPart";
            editorArray.Add(editor);
            return new EditorPartCollection(editorArray);
        }

        /// <summary>
        /// One document per location entry, in entry order; CreateChildControls relies on that
        /// order to match index i to the i-th entry's colour.
        /// </summary>
        private List<XmlDocument> xmlList;

        private bool forceUpdate = false;

        /// <summary>
        /// For each entry, strips a ":colour" suffix and a leading "!" to get the city, then builds
        /// the cache key from the city and unit. For example, "London:red" with unit f gives
        /// "SolneNiaLondonf". A cached document is reused unless the Force query value is present;
        /// otherwise the document is fetched and cached. A failed request throws out of the loop,
        /// so no list is returned and the caller's catch handles it.
        /// </summary>
        List<XmlDocument> GetLocationXml()
        {
            List<System.Xml.XmlDocument> ret = new List<XmlDocument>();

            // Any non-empty Force value skips the cache read. Cache.Add leaves an existing entry
            // in place, so the freshly fetched document is used only for this request.
            forceUpdate = !(string.IsNullOrEmpty(this.Page.Request.QueryString["Force"]));

            string[] locs = weatherLocation.Split(';');
            foreach (string loc in locs)
            {
                
                string newloc = loc;
                int colInd = newloc.IndexOf(":");
                // Only a colon after the first character is treated as a colour separator.
                if (colInd > 0)
                {
                    newloc = newloc.Substring(0, colInd);
                }
                bool neg = newloc.StartsWith("!");
                if (neg)
                {
                    newloc = newloc.Substring(1);
                }
                // The unit is part of the key because metric and imperial responses carry
                // different temperature values.
                string cacheKey = "SolneNia" + newloc + degreeUnit;

                XmlDocument weatherXmlDocument = new XmlDocument();

                if (HttpRuntime.Cache[cacheKey] == null || forceUpdate)
                {
                    string tempUnit = "metric"; 
                    if (degreeUnit == "f")
                        tempUnit = "imperial";
                    // The base URL comes from the OpenWeatherMapUrl app setting, or the public
                    // endpoint when it is absent; mode=xml produces the "current/..." structure
                    // that RenderWeeksWeather queries.
                    string URL = (System.Web.Configuration.WebConfigurationManager.AppSettings["OpenWeatherMapUrl"] ?? "https://api.openweathermap.org") + "/data/2.5/weather?q=" + newloc + "&appid=YOUR_OPENWEATHERMAP_APP_ID&units=" + tempUnit +
                        "&lang=en&mode=xml"; 

                    if (trace) dmp += "<li>" + HttpUtility.HtmlEncode(URL);

                    HttpWebRequest objHTTP = (HttpWebRequest)WebRequest.Create(URL);
                    // GetResponse throws a WebException for non-success statuses; its message
                    // contains "(404)" for an unknown city, which CreateChildControls reports as
                    // "City not found!".
                    HttpWebResponse objHTTPResponse = (HttpWebResponse)objHTTP.GetResponse();
                    weatherXmlDocument.Load(objHTTPResponse.GetResponseStream());

                    if (trace) dmp += "<li>Cacheing:" + HttpUtility.HtmlEncode(cacheKey);

                    // Absolute 30-minute expiry with no sliding, so frequent page views do not
                    // keep stale data alive.
                    HttpRuntime.Cache.Add(cacheKey, weatherXmlDocument, null, DateTime.Now.AddMinutes(30), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                }
                else
                {
                    if (trace) dmp += "<li>Getting data from cache:" + HttpUtility.HtmlEncode(cacheKey);

                    weatherXmlDocument = (XmlDocument)HttpRuntime.Cache[cacheKey];
                }

                if (trace) dmp += "<textarea rows=12 cols=80 style='font:8pt Consolas'>" + HttpUtility.HtmlEncode(weatherXmlDocument.OuterXml) + "</textarea><br>";

                ret.Add(weatherXmlDocument);
            }
            return ret;
        }

        /// <summary>
        /// Returns the inner text of the first node that matches the XPath relative to node, or an
        /// empty string when nothing matches.
        /// </summary>
        private string RetrieveXmlNodeValue(XmlNode node, string value)
        {
            string returnValue = string.Empty;

            XmlNode obStatusNode = node.SelectSingleNode(value);

            if (obStatusNode != null)
            {
                returnValue = obStatusNode.InnerText;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the city name, condition number and temperature from an OpenWeatherMap
        /// current-weather document and adds one Location element to locations. Wind, condition
        /// text and min/max keep their initial values. If a queried element or attribute is
        /// missing, this throws, and the caller's catch shows the message.
        /// </summary>
        private void RenderWeeksWeather(XmlDocument weatherXmlDoc, string colour, XElement locations)
        {
            if (trace) dmp += "<li>RenderWeather";

            // An empty colour falls back to "blue", which covers entries written without a
            // ":colour" suffix.
            if (string.IsNullOrEmpty(colour))
            {
                colour = "blue";
            }

            XmlNodeList nodes = weatherXmlDoc.SelectNodes("current/city");

            string citystr = nodes[0].Attributes["name"].InnerText;

            // Code 999 maps to "cloud"; this value is replaced once the real condition number is
            // read.
            string weatherCode = ConvertWeatherCode(999, true);
            string windDir = String.Empty;
            string windSpeed = "0 mph";
            string currTemp = "0&deg;C";
            string tempMin = "";
            string tempMax = "";
            string currentCondition = "";

            nodes = weatherXmlDoc.SelectNodes("current/weather");
            string weatherNumber = nodes[0].Attributes["number"].InnerText;
            // For example, condition 801 becomes "cloud sun" and 502 becomes "showers"; a
            // non-numeric value throws FormatException.
            int conditionCode = int.Parse(weatherNumber);
            weatherCode = ConvertWeatherCode(conditionCode, true);

            //Current Temperature
            nodes = weatherXmlDoc.SelectNodes("current/temperature");
            currTemp = nodes[0].Attributes["value"].InnerText;
            // Parsed with the invariant culture because the feed uses '.' decimals. "12.6" rounds
            // to 13 and becomes "13&deg;F"; Math.Round's default to-even rule turns 12.5 into 12.
            double n = float.Parse(currTemp, CultureInfo.InvariantCulture);
            n = Math.Round(n, 0);
            currTemp = n.ToString() + "&deg;" + degreeUnit.ToUpper();
            // These element names are what Weather.xslt reads, so renaming one here needs a
            // matching change in the stylesheet.
            XElement loc = new XElement("Location",
                                   new XElement("Name", citystr),
                                   new XElement("Colour", colour.ToLower()),
                                   new XElement("WeatherCode", weatherCode),
                                   new XElement("CurrentCondition", currentCondition),
                                   new XElement("WindDirection", windDir),
                                   new XElement("WindSpeed", windSpeed),
                                   new XElement("CurrentTemp", currTemp),
                                   new XElement("CurrentMinTemp", tempMin),
                                   new XElement("CurrentMaxTemp", tempMax));
            locations.Add(loc);
        }

        /// <summary>
        /// Parses the XML string, loads and compiles the stylesheet on every call, and returns the
        /// transformed text. XsltSettings(true, true) enables the document() function and embedded
        /// script, and the resolver passes the process's default credentials when fetching external
        /// resources.
        /// </summary>
        public string ConvertXml(string xmlDoc, string xsltPath)
        {
            XmlUrlResolver resolver = new XmlUrlResolver();
            resolver.Credentials = CredentialCache.DefaultCredentials;
            XsltSettings settings = new XsltSettings(true, true);
            XPathDocument doc = new XPathDocument(new StringReader(xmlDoc));
            XslCompiledTransform trans = new XslCompiledTransform();
            trans.Load(xsltPath, settings, resolver);
            StringWriter sw = new StringWriter();
            trans.Transform(doc, null, sw);

            return sw.ToString();
        }

        /// <summary>
        /// Characters that could end a CSS declaration or rule, open a tag, or break out of quotes;
        /// CssUrlChars adds parentheses and space for values placed inside url(...).
        /// </summary>
        private const string CssValueChars = "<>{};\"'\\";
        private const string CssUrlChars = "<>{};\"'\\() ";

        /// <summary>
        /// Replaces control characters, DEL and every character listed in special with a CSS hex
        /// escape followed by a space; for example ';' becomes "\3b ". Null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string CssEscape(string value, string special)
        {
            if (string.IsNullOrEmpty(value)) return value;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 0x20 || c == 0x7f || special.IndexOf(c) >= 0)
                    sb.Append('\\').Append(((int)c).ToString("x", CultureInfo.InvariantCulture)).Append(' ');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps an OpenWeatherMap condition number to icon class names by range: below 300
        /// lightning, 300–499 rain, 5xx showers, 6xx snow, 7xx fog, 800 sun, 801 "cloud sun", and
        /// anything above 801 "cloud". For example, 804 and 999 both give "cloud".
        /// </summary>
        private static string ConvertWeatherCode(int code, bool manageDayNight)
        {
            string ret;

            if (code < 300)
                ret = "lightning";
            else if (code < 500)
                ret = "rain";
            else if (code < 600)
                ret = "showers";
            else if (code < 700)
                ret = "snow";
            else if (code < 800)
                ret = "fog";
            else if (code == 800)
                ret = "sun";
            else if (code == 801)
                ret = "cloud sun";
            else
                ret = "cloud";
            return ret;
        }

        /// <summary>
        /// Major build version of the local farm; 15 and 16 also select the hive folder used to
        /// find Weather.xslt.
        /// </summary>
        int SPVersion;
        int numDays = 0;
        /// <summary>
        /// Turned on by any "aetrace" query value.
        /// </summary>
        bool trace = false;
        /// <summary>
        /// Set in CreateChildControls; RenderContents checks it so a disabled part writes nothing.
        /// </summary>
        bool isDisabled = false;
        /// <summary>
        /// Registration keys keep each include to one script tag per page, even when several
        /// instances are on it.
        /// </summary>
        const string JsjQueryIncludeScriptKey = "jQueryIncludeScript";
        const string JsIncludeScriptKey = "jsWeatherIncludeScript";
        /// <summary>
        /// Placeholders are the script language, the root web URL, and the resource path.
        /// </summary>
        const string IncludeScriptFormat = "<script language=\"{0}\" src=\"{1}{2}\"></script>";

        /// <summary>
        /// True when the location comes from the "loc" query value; RenderContents then writes the
        /// colour and background CSS.
        /// </summary>
        Boolean isEmbedded = false;

        /// <summary>
        /// Resolves settings from properties and query values, registers resources, builds the
        /// Locations XML and adds the transformed HTML as a literal control. Any failure after the
        /// location is known becomes a message control rather than an exception.
        /// </summary>
        protected override void CreateChildControls()
        {
            
            // Either AEdisabled=1 or a title ending in "/disabled" stops all work before any
            // registration or fetch.
            if (Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled"))
            {
                isDisabled = true;
            }

            if (isDisabled) return;

            if (HttpContext.Current.Request.QueryString["aetrace"] != null)
            {
                // A non-numeric aetrace value throws FormatException here, before the try block
                // below.
                aetrace = int.Parse(HttpContext.Current.Request.QueryString["aetrace"]);
                trace = true;
            }

            SPVersion = SPFarm.Local.BuildVersion.Major;
            if (trace) dmp += "<li>SP Version=" + SPVersion;
            if (SPVersion >= 15)
            {
                imagePath = "/_layouts/15/images/EvneRix/";
            };

            CssRegistration.Register(imagePath+"climacons-font.css");

            ClientScriptManager cs = Page.ClientScript;
            if (!cs.IsClientScriptBlockRegistered(JsjQueryIncludeScriptKey))
            {
                string path = imagePath + "jquery.latest.js";

                var rootUrl = SPContext.Current.Site.RootWeb.Url;

                // The root web URL is put in front of the path, so the include points at the site
                // collection root on any subsite.
                string scriptBlock = string.Format(IncludeScriptFormat, "javascript", rootUrl, path);
                cs.RegisterClientScriptBlock(this.GetType(), JsjQueryIncludeScriptKey, scriptBlock);
            }
            if (!cs.IsClientScriptBlockRegistered(JsIncludeScriptKey))
            {
                string path = imagePath + "Weather.js";

                var rootUrl = SPContext.Current.Site.RootWeb.Url;

                string scriptBlock = string.Format(IncludeScriptFormat, "javascript", rootUrl, path);
                cs.RegisterClientScriptBlock(this.GetType(), JsIncludeScriptKey, scriptBlock);
            }

            if (WeatherTempType.ToString() == "Celsius") degreeUnit = "c";

            string unitChange = HttpContext.Current.Request.QueryString["celsius"];

            // Any non-empty "celsius" value forces Celsius; no query value forces Fahrenheit.
            if (!string.IsNullOrEmpty(unitChange)) degreeUnit = "c";

            LayoutType mlayout = Layout;
            numDays = NumDays;

            string qsDays = HttpContext.Current.Request.QueryString["days"];

            // A positive "days" value switches to SummaryVertical, or to SummaryHorizontal when
            // layout=h; zero or a negative value keeps the configured layout.
            if (!string.IsNullOrEmpty(qsDays))
            {
                numDays = int.Parse(qsDays);
                if (numDays > 0)
                {
                    mlayout = LayoutType.SummaryVertical;
                    if (HttpContext.Current.Request.QueryString["layout"] == "h")
                    {
                        mlayout = LayoutType.SummaryHorizontal;
                    }
                }
            }

            if (trace) dmp += "<li>Layout=" + mlayout;

            weatherLocation = WeatherLocation;

            string qsLoc = HttpContext.Current.Request.QueryString["loc"];
            if (!string.IsNullOrEmpty(qsLoc))
            {
                // A query location replaces the configured one. In "Paris:white" the colour is
                // "white", which selects WeatherWhite.css; any other colour selects Weather.css.
                weatherLocation = qsLoc;
                int colInd = weatherLocation.IndexOf(":");
                if (colInd > 0)
                {
                    colour = weatherLocation.Substring(colInd+1);
                    if (colour == "white")
                    {
                        CssRegistration.Register(imagePath + "WeatherWhite.css");
                    }
                    else
                    {
                        CssRegistration.Register(imagePath + "Weather.css");
                    }
                }
                isEmbedded = true;
            }
            else
                CssRegistration.Register(imagePath + "Weather.css");

            if (trace) dmp += "<li>Location=" + HttpUtility.HtmlEncode(weatherLocation) + "<li>Color=" + HttpUtility.HtmlEncode(colour);

            if (!string.IsNullOrEmpty(weatherLocation))
            {

                try
                {

                    XElement locations = new XElement("Locations");

                    locations.SetAttributeValue("DisplayType", mlayout);

                    xmlList = GetLocationXml();
                    for (int i = 0; i < xmlList.Count; i++)
                    {
                        XmlDocument weatherXml = xmlList[i];

                        // With no query colour, the colour is taken from the i-th configured entry
                        // after its colon. An entry with no colon makes the index lookup throw;
                        // the throw is swallowed, leaving an empty colour that RenderWeeksWeather
                        // turns into blue.
                        string locColour = colour;
                        try
                        {
                            if (string.IsNullOrEmpty(colour))
                                locColour = weatherLocation.Split(';')[i].Split(':')[1];
                        }
                        catch { }

                        RenderWeeksWeather(weatherXml, locColour, locations);
                    }

                    // Swaps "\14" for the farm's hive number, then removes "\layouts" from the
                    // mapped path before appending images\EvneRix\Weather.xslt. Both Replace calls
                    // are case-sensitive.
                    string layoutsPath = HttpContext.Current.Server.MapPath("~\\_layouts");

                    if (SPVersion == 15)
                    {
                        layoutsPath = layoutsPath.Replace("\\14", "\\15");
                    }
                    else if (SPVersion == 16)
                    {
                        layoutsPath = layoutsPath.Replace("\\14", "\\16");
                    }

                    layoutsPath = layoutsPath.Replace("\\layouts", "");

                    string html = ConvertXml(locations.ToString(), layoutsPath + "\\images\\EvneRix\\Weather.xslt");

                    this.Controls.Add(new LiteralControl(html));
                }
                catch (Exception e)
                {
                    // A 404 from the weather request shows "City not found!"; any other error
                    // shows its message, and with trace on the stack trace and trace log are also
                    // added.
                    if (e.Message.Contains("(404)"))
                    {
                        this.Controls.Add(new LiteralControl("City not found!"));
                    }
                    else
                    {
                        this.Controls.Add(new LiteralControl("An Error occurred.  " + e.Message));
                    }
                    if (trace)
                    {
                        this.Controls.Add(new LiteralControl(e.StackTrace));
                        this.Controls.Add(new LiteralControl(dmp));
                    }
                }
            }
            else
            {
                // Shown when neither the property nor the "loc" query value gives a location.
                this.Controls.Add(new LiteralControl("Please configure the Weather web part"));
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Skips everything, including EnsureChildControls, when CreateChildControls has marked
            // the part disabled.
            if (isDisabled) return;
            EnsureChildControls();
            RenderChildren(writer);
            writer.Write(lit);

            Boolean dialog = !(HttpContext.Current.Request.QueryString["IsDlg"] == null);

            string qsTileSize = TileSize.ToString();

            // Turns an unset (zero) TileSize into the 150 pixel default before query overrides
            // apply.
            if (qsTileSize == "0") qsTileSize = "150";

            //Allow override from querystring:

            string qsSize = HttpContext.Current.Request.QueryString["size"];

            if (!string.IsNullOrEmpty(qsSize))
            {
                qsTileSize = qsSize;
            }

            // Height defaults to the width, so only "size" gives square tiles; "height" changes
            // the height alone.
            string tileheight = qsTileSize;
            string qsTileheight = HttpContext.Current.Request.QueryString["height"];

            if (!string.IsNullOrEmpty(qsTileheight))
            {
                tileheight = qsTileheight;
            }

            // Style is written only for a non-default size or an embedded tile. For example,
            // size=200 with no height gives ".location {width:200px;height:200px}".
            if (qsTileSize != "150" || isEmbedded)
            {

                // Query values go straight into a style element, so each one is escaped first.
                string cssTileSize = CssEscape(qsTileSize, CssValueChars);
                string cssTileHeight = CssEscape(tileheight, CssValueChars);
                string cssColour = CssEscape(colour, CssValueChars);

                writer.Write("<style>.location {width:" + cssTileSize + "px;height:" + cssTileHeight + "px} " +
                            ".rb-today {width:" + cssTileSize + "px;height:" + cssTileSize + "px}");

                if (isEmbedded)
                {
                    string tileBackground = "background:" + cssColour + " !important";
                    string todayBackground = cssColour;

                    string bgimage = HttpContext.Current.Request.QueryString["bgc"];

                    if (!string.IsNullOrEmpty(bgimage))
                    {
                        // A "bgc" value may end with "/hue=N". For example, "img.png/hue=90" gives
                        // the image "img.png" and a hue-rotate(90deg) filter, which replaces the
                        // plain colour background.
                        if (bgimage.Contains("/hue="))
                        {
                            int ind = bgimage.IndexOf("/hue=");
                            string huestring = bgimage.Substring(ind + 5);
                            bgimage = bgimage.Substring(0, ind);
                            tileBackground = "-webkit-filter:sepia(1) hue-rotate(" + CssEscape(huestring, CssUrlChars) + "deg);";
                        }

                        tileBackground += "background-image:url(" + CssEscape(bgimage, CssUrlChars) + ")";
                        // With a background image, the today tile is transparent so the image
                        // shows through.
                        todayBackground = "transparent";
                    }

                    writer.Write(" #MetroWeatherForcast {height:" + cssTileHeight + "px !important} " +
                        "#AEWeatherTile {" + tileBackground + ";height:" + cssTileHeight + "px} " +
                        ".rb-today {background:" + todayBackground + " !important} " +
                        ".rb-day {background:" + cssColour + " !important}");
                }

                writer.Write("</style>");
            }

            // Only inside a dialog (any IsDlg value) with an "alt" value present; an empty alt
            // still sets the tooltip, but keeps the default cursor.
            if (dialog && (HttpContext.Current.Request.QueryString["alt"] != null))
            {
                string altstring = HttpContext.Current.Request.QueryString["alt"];
                string cursor = "default";
                if (!string.IsNullOrEmpty(altstring))
                {
                    cursor = "pointer";
                }

                string script = @"<script type='text/javascript'>
                          var tile = document.getElementById('AEWeatherTile');
                          tile.title = '[alt]';
                          tile.style.cursor = '[cursor]';  
                        </script>";
                // JavaScriptStringEncode escapes the alt text for the single-quoted literal in the
                // script.
                script = script.Replace("[alt]", HttpUtility.JavaScriptStringEncode(altstring));
                script = script.Replace("[cursor]", cursor);

                writer.Write(script);
            }

            // Trace output comes last, after the transformed HTML and styles, in a yellow list.
            if (trace) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");

        }
    }

    /// <summary>
    /// Editor part that renders only product information and, when set, licenseInfo. SyncChanges
    /// does nothing and ApplyChanges returns true without changing any property.
    /// </summary>
    public class MyEditor : EditorPart
    {
        override protected void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("AE Weather (Metro) Web Part<br>&copy; 2023 <a href='http://www.vendor.example/sharepoint' title='Example Software Sharepoint Homepage'>EXAMPLE SOFTWARE LTD</a>");
            writer.Write("<br><span style='color:gray'>Version 1.1.0</span>");
            writer.Write("&nbsp;<a href='http://www.vendor.example/apps/page.asp?Q=5741' target=_blank>(Details..)</a>");
            // licenseInfo is written as given when it is not an empty string.
            if (SolneNia.licenseInfo != "")
            {
                writer.Write("<br/>&nbsp;<font color=green>" + SolneNia.licenseInfo + "</font>");
            }
        }

        override public void SyncChanges()
        {
        }

        override public bool ApplyChanges()
        {
            return true;
        }
    }
}
