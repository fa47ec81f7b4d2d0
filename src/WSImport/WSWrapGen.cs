using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services.Description;
using System.Xml;

namespace Elmerio.TD.Compiler.WSImport
{
    /// <summary>
    /// Generates a web service client proxy from a WSDL, compiles it into an assembly and writes
    /// the AXL symbol import for it. The steps run in the order the wizard calls them.
    /// </summary>
    public class WSWrapGen
    {
        public string WSDLPath { get; set; }
        public string OutputPath { get; set; }
        public string AssemblyName { get; set; }
        public string AXLName { get; set; }
        public string TargetNamespace { get; set; }
        public string ServerUserID { get; set; }
        public string ServerUserPwd { get; set; }

        private CodeDomProvider codeProvider;
        private ServiceDescriptionImporter importer;
        private string wrapperCode;

        /// <summary>
        /// readies the code provider and the importer that the later steps share
        /// </summary>
        public void InitializeEnvironment()
        {
            codeProvider = CodeDomProvider.CreateProvider("CSharp");
            importer = new ServiceDescriptionImporter();
            importer.ProtocolName = "Soap";
            importer.Style = ServiceDescriptionImportStyle.Client;
            //the complex types' members as properties, so that they stand in the AXL
            importer.CodeGenerationOptions |= System.Xml.Serialization.CodeGenerationOptions.GenerateProperties;
        }

        /// <summary>
        /// reads the wsdl from a file path or an http(s) url
        /// </summary>
        public void RetrieveWSDL()
        {
            using (WebClient client = new WebClient())
            {
                //the logins are passed only when a login id was given
                if (!string.IsNullOrEmpty(ServerUserID))
                {
                    client.Credentials = new NetworkCredential(ServerUserID, ServerUserPwd);
                }

                using (Stream wsdl = client.OpenRead(WSDLPath))
                {
                    importer.AddServiceDescription(ServiceDescription.Read(wsdl), null, null);
                }
            }
        }

        /// <summary>
        /// generates the c# client proxy code in the target namespace
        /// </summary>
        public void GenerateWrapperCode()
        {
            CodeCompileUnit unit = new CodeCompileUnit();
            CodeNamespace codeNamespace = new CodeNamespace(TargetNamespace);
            unit.Namespaces.Add(codeNamespace);

            ServiceDescriptionImportWarnings warnings = importer.Import(codeNamespace, unit);
            if ((warnings & ServiceDescriptionImportWarnings.NoCodeGenerated) != 0)
            {
                throw new Exception("No code was generated from the WSDL (" + warnings + ")");
            }

            using (StringWriter code = new StringWriter())
            {
                codeProvider.GenerateCodeFromCompileUnit(unit, code, new CodeGeneratorOptions());
                wrapperCode = code.ToString();
            }
        }

        /// <summary>
        /// compiles the proxy code into the assembly in the output folder
        /// </summary>
        public void GenerateWrapper()
        {
            CompilerParameters parameters = new CompilerParameters(
                new string[] { "System.dll", "System.Xml.dll", "System.Web.Services.dll" },
                Path.Combine(OutputPath, AssemblyName));
            CompilerResults results = codeProvider.CompileAssemblyFromSource(parameters, wrapperCode);

            if (results.Errors.HasErrors)
            {
                StringBuilder message = new StringBuilder("The wrapper did not compile:");
                foreach (CompilerError error in results.Errors)
                {
                    message.AppendLine().Append(error.ToString());
                }
                throw new Exception(message.ToString());
            }
        }

        /// <summary>
        /// writes the AXL symbol import: each public class of the built assembly with its own
        /// public functions and properties
        /// </summary>
        public void GenerateAXL()
        {
            //loaded from its bytes so the assembly file isn't locked
            Assembly wrapper = Assembly.Load(File.ReadAllBytes(Path.Combine(OutputPath, AssemblyName)));
            const BindingFlags own = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter axl = XmlWriter.Create(Path.Combine(OutputPath, AXLName), settings))
            {
                axl.WriteStartElement("axl");
                axl.WriteAttributeString("assembly", AssemblyName);
                axl.WriteAttributeString("namespace", TargetNamespace);

                foreach (Type type in wrapper.GetExportedTypes())
                {
                    if (!type.IsClass)
                    {
                        continue;
                    }
                    axl.WriteStartElement("class");
                    axl.WriteAttributeString("name", type.Name);

                    foreach (MethodInfo method in type.GetMethods(own))
                    {
                        //property accessors and event add/remove stand under their own members
                        if (method.IsSpecialName)
                        {
                            continue;
                        }
                        axl.WriteStartElement("function");
                        axl.WriteAttributeString("name", method.Name);
                        axl.WriteAttributeString("returns", method.ReturnType.FullName);
                        foreach (ParameterInfo parameter in method.GetParameters())
                        {
                            axl.WriteStartElement("parameter");
                            axl.WriteAttributeString("name", parameter.Name);
                            axl.WriteAttributeString("type", parameter.ParameterType.FullName);
                            axl.WriteEndElement();
                        }
                        axl.WriteEndElement();
                    }

                    foreach (PropertyInfo property in type.GetProperties(own))
                    {
                        axl.WriteStartElement("property");
                        axl.WriteAttributeString("name", property.Name);
                        axl.WriteAttributeString("type", property.PropertyType.FullName);
                        axl.WriteEndElement();
                    }
                    axl.WriteEndElement();
                }
                axl.WriteEndElement();
            }
        }
    }
}
