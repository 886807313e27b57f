/*
 * Checks that a Roslyn solution object decides what parsed code binds to, by reading the error
 * codes a parser reports as the solution changes. Each test builds a solution and hands it to a
 * parser made by the C# or VB test helpers. After each change it calls Errors again. Registered
 * assemblies, code texts and files, projects, references, global namespaces, conditional symbols,
 * language version and script globals each add or remove expected codes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Roslyn.Tests
{
    public class RoslynSolutionTests
    {
        /// <summary>
        /// Forces a reparse so that solution changes made since the last parse are seen, then keeps
        /// only the codes of Error-type diagnostics; callers sort them when several are expected.
        /// </summary>
        private static List<string> Errors(RoslynParser parser)
        {
            parser.ForceReparseText();
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            return errors.Where(x => x.ErrorType == SyntaxErrorType.Error).Select(x => x.ErrorCode).ToList();
        }

        [Fact]
        public void ReferencesCodeProjectsAndOptionsChangeWhatCodeBindsTo()
        {
            var solution = new CsSolution();
            string file = Path.Combine(Path.GetTempPath(), "VeldevikFiled.cs");
            File.WriteAllText(file, "class Filed { }");
            var parser = CsParserTests.CreateParser(string.Join("\n",
                "class C",
                "{",
                "    System.Configuration.ConfigurationErrorsException a;",
                "    System.Transactions.Transaction b;",
                "    Helper c; Filed d; Other.O e; List<int> f;",
                "#if FOO",
                "    Missing g;",
                "#endif",
                "    void M(int? x) { x ??= 1; }",
                "}"), solution);
            // Helper, Filed, Other.O and List<int> do not bind yet (four CS0246), and the two
            // System types give CS0234 and CS1069; Missing g is skipped because FOO is not
            // defined.
            Assert.Equal(new[] { "CS0234", "CS0246", "CS0246", "CS0246", "CS0246", "CS1069" }, Errors(parser).OrderBy(x => x));

            Assert.True(solution.RegisterAssembly("System.Configuration"));
            Assert.True(solution.RegisterAssembly(solution.ResolveAssemblyName("System.Transactions")));
            // The test expects false for a nuget: name registered under a freshly created project
            // id.
            Assert.False(solution.RegisterAssembly("nuget:Newtonsoft.Json", ProjectId.CreateNewId()));
            solution.RegisterCodeText("helper.cs", "class Helper { }");
            solution.RegisterCodeFiles(new[] { file });
            var other = solution.AddProject("Other", null);
            solution.RegisterCodeText("other.cs", "namespace Other { public class O { } }", other);
            solution.RegisterProjectReferences(new[] { "Other" });
            solution.RegisterNamespaces(new[] { "System.Text" });
            solution.RegisterNamespaces(new[] { "System" }, other);
            solution.RegisterNamespaces(new[] { "System.Collections.Generic" });
            // List<int> now binds through the global import of System.Collections.Generic, and
            // Other.O through the reference to the Other project.
            Assert.Empty(Errors(parser));

            solution.Conditionals = new[] { "FOO" };
            solution.LanguageVersion = "7.3";
            // FOO brings Missing g into the code (CS0246), and version 7.3 rejects the ??=
            // operator (CS8370).
            Assert.Equal(new[] { "CS0246", "CS8370" }, Errors(parser).OrderBy(x => x));
            solution.Conditionals = new string[0];
            solution.LanguageVersion = string.Empty;

            Assert.True(solution.UnregisterAssembly("System.Configuration"));
            solution.UnregisterCode("helper.cs");
            solution.UnregisterCodeFiles(new[] { file });
            solution.UnregisterProjectReferences(new[] { "Other" });
            // System.Transactions stays registered and the namespaces stay imported, so only
            // CS0234 for the configuration type and CS0246 for Helper, Filed and Other.O come
            // back.
            Assert.Equal(new[] { "CS0234", "CS0246", "CS0246", "CS0246" }, Errors(parser).OrderBy(x => x));
        }

        [Fact]
        public void VisualBasicImportsAreGlobal()
        {
            var solution = new VbSolution();
            // Rnd comes from the project's default import of Microsoft.VisualBasic, which stays.
            var parser = VbParserTests.CreateParser("Class C\n    Dim b As StringBuilder\n    Dim r As Single = Rnd()\nEnd Class", solution);
            // StringBuilder stays unknown (BC30002) until System.Text is imported for the whole
            // project.
            Assert.Equal(new[] { "BC30002" }, Errors(parser));
            solution.RegisterNamespaces(new[] { "System.Text" });
            Assert.Empty(Errors(parser));
        }

        /// <summary>
        /// The script reads Answer as a global name from this type's public members.
        /// </summary>
        public class Globals
        {
            public int Answer = 42;
        }

        [Fact]
        public void ScriptsTakeGlobalsReferencesAndLoadedFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "VeldevikScripts");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "lib.csx"), "int Twice(int x) => x * 2;");
            var solution = new CsSolution(SourceCodeKind.Script, typeof(Globals)) { ScriptSearchPaths = new[] { dir } };
            var parser = CsParserTests.CreateParser(string.Join("\n",
                "#r \"System.Configuration\"",
                "#load \"lib.csx\"",
                "var v = Twice(Answer);",
                "System.Configuration.ConfigurationErrorsException m = null;",
                "System.Console.WriteLine(v);"), solution, Path.Combine(dir, "main.csx"));
            Assert.Empty(Errors(parser));
            parser.Strings = new StringList { Text = "Twice(Question);" };
            // Without the #load line Twice is unknown, and Question is not a member of Globals, so
            // each is reported as CS0103.
            Assert.Equal(new[] { "CS0103", "CS0103" }, Errors(parser));
        }
    }
}
