using System.Drawing;
using Veldevik.Common;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp.Detail
{
    /// <summary>
    /// Converts between LSP positions, ranges, locations, folding ranges and diagnostics and the parser's types.
    /// LSP lines and characters are zero-based, as the parser's points (X = character, Y = line).
    /// </summary>
    public static class LspPrimitivesHelper
    {
        /// <summary>
        /// Converts an LSP position to a point.
        /// </summary>
        public static Point LspPositionToPoint(this Position value) => new(value.Character, value.Line);

        /// <summary>
        /// Converts a point to an LSP position.
        /// </summary>
        public static Position PointToLspPosition(this Point value) => new(value.Y, value.X);

        /// <summary>
        /// Converts an LSP range to a range.
        /// </summary>
        public static IRange LspRangeToRange(this OmniSharp.Extensions.LanguageServer.Protocol.Models.Range value)
            => new Common.Range(value.Start.LspPositionToPoint(), value.End.LspPositionToPoint());

        /// <summary>
        /// Converts a location, or the target of a location link, to a symbol location.
        /// </summary>
        public static SymbolLocation LspLocationToSymbolLocation(this LocationOrLocationLink value)
        {
            DocumentUri uri = value.IsLocation ? value.Location!.Uri : value.LocationLink!.TargetUri;
            Position start = value.IsLocation ? value.Location!.Range.Start : value.LocationLink!.TargetSelectionRange.Start;
            return new SymbolLocation { FileName = uri.GetFileSystemPath(), Line = start.Line, Column = start.Character };
        }

        /// <summary>
        /// Converts a location to a range of its file, with the text of its first line.
        /// </summary>
        public static IRange LspLocationToFileRange(this Location value, string lineText)
            => new FileRange(value.Range.Start.LspPositionToPoint(), value.Range.End.LspPositionToPoint(), value.Uri.GetFileSystemPath(), lineText);

        /// <summary>
        /// Converts a folding range to an outline range. A missing start or end character is the end of its line;
        /// extended ranges end at the end of their last line.
        /// </summary>
        public static IOutlineRange LspFoldingRangeToOutlineRange(this FoldingRange value, IStringList? lines, bool extended)
        {
            int LineLength(int line) => lines is not null && line >= 0 && line < lines.Count ? lines[line].Length : 0;
            int startLine = (int)value.StartLine;
            int endLine = (int)value.EndLine;
            var start = new Point((int?)value.StartCharacter ?? LineLength(startLine), startLine);
            var end = new Point(extended ? LineLength(endLine) : (int?)value.EndCharacter ?? LineLength(endLine), endLine);
            return new OutlineRange(start, end, 0, "...");
        }

        /// <summary>
        /// Converts a diagnostic code, a string or a number, to a string.
        /// </summary>
        public static string LspDiagnosticCodeToString(this DiagnosticCode value)
            => value.IsString ? value.String! : value.Long.ToString();

        /// <summary>
        /// Converts a diagnostic severity to a syntax error type.
        /// </summary>
        public static SyntaxErrorType LspSeverityToErrorType(this DiagnosticSeverity value)
        {
            switch (value)
            {
                case DiagnosticSeverity.Error:
                    return SyntaxErrorType.Error;
                case DiagnosticSeverity.Warning:
                    return SyntaxErrorType.Warning;
                case DiagnosticSeverity.Information:
                    return SyntaxErrorType.Info;
                default:
                    return SyntaxErrorType.Hidden;
            }
        }
    }
}
