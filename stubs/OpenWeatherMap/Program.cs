// Replaces the OpenWeatherMap service, which can't be reached here: its current-weather call
// GET /data/2.5/weather?q=&units=&mode=xml answers from cities.csv in the service's XML shape.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

string[][] cities = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "cities.csv"))
    .Skip(1).Where(line => line.Length > 0).Select(line => line.Split(',')).ToArray();
string port = args.Length > 0 ? args[0] : "8091";

HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("OpenWeatherMap replacement on http://127.0.0.1:" + port + "/");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    int status = 200;
    XElement body;
    string q = context.Request.QueryString["q"];
    if (context.Request.Url.AbsolutePath != "/data/2.5/weather")
    {
        status = 404;
        body = Error(404, "Internal error");
    }
    else if (string.IsNullOrEmpty(q))
    {
        status = 400;
        body = Error(400, "Nothing to geocode");
    }
    else
    {
        // Only the city name before the first comma is matched, so a country code the real service
        // would use to pick between same-named cities is ignored; the appid parameter, which the
        // real service requires and checks, is never read.
        string name = q.Split(',')[0].Trim();
        string[] city = cities.FirstOrDefault(c => string.Equals(c[0], name, StringComparison.OrdinalIgnoreCase));
        if (city == null)
        {
            status = 404;
            body = Error(404, "city not found");
        }
        else
        {
            double kelvin = double.Parse(city[3], CultureInfo.InvariantCulture);
            string units = context.Request.QueryString["units"];
            string unit = "kelvin";
            double value = kelvin;
            if (units == "metric")
            {
                unit = "celsius";
                value = kelvin - 273.15;
            }
            else if (units == "imperial")
            {
                unit = "fahrenheit";
                value = (kelvin - 273.15) * 9 / 5 + 32;
            }
            body = new XElement("current",
                new XElement("city", new XAttribute("id", city[2]), new XAttribute("name", city[0]),
                    new XElement("country", city[1])),
                new XElement("temperature", new XAttribute("value", value.ToString("0.##", CultureInfo.InvariantCulture)),
                    new XAttribute("unit", unit)),
                new XElement("weather", new XAttribute("number", city[4]), new XAttribute("value", city[5])));
        }
    }
    byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/xml; charset=utf-8";
    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    context.Response.Close();
}

static XElement Error(int code, string message)
{
    return new XElement("ClientError", new XElement("cod", code), new XElement("message", message));
}
