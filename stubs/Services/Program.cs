// Small working replacement of the two outside services the scripts ask, loopback only: the
// translation service (TranslationModule: versions and all translations of a project) and the coupon
// server (the coupon SDK stand-in's POST /redeem). Both serve their own data files, translations.json
// and coupons.json. Beside them, a plain stand-in of the payment server (PaymentModule's POST to
// /mobile/) that answers every purchase as not paid. It listens on http://127.0.0.1:PORT/ (PORT from the first argument or
// GAME_SERVICES_PORT, default 5080); the player reaches it through the engine stand-in's host map,
// GAME_HOSTS=translation-service.example=127.0.0.1:5080,coupon-service.example=127.0.0.1:5080,payment.example=127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services
{
    public static class Program
    {
        private static JObject translations;
        private static Dictionary<string, Dictionary<string, double>> coupons;

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVICES_PORT");
            if (string.IsNullOrEmpty(port)) port = "5080";

            translations = ReadData("translations.json");
            coupons = ReadData("coupons.json")["codes"].ToObject<Dictionary<string, Dictionary<string, double>>>();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Services listening on http://127.0.0.1:" + port + "/ (translation project \"" +
                translations.Value<string>("apiKey") + "\", " + coupons.Count + " coupon codes)");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status;
                string body;
                try
                {
                    Answer(context.Request, out status, out body);
                }
                catch (Exception e)
                {
                    status = 500;
                    body = JsonConvert.SerializeObject(new { error = e.Message });
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // Dates stay the strings they are in the file.
        private static JObject ReadData(string name)
        {
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name));
            return JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static void Answer(HttpListenerRequest request, out int status, out string body)
        {
            string path = request.RawUrl.Split('?')[0];
            string[] parts = path.Trim('/').Split('/');
            for (int i = 0; i < parts.Length; i++) parts[i] = Uri.UnescapeDataString(parts[i]);

            if (request.HttpMethod == "POST" && path == "/redeem")
            {
                string form;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) form = reader.ReadToEnd();
                Redeem(HttpUtility.ParseQueryString(form), out status, out body);
                return;
            }
            if (request.HttpMethod == "POST" && path.StartsWith("/mobile/"))
            {
                status = 200;
                body = JsonConvert.SerializeObject(new { Result = "ERROR", ErrorCode = "NOT-PAID", Message = "not paid" });
                return;
            }
            if (request.HttpMethod == "GET" && parts.Length == 4 && parts[0] == "api" && parts[1] == "project" && parts[3] == "versions")
            {
                Versions(parts[2], out status, out body);
                return;
            }
            if (request.HttpMethod == "GET" && parts.Length == 5 && parts[0] == "api" && parts[1] == "project" && parts[2] == "all")
            {
                AllTranslations(parts[3], parts[4], out status, out body);
                return;
            }
            status = 404;
            body = JsonConvert.SerializeObject(new { error = "not found" });
        }

        // [{id, version, active, last_translation_modification}] of the known project.
        private static void Versions(string apiKey, out int status, out string body)
        {
            if (apiKey != translations.Value<string>("apiKey"))
            {
                status = 404;
                body = JsonConvert.SerializeObject(new { error = "unknown project" });
                return;
            }
            var list = new JArray();
            foreach (JObject version in translations["versions"])
            {
                var entry = (JObject)version.DeepClone();
                entry["last_translation_modification"] = translations["data"]["last_modified"].DeepClone();
                list.Add(entry);
            }
            status = 200;
            body = list.ToString(Formatting.None);
        }

        // "{version}${unixtime}": the client sends the time it was given by /versions, so the data is
        // sent unless that time is newer than the data's last_modified; then "[]" (nothing newer).
        private static void AllTranslations(string apiKey, string versionAndTime, out int status, out string body)
        {
            int cut = versionAndTime.IndexOf('$');
            string version = cut < 0 ? versionAndTime : versionAndTime.Substring(0, cut);
            long clientTime;
            if (cut < 0 || !long.TryParse(versionAndTime.Substring(cut + 1), out clientTime)) clientTime = 0;

            bool known = false;
            foreach (JObject entry in translations["versions"])
                if (entry.Value<string>("version") == version) known = true;
            if (apiKey != translations.Value<string>("apiKey") || !known)
            {
                status = 404;
                body = JsonConvert.SerializeObject(new { error = "unknown project or version" });
                return;
            }
            status = 200;
            body = clientTime > LastModifiedUnixTime() ? "[]" : translations["data"].ToString(Formatting.None);
        }

        // Computed as TranslationModule computes it from the same date string, so both agree.
        private static long LastModifiedUnixTime()
        {
            DateTime lastModified;
            DateTime.TryParse(translations["data"]["last_modified"].Value<string>("date"), out lastModified);
            return (int)(lastModified.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        // Form fields game, user, app, code; a known code answers its package, any other 404.
        private static void Redeem(System.Collections.Specialized.NameValueCollection form, out int status, out string body)
        {
            string code = form["code"] ?? "";
            Console.WriteLine("  redeem code \"" + code + "\" for game " + form["game"] + ", user " + form["user"] + ", app " + form["app"]);
            Dictionary<string, double> package;
            if (!coupons.TryGetValue(code, out package))
            {
                status = 404;
                body = JsonConvert.SerializeObject(new { error = "unknown coupon code" });
                return;
            }
            status = 200;
            body = JsonConvert.SerializeObject(package);
        }
    }
}
