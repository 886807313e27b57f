/*
 * Decides whether a code action may be offered, judged by the action's runtime type name. A null
 * action and two named action types are refused. GenerateTypeCodeAction, outside all-documents
 * mode, is accepted only when its private _inNewFile field holds false. Every other action,
 * including one whose field is missing or isn't a bool, is accepted.
 */
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    internal static class CodeActionExtensions
    {
        public static bool CanBeApplied(
            this CodeAction? codeAction,
            Document? document,
            bool allDocuments)
        {
            if (codeAction == null)
                return false;
            var t = codeAction!.GetType();
            if (t.Name == "GenerateTypeCodeActionWithOption")
            {
                // This action causes an error if it's applied here
                return false;
            }

            if (t.Name == "ChangeSignatureCodeAction")
            {
                // This action causes an error if it's applied here
                return false;
            }

            // When allDocuments is true, this type falls through to the final return and is
            // accepted.
            if (t.Name == "GenerateTypeCodeAction" && !allDocuments)
            {
                var f = t.GetField("_inNewFile", BindingFlags.Instance | BindingFlags.NonPublic);
                if (f != null)
                {
                    var v = f.GetValue(codeAction);
                    if(v is bool b)
                        return b == false;
                }
            }

            return true;
        }
    }
}
