// Stand-in for the licence web service (SOAP 1.1, namespace http://solvatra.com/LicensingService/)
// that 008 LicensingHelperNew.LicenserService.LicenseService calls. It ALWAYS refuses: no licence,
// no licence key, no active trial, no licence list; creating, updating or deleting a licence gets a
// SOAP fault. Listens on 127.0.0.1 only, on the port given: mono LicenseServer.exe PORT.
// Prints one line per call ("<operation> <activationIdentity> refused").
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace LicenseServer
{
    internal static class Program
    {
        private static readonly XNamespace Ns = "http://solvatra.com/LicensingService/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono LicenseServer.exe PORT");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Licence service stand-in on http://127.0.0.1:{0}/ (refuses every request)", port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            XElement call = null;
            try
            {
                call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            }
            catch (Exception)
            {
                // Not a SOAP call: answered below with a fault.
            }

            string operation = call == null ? "(not SOAP)" : call.Name.LocalName;
            XElement answer;
            switch (call == null ? null : operation)
            {
                case "GetLicenseByActivationIdentity":
                case "CreateLicenseKey":
                    // No licence, no key: the result element is left out, which the client reads as null.
                    answer = new XElement(Ns + (operation + "Response"));
                    break;
                case "IsTrialActive":
                    answer = new XElement(Ns + "IsTrialActiveResponse", new XElement(Ns + "IsTrialActiveResult", false));
                    break;
                case "GetLicenses":
                    answer = new XElement(Ns + "GetLicensesResponse", new XElement(Ns + "GetLicensesResult"));
                    break;
                default:
                    context.Response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Client"),
                        new XElement("faultstring", "The licence service refuses " + operation));
                    break;
            }

            Console.WriteLine("{0} {1} refused", operation, call == null ? null : (string)call.Element(Ns + "activationIdentity"));
            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)));
            byte[] bytes = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
