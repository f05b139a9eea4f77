using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace SyteRio.App {
    // Activates a key with the licence server: POST <server>/v1/licenses/activate with the key
    // and this PC's code as the instance name. The server is named by the LicenseServer setting
    // of Iris.exe.config. An activation counts only when the server says activated and the
    // key belongs to this product (Brand.LemonProductId; zero means no product is configured,
    // so nothing matches).
    public static class LicenseClient {
        public static bool Activate(string key, out string msg) {
            string server = ConfigurationManager.AppSettings["LicenseServer"];
            if (string.IsNullOrEmpty(server)) { msg = "no licence server is set."; return false; }
            string reply;
            try {
                using (var web = new WebClient()) {
                    web.Headers[HttpRequestHeader.Accept] = "application/json";
                    byte[] body = web.UploadValues(server.TrimEnd('/') + "/v1/licenses/activate",
                        new NameValueCollection { { "license_key", OfflineKey.Tidy(key) }, { "instance_name", PcId.Code } });
                    reply = Encoding.UTF8.GetString(body);
                }
            } catch (WebException ex) {
                // Refusals come back as 4xx with the same JSON body.
                if (ex.Response == null) { msg = "the licence server can't be reached (" + ex.Message + ")."; return false; }
                using (var r = new System.IO.StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8)) reply = r.ReadToEnd();
            }
            Dictionary<string, object> m;
            try { m = new JavaScriptSerializer().DeserializeObject(reply) as Dictionary<string, object>; } catch { m = null; }
            if (m == null) { msg = "the licence server's answer can't be read."; return false; }
            object activated, error, meta, product = null;
            m.TryGetValue("error", out error);
            if (!m.TryGetValue("activated", out activated) || !(activated is bool) || !(bool)activated) {
                msg = error as string ?? "the licence server refused the key.";
                return false;
            }
            if (m.TryGetValue("meta", out meta) && meta is Dictionary<string, object>) ((Dictionary<string, object>)meta).TryGetValue("product_id", out product);
            if (Brand.LemonProductId == 0 || product == null || Convert.ToInt64(product) != Brand.LemonProductId) {
                msg = "the key is not for this product.";
                return false;
            }
            License.Remember(key);
            msg = "Licence activated.";
            return true;
        }
    }
}
