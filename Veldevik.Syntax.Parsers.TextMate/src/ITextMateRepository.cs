/*
 * Contract for a repository that fills a code completion request from the text, caret position and
 * a dictionary of tokens.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Syntax.Parsers.TextMate
{
    public interface ITextMateRepository
    {
        void CodeCompletion(
            CodeCompletionArgs e,
            string text,
            Point position,
            IDictionary<string, string> tokens);
    }
}
