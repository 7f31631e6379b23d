/*
 * Writes four test pages into example, runs example/start under bash with HTTP on 8181 and FastCGI
 * on 9191, and waits until the site root answers with success, giving up after five minutes or
 * when the script exits. As the tests' class fixture it is built once and shared by them, and
 * Dispose kills the script and deletes the pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace EvneRix.Tests
{
    // Starts the example site with example/start, and writes the pages of the parts that the tests configure otherwise.
    public sealed class ExampleSite : IDisposable
    {
        /// <summary>
        /// Five levels up from the test binaries' folder; under
        /// tests/EvneRix.Tests/bin/&lt;configuration&gt;/&lt;framework&gt;/ that is the folder
        /// holding example.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        /// <summary>
        /// Each entry is a file name and the attribute text pasted into the part's tag; the empty
        /// entry leaves the part unconfigured.
        /// </summary>
        static readonly string[][] Pages =
        {
            new[] { "TestCelsiusVertical.aspx", "WeatherLocation=\"Rome\" WeatherTempType=\"Celsius\" Layout=\"Vertical\"" },
            new[] { "TestDisabled.aspx", "Title=\"Weather/disabled\" WeatherLocation=\"Rome\"" },
            new[] { "TestEmptyLocation.aspx", "WeatherLocation=\"London;\"" },
            new[] { "TestUnconfigured.aspx", "" },
        };

        readonly Process start;
        readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8181/"), Timeout = TimeSpan.FromMinutes(2) };

        public ExampleSite()
        {
            foreach (string[] page in Pages)
            {
                // The page inherits HostPage, so the ?edit=1 pane and the ms-WPBody chrome apply,
                // and its server-side head is where CssRegistration adds stylesheet links; the
                // tests' Weather_ names come from the part's ID Weather.
                File.WriteAllText(Path.Combine(Root, "example", page[0]),
                    "<%@ Page Language=\"C#\" Inherits=\"HostPage\" %>\n<html><head runat=\"server\"></head><body><form runat=\"server\">" +
                    "<ev:SolneNia runat=\"server\" ID=\"Weather\" " + page[1] + " /></form></body></html>\n");
            }
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Root, "example", "start")) { RedirectStandardOutput = true };
            info.Environment["HTTP_PORT"] = "8181";
            info.Environment["FASTCGI_PORT"] = "9191";
            start = Process.Start(info);
            // Reading the redirected output and discarding it keeps the script from blocking on a
            // full pipe.
            start.OutputDataReceived += (sender, e) => { };
            start.BeginOutputReadLine();
            for (DateTime end = DateTime.Now.AddMinutes(5); !Serves(); Thread.Sleep(1000))
            {
                if (DateTime.Now > end || start.HasExited) throw new InvalidOperationException("example/start serves no page");
            }
        }

        bool Serves()
        {
            try
            {
                return http.GetAsync("").Result.IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        // The page's text; the part renders inside the page, so the page itself always answers 200.
        public string Get(string url)
        {
            return Text(http.GetAsync(url).Result);
        }

        // The page's text after posting its form.
        public string Post(string url, IDictionary<string, string> form)
        {
            return Text(http.PostAsync(url, new FormUrlEncodedContent(form)).Result);
        }

        static string Text(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            start.Kill(true);
            start.WaitForExit();
            foreach (string[] page in Pages) File.Delete(Path.Combine(Root, "example", page[0]));
        }
    }
}
