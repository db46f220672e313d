// Stand-in for the RazorEngine library: only Razor.Parse(template, model) as the export calls it.
// System.Web.Razor (package Microsoft.AspNet.Razor) turns the template into a C# class deriving from
// TemplateBase<TModel>, CodeDom compiles it in memory and the class is run over the model.
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;

namespace RazorEngine
{
    /// <summary>
    /// Base class of a compiled template: Model holds the model, text is collected by Write and WriteLiteral.
    /// </summary>
    public abstract class TemplateBase<T>
    {
        private readonly StringBuilder _output = new StringBuilder();

        public T Model { get; set; }

        public abstract void Execute();

        public void Write(object value)
        {
            _output.Append(value);
        }

        public void WriteLiteral(string literal)
        {
            _output.Append(literal);
        }

        public string Render(T model)
        {
            Model = model;
            Execute();
            return _output.ToString();
        }
    }

    public static class Razor
    {
        /// <summary>
        /// Parses, compiles and runs the template over the model; a template that does not parse
        /// or compile throws with the parser's or compiler's messages.
        /// </summary>
        public static string Parse<T>(string razorTemplate, T model)
        {
            var provider = new CSharpCodeProvider();
            Type baseType = typeof(TemplateBase<>).MakeGenericType(typeof(T));

            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultBaseClass = provider.GetTypeOutput(new CodeTypeReference(baseType)),
                DefaultNamespace = "RazorEngine.Compiled",
                DefaultClassName = "Template",
                GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral"),
            };
            host.NamespaceImports.Add("System");
            host.NamespaceImports.Add("System.Linq");

            GeneratorResults generated;
            using (var reader = new StringReader(razorTemplate))
            {
                generated = new RazorTemplateEngine(host).GenerateCode(reader);
            }
            if (!generated.Success)
            {
                throw new InvalidOperationException("Razor template does not parse: " +
                    string.Join(Environment.NewLine, generated.ParserErrors.Select(e => e.ToString())));
            }

            var parameters = new CompilerParameters { GenerateInMemory = true };
            foreach (Assembly assembly in new[] { typeof(T).Assembly, baseType.Assembly, typeof(Enumerable).Assembly }
                .SelectMany(a => a.GetReferencedAssemblies().Select(Assembly.Load).Concat(new[] { a })))
            {
                if (!parameters.ReferencedAssemblies.Contains(assembly.Location))
                {
                    parameters.ReferencedAssemblies.Add(assembly.Location);
                }
            }

            CompilerResults compiled = provider.CompileAssemblyFromDom(parameters, generated.GeneratedCode);
            if (compiled.Errors.HasErrors)
            {
                throw new InvalidOperationException("Razor template does not compile: " + string.Join(Environment.NewLine,
                    compiled.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString())));
            }

            var template = (TemplateBase<T>)Activator.CreateInstance(compiled.CompiledAssembly.GetType("RazorEngine.Compiled.Template"));
            return template.Render(model);
        }
    }
}
