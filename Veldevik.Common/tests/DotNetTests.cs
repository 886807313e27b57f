using System;
using System.IO;
using Veldevik.Common.DotNet;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class DotNetTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "veldevik-dotnet-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(root, true);

        private string File(string path, string text = "")
        {
            path = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void NuGetReferencesTakeBestVersionFrameworkAndDependencies()
        {
            File("pkg.a/1.0.0/lib/net45/Pkg.A.dll");
            var a45 = File("pkg.a/1.2.0/lib/net45/Pkg.A.dll");
            File("pkg.a/1.2.0/lib/netstandard2.0/Pkg.A.dll");
            var a80 = File("pkg.a/1.2.0/lib/net8.0/Pkg.A.dll");
            var aWin = File("pkg.a/1.2.0/lib/net8.0-windows7.0/Pkg.A.dll");
            File("pkg.a/1.2.0/pkg.a.nuspec", "<package xmlns='http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd'><metadata>" +
                "<dependencies><group targetFramework='.NETFramework4.5'><dependency id='Pkg.B' version='[1.0.0, )' /></group>" +
                "<group targetFramework='.NETStandard2.0' /></dependencies></metadata></package>");
            File("pkg.b/0.9.0/lib/net40/Pkg.B.dll");
            var b = File("pkg.b/1.1.0/lib/net40/Pkg.B.dll");
            File("pkg.b/2.0.0-beta/lib/net40/Pkg.B.dll");

            // Highest stable version, own framework family first, lowest dependency version in range.
            Assert.Equal(new[] { a45, b }, NuGetReferenceResolver.ResolveReferences("net48", false, false,
                new[] { "nuget:Pkg.A", "System.dll" }, root));
            Assert.Equal(new[] { a80 }, NuGetReferenceResolver.ResolveReferences("net8.0", false, false, new[] { "nuget:Pkg.A" }, root));
            Assert.Equal(new[] { aWin }, NuGetReferenceResolver.ResolveReferences("net8.0", true, false, new[] { "nuget:Pkg.A" }, root));
            Assert.Equal(new[] { Path.Combine(root, "pkg.a/1.0.0/lib/net45/Pkg.A.dll") },
                NuGetReferenceResolver.ResolveReferences("net48", false, false, new[] { "nuget: Pkg.A, 1.0.0" }, root));
            Assert.Empty(NuGetReferenceResolver.ResolveReferences("net48", false, false, new[] { "nuget:Pkg.A/3.0.0" }, root));
        }

        [Fact]
        public void AssemblyReferencesResolveNamesFacadesAndRelativePaths()
        {
            var a = File("ref/A.dll");
            var b = File("ref/Facades/B.dll");
            var c = File("scripts/sub/C.dll");
            var resolver = new AssemblyReferenceResolver(new[] { Path.Combine(root, "ref") }, null, root);

            Assert.Equal(a, resolver.ResolveAssemblyName("A, Version=1.0.0.0, Culture=neutral", null, null, false));
            Assert.Equal(b, resolver.ResolveAssemblyName("B", null, null, false));
            Assert.Equal(c, resolver.ResolveReference("sub/C.dll", Path.Combine(root, "scripts", "main.csx"), false, null));
            Assert.Null(resolver.ResolveReference("sub/C.dll", null, false, null));
            Assert.Null(resolver.ResolveAssemblyName("xunit.core", null, null, false));
            Assert.Equal(typeof(FactAttribute).Assembly.Location, resolver.ResolveReference("xunit.core", null, true, null));
        }
    }
}
