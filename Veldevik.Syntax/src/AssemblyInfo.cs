using System.Runtime.CompilerServices;

// SyntaxNode and SyntaxTree are internal: the Roslyn parsers' files name Microsoft.CodeAnalysis.SyntaxNode/SyntaxTree
// from inside Veldevik.Syntax.Parsers.Roslyn, where public ones of this assembly would win. The tests build trees directly.
[assembly: InternalsVisibleTo("Veldevik.Syntax.Tests")]
