/*
 * Exercises WSWrapGen end to end: each test builds a generator over a fresh temporary output
 * folder, runs the retrieve, code, compile and AXL steps in order, and inspects what they leave
 * behind. The steps share the importer and the generated code held inside the generator, so each
 * step relies on the one before it. One test serves the WSDL from a local HTTP listener that
 * demands a basic login, and another checks the errors from a missing file and from a WSDL
 * stripped of its SOAP binding.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Elmerio.TD.Compiler.WSImport;
using Xunit;

namespace Elmerio.TD.Compiler.TDWS.Tests
{
    public class WSWrapGenTests
    {
        /// <summary>
        /// The file is read from the test output folder, and the asserts expect it to describe
        /// OrderService with GetOrder(int) returning Order, CountOrders(string), and an Order class
        /// with a Customer member.
        /// </summary>
        static readonly string Wsdl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Service.wsdl");

        // filled as frmWSWizard.InitializeGenerator fills it, into a fresh output folder
        static WSWrapGen NewGenerator(string wsdlPath, string userID = null, string userPwd = null)
        {
            // A random name under the temp path gives each generator its own folder, so one test's
            // Service.dll and Service.axl never overwrite another's.
            string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(output);
            WSWrapGen generator = new WSWrapGen();
            generator.WSDLPath = wsdlPath;
            generator.OutputPath = output;
            generator.AssemblyName = "Service.dll";
            generator.AXLName = "Service.axl";
            generator.TargetNamespace = "Orders_Interop";
            generator.ServerUserID = userID;
            generator.ServerUserPwd = userPwd;
            // This must come before RetrieveWSDL, which adds the read description to the importer
            // created here.
            generator.InitializeEnvironment();
            return generator;
        }

        // in the order of frmWSWizard.GenerateWrappers
        static void Generate(WSWrapGen generator)
        {
            generator.RetrieveWSDL();
            generator.GenerateWrapperCode();
            generator.GenerateWrapper();
            generator.GenerateAXL();
        }

        [Fact]
        public void GenerateBuildsTheProxyAssemblyAndTheAXL()
        {
            WSWrapGen generator = NewGenerator(Wsdl);
            Generate(generator);

            // Loading from the bytes, as GenerateAXL does, keeps the dll file itself unlocked.
            Assembly wrapper = Assembly.Load(File.ReadAllBytes(Path.Combine(generator.OutputPath, "Service.dll")));
            Type proxy = wrapper.GetType("Orders_Interop.OrderService", true);
            Assert.NotNull(proxy.GetMethod("GetOrder", new[] { typeof(int) }));
            Assert.NotNull(proxy.GetMethod("CountOrders", new[] { typeof(string) }));

            XElement axl = XElement.Load(Path.Combine(generator.OutputPath, "Service.axl"));
            Assert.Equal("Service.dll", (string)axl.Attribute("assembly"));
            Assert.Equal("Orders_Interop", (string)axl.Attribute("namespace"));
            // Single fails if OrderService is listed twice or not at all, while First below
            // tolerates several functions of the same name.
            XElement service = axl.Elements("class").Single(c => (string)c.Attribute("name") == "OrderService");
            XElement getOrder = service.Elements("function").First(f => (string)f.Attribute("name") == "GetOrder");
            // The returns attribute holds the FullName of the generated type, so it carries the
            // target namespace.
            Assert.Equal("Orders_Interop.Order", (string)getOrder.Attribute("returns"));
            Assert.Equal("System.Int32", (string)getOrder.Element("parameter").Attribute("type"));
            XElement countOrders = service.Elements("function").First(f => (string)f.Attribute("name") == "CountOrders");
            Assert.Equal("System.String", (string)countOrders.Element("parameter").Attribute("type"));
            XElement order = axl.Elements("class").Single(c => (string)c.Attribute("name") == "Order");
            Assert.Contains(order.Elements("property"), p => (string)p.Attribute("name") == "Customer");
        }

        [Fact]
        public void RetrieveWSDLFromAnHttpUrlBehindABasicLogin()
        {
            // Binding to port 0 lets the system pick a free port, which Stop releases so the
            // HttpListener prefix can use it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // The expected header is the Basic scheme with the base64 of the user and password
            // that NewGenerator receives below.
            string login = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret"));
            Thread serving = new Thread(() =>
            {
                // Closing the listener makes GetContext throw, and these catches end the loop
                // quietly.
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        // A request without the matching header gets 401 with a Basic challenge,
                        // which lets WebClient answer with its NetworkCredential on the next
                        // request.
                        if (context.Request.Headers["Authorization"] == login)
                        {
                            byte[] wsdl = File.ReadAllBytes(Wsdl);
                            context.Response.OutputStream.Write(wsdl, 0, wsdl.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"wsdl\"");
                        }
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
            // As a background thread it cannot keep the test process alive.
            serving.IsBackground = true;
            serving.Start();

            try
            {
                string url = "http://127.0.0.1:" + port + "/Service.asmx?WSDL";
                WSWrapGen generator = NewGenerator(url, "user", "secret");
                Generate(generator);
                Assert.True(File.Exists(Path.Combine(generator.OutputPath, "Service.dll")));
                Assert.True(File.Exists(Path.Combine(generator.OutputPath, "Service.axl")));

                // Without a user ID RetrieveWSDL sets no credentials, so the 401 reaches the
                // caller as a WebException.
                Assert.Throws<WebException>(() => NewGenerator(url).RetrieveWSDL());
            }
            finally
            {
                // Closing the server here also ends the serving thread when an assertion fails.
                server.Close();
            }
        }

        [Fact]
        public void FailingStepsThrowWithTheirMessage()
        {
            // A path to a file that does not exist fails inside OpenRead; only some exception is
            // asserted.
            Assert.ThrowsAny<Exception>(() => NewGenerator(Wsdl + ".missing").RetrieveWSDL());

            string noSoap = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wsdl");
            // Singleline lets the dot span line breaks and the greedy match runs to the last
            // service end tag, removing the bindings and the service but keeping the messages and
            // port types.
            File.WriteAllText(noSoap, Regex.Replace(File.ReadAllText(Wsdl), "<wsdl:binding.*</wsdl:service>", "", RegexOptions.Singleline));
            WSWrapGen generator = NewGenerator(noSoap);
            // Reading the stripped WSDL still succeeds; the failure only appears once Import finds
            // nothing to generate.
            generator.RetrieveWSDL();
            Exception error = Assert.ThrowsAny<Exception>(() => generator.GenerateWrapperCode());
            Assert.Contains("No code was generated", error.Message);
        }
    }
}
