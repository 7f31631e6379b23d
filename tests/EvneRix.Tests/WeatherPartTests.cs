/*
 * Checks the weather part end to end over HTTP: each test requests the example's default page or a
 * page written by ExampleSite, adds query switches such as celsius, days, loc, aetrace or edit,
 * and asserts on the markup the part renders. All tests share one running site, so the part's data
 * cache carries across them.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EvneRix.Tests
{
    // Each test opens the example site's pages as a user would and reads what the web part rendered.
    public class WeatherPartTests : IClassFixture<ExampleSite>
    {
        readonly ExampleSite site;

        public WeatherPartTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ConfiguredLocationsShowOneTileEachInTheConfiguredUnit()
        {
            string page = site.Get("");
            Assert.Equal(2, Regex.Matches(page, "class=\"location\"").Count);
            Assert.Matches("background:green\" id=\"AEWeatherTile\">\\s*<div class=\"rb-today\"><span class=\"climacon cloud sun\"></span><div class=\"name\">London</div>\\s*<div class=\"temp\">60&deg;F</div>", page);
            Assert.Matches("background:red\">\\s*<div class=\"rb-today\"><span class=\"climacon sun\"></span><div class=\"name\">Paris</div>\\s*<div class=\"temp\">68&deg;F</div>", page);
            // Whitespace is collapsed to single spaces so the .* pattern, which does not cross
            // newlines, can span the markup.
            Assert.Matches("climacon showers.*Rome.*28&deg;C", Regex.Replace(site.Get("TestCelsiusVertical.aspx"), "\\s+", " "));
            foreach (string file in new[] { "Weather.css", "climacons-font.css", "jquery.latest.js", "Weather.js" })
            {
                Assert.Contains("/_layouts/images/EvneRix/" + file + "\"", page);
                Assert.NotEmpty(site.Get("_layouts/images/EvneRix/" + file));
            }
        }

        [Fact]
        public void CelsiusSwitchTurnsFahrenheitToCelsius()
        {
            string page = site.Get("?celsius=1");
            // These are the default page's cities: (60 − 32) × 5/9 ≈ 15.6 shows as 16, and (68 −
            // 32) × 5/9 = 20.
            Assert.Contains("16&deg;C", page);
            Assert.Contains("20&deg;C", page);
            Assert.DoesNotContain("&deg;F", page);
        }

        [Fact]
        public void LayoutPropertyAndDaysSwitchReachTheMarkup()
        {
            Assert.Contains("id=\"MetroWeatherForcast\" class=\"Vertical\"", site.Get("TestCelsiusVertical.aspx"));
            Assert.Contains("class=\"SummaryVertical\"", site.Get("?days=3"));
            Assert.Contains("class=\"SummaryHorizontal\"", site.Get("?days=3&layout=h"));
        }

        [Fact]
        public void EmbeddedLocationGivesTheEscapedInlineStyle()
        {
            // Decoded, the switches are loc=Paris:re}d, size=1{0, height=9 and bgc=a(b)/hue=9;,
            // and each CSS-special character must come out as a hex escape plus a space: } as \7d,
            // { as \7b, ( and ) as \28 and \29, ; as \3b.
            string page = site.Get("?loc=Paris:re%7Dd&size=1%7B0&height=9&bgc=a(b)/hue=9%3B");
            Assert.Single(Regex.Matches(page, "class=\"location\""));
            Assert.Contains("<style>.location {width:1\\7b 0px;height:9px} .rb-today {width:1\\7b 0px;height:1\\7b 0px}" +
                " #MetroWeatherForcast {height:9px !important} #AEWeatherTile {-webkit-filter:sepia(1) hue-rotate(9\\3b deg);" +
                "background-image:url(a\\28 b\\29 );height:9px} .rb-today {background:transparent !important}" +
                " .rb-day {background:re\\7d d !important}</style>", page);
            Assert.Contains("/_layouts/images/EvneRix/Weather.css\"", page);
            // A white colour switches the stylesheet to WeatherWhite.css instead of adding it.
            string white = site.Get("?loc=London:white");
            Assert.Contains("/_layouts/images/EvneRix/WeatherWhite.css\"", white);
            Assert.DoesNotContain("/_layouts/images/EvneRix/Weather.css\"", white);
        }

        [Fact]
        public void DialogAltTextBecomesTheTileTooltip()
        {
            string page = site.Get("?IsDlg=1&alt=it%27s%20%22x%22%3C/script%3E");
            Assert.Contains("tile.title = 'it\\u0027s \\\"x\\\"\\u003c/script\\u003e';", page);
            Assert.Contains("tile.style.cursor = 'pointer';", page);
        }

        [Fact]
        public void TraceShowsFetchAndCache()
        {
            // The first request makes sure Oslo is cached whatever ran before, so the second must
            // be a cache hit with no Cacheing line.
            site.Get("?aetrace=1&loc=Oslo");
            string cached = site.Get("?aetrace=1&loc=Oslo");
            Assert.Contains("<li>Getting data from cache:SolneNiaOslof", cached);
            Assert.DoesNotContain("Cacheing:", cached);
            string forced = site.Get("?aetrace=1&loc=Oslo&Force=1");
            Assert.Contains("<li>http://127.0.0.1:8091/data/2.5/weather?q=Oslo&amp;appid=YOUR_OPENWEATHERMAP_APP_ID&amp;units=imperial", forced);
            Assert.Contains("<li>Cacheing:SolneNiaOslof", forced);
            Assert.Contains("<li>SP Version=14<li>Layout=Horizontal<li>Location=Oslo", forced);
        }

        [Fact]
        public void DisabledPartRendersNothing()
        {
            foreach (string url in new[] { "?AEdisabled=1", "TestDisabled.aspx" })
            {
                string page = site.Get(url);
                // An empty ms-WPBody div is the HostPage chrome around a part that wrote nothing.
                Assert.Contains("<div class=\"ms-WPBody\"></div>", page);
                Assert.DoesNotContain("EvneRix", page);
            }
        }

        [Fact]
        public void ErrorsAreShownInThePart()
        {
            Assert.Contains("City not found!", site.Get("?loc=Atlantis"));
            // Atlantis is missing from cities.csv, so the replacement answers 404; London; leaves
            // an empty location, for which it answers 400.
            Assert.Contains("An Error occurred.  The remote server returned an error: (400) Bad Request.", site.Get("TestEmptyLocation.aspx"));
            Assert.Contains("Please configure the Weather web part", site.Get("TestUnconfigured.aspx"));
        }

        [Fact]
        public void EditViewShowsTheAboutPanel()
        {
            string about = "<div id=\"Weather_editorPart\">\\s*AE Weather \\(Metro\\) Web Part<br>.*Version 1.1.0";
            string page = site.Get("?edit=1");
            Assert.Matches(about, page);
            // Apply posts the tool pane back with the page's hidden fields, as a browser sends the form.
            var form = Regex.Matches(page, "<input type=\"(?:hidden|submit)\" name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Weather_apply is the ToolPane's Apply button, so posting it runs ApplyChanges on the
            // editor parts before the page renders again.
            Assert.Contains("Weather_apply", form.Keys);
            Assert.Matches(about, site.Post("Default.aspx?edit=1", form));
        }
    }
}
