// Stand-in for the central RAMS web service, which is not part of this program and can't be had
// here. A small HTTP server on localhost that answers the five SOAP 1.1 operations the service's
// client calls (document/literal, wrapped, namespace http://tempuri.org/) from the request and its
// data folder:
//   UploadXmlDoc, UploadFullExceptionDoc, UploadExceptionXml store the posted document as
//     <data>/<operation>/<appID>/<docName> and answer an empty result (success);
//   DownloadConfig and DownloadBin answer the files in <data>/<appID>/config and <data>/<appID>/bin;
//   a request it cannot serve answers a soap:Fault.
// Called as a proxy (an absolute URL in the request line) it asks for Basic proxy credentials first;
// it listens for any host name on its port, so that a proxied ServiceURL such as
// http://rams.invalid/Service.asmx reaches it too.
// Usage: mono WebServiceStub.exe <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
    public static class WebServiceStub
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Tempuri = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Serving http://localhost:" + args[0] + "/Service.asmx from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataFolder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    Serve(context, dataFolder);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListenerContext context, string dataFolder)
        {
            var response = context.Response;
            string answer;
            if (context.Request.RawUrl.StartsWith("http") && context.Request.Headers["Proxy-Authorization"] == null)
            {
                response.StatusCode = 407;
                response.AddHeader("Proxy-Authenticate", "Basic realm=\"stub\"");
                response.Close();
                return;
            }
            try
            {
                string operation = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                if (!operation.StartsWith(Tempuri))
                    throw new InvalidOperationException("Unknown SOAPAction: " + operation);
                operation = operation.Substring(Tempuri.Length);
                var request = new XmlDocument();
                request.XmlResolver = null;
                request.Load(context.Request.InputStream);
                var ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", Soap);
                ns.AddNamespace("t", Tempuri);
                XmlNode call = request.SelectSingleNode("/soap:Envelope/soap:Body/t:" + operation, ns);
                if (call == null)
                    throw new InvalidOperationException("No " + operation + " element in the body");
                Func<string, string> arg = name => call.SelectSingleNode("t:" + name, ns)?.InnerText ?? "";
                switch (operation)
                {
                    case "UploadXmlDoc":
                    case "UploadFullExceptionDoc":
                    case "UploadExceptionXml":
                        XmlElement doc = call.SelectSingleNode("t:xmlDoc/*", ns) as XmlElement;
                        if (doc == null)
                            throw new InvalidOperationException("No xmlDoc");
                        string folder = Path.Combine(dataFolder, operation, Path.GetFileName(arg("appID")));
                        Directory.CreateDirectory(folder);
                        File.WriteAllText(Path.Combine(folder, Path.GetFileName(arg("docName"))), doc.OuterXml);
                        answer = "<" + operation + "Response xmlns=\"" + Tempuri + "\" />";
                        break;
                    case "DownloadConfig":
                    case "DownloadBin":
                        var files = new StringBuilder();
                        string source = Path.Combine(dataFolder, Path.GetFileName(arg("appID")), operation == "DownloadBin" ? "bin" : "config");
                        foreach (string file in Directory.GetFiles(source))
                        {
                            byte[] bytes = File.ReadAllBytes(file);
                            files.Append("<DownloadFile><FileName>" + System.Security.SecurityElement.Escape(Path.GetFileName(file)) + "</FileName><FileBinary>"
                                + Convert.ToBase64String(bytes) + "</FileBinary><Length>" + bytes.Length + "</Length></DownloadFile>");
                        }
                        answer = "<" + operation + "Response xmlns=\"" + Tempuri + "\"><" + operation + "Result>" + files
                            + "</" + operation + "Result></" + operation + "Response>";
                        break;
                    default:
                        throw new InvalidOperationException("Unknown operation: " + operation);
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                answer = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap
                + "\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
