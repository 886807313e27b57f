/*
 * Holds the parts of one signature help entry and its parameters, and turns them into display text
 * and descriptions. Display parts are lists of SymbolDisplayPart or TaggedText objects;
 * ToDisplayString formats each through its ToDisplayString overload and joins the results,
 * skipping any other object. The item's display text uses only its prefix parts, minus a trailing
 * opening bracket. A parameter's uses its prefix, main and suffix parts in order. Descriptions are
 * rebuilt on every call, invoking the documentation factory, when set, with no cancellation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Represents an item of the popup window which appears when invoking a method or delegate. It shows information about the 
    /// parameters.
    /// </summary>
    public class SignatureHelpItem
    {
        public bool IsVariadic { get; internal set; }
        public IList PrefixDisplayParts { get; internal set; }
        public IList SuffixDisplayParts { get; internal set; }
        public IList SeparatorDisplayParts { get; internal set; }
        public IList<SignatureHelpParameter> Parameters { get; internal set; }
        public IList DescriptionParts { get; internal set; }
        public Func<CancellationToken, IEnumerable> DocumentationFactory { get; internal set; }

        public string ToDisplayString(bool useFormatting, Color[] colors)
        {
            string result = string.Empty;
            var displayParts = GetDisplayParts();

            if (displayParts != null)
            {
                foreach (var item in displayParts)
                {
                    string text = string.Empty;

                    if (item is Microsoft.CodeAnalysis.SymbolDisplayPart)
                        text = ((Microsoft.CodeAnalysis.SymbolDisplayPart)item).ToDisplayString(useFormatting, colors);
                    else if (item is Microsoft.CodeAnalysis.TaggedText)
                        text = ((Microsoft.CodeAnalysis.TaggedText)item).ToDisplayString(useFormatting, colors);
                    else
                        continue;

                    result = string.IsNullOrEmpty(result) ? text : result + text;
                }
            }

            return result;
        }

        /// <summary>
        /// Joins the string forms of DescriptionParts and then of whatever the documentation
        /// factory returns; with neither, the result is empty.
        /// </summary>
        public string GetDescription()
        {
            string result = string.Empty;
            var descriptionParts = GetDescriptionParts();

            if (descriptionParts != null)
            {
                foreach (var item in descriptionParts)
                    result = string.IsNullOrEmpty(result) ? item.ToString() : result + item.ToString();
            }
            return result;
        }

        //
        // Summary:
        //     Represents a parameter of the signature help item.
        public class SignatureHelpParameter
        {
            public string Name { get; internal set; }
            public Func<CancellationToken, IEnumerable> DocumentationFactory { get; internal set; }
            public IList PrefixDisplayParts { get; internal set; }
            public IList SuffixDisplayParts { get; internal set; }
            public IList DisplayParts { get; internal set; }
            public bool IsOptional { get; internal set; }
            public IList SelectedDisplayParts { get; internal set; }

            public string ToDisplayString(bool useFormatting, Color[] colors)
            {
                string result = string.Empty;
                var displayParts = GetDisplayParts();

                if (displayParts != null)
                {
                    foreach (var item in displayParts)
                    {
                        string text = string.Empty;

                        if (item is Microsoft.CodeAnalysis.SymbolDisplayPart)
                            text = ((Microsoft.CodeAnalysis.SymbolDisplayPart)item).ToDisplayString(useFormatting, colors);
                        else if (item is Microsoft.CodeAnalysis.TaggedText)
                            text = ((Microsoft.CodeAnalysis.TaggedText)item).ToDisplayString(useFormatting, colors);
                        else
                            continue;

                        result = string.IsNullOrEmpty(result) ? text : result + text;
                    }
                }

                return result;
            }

            /// <summary>
            /// Comes only from the documentation factory, so without one the description is empty.
            /// </summary>
            public string GetDescription()
            {
                string result = string.Empty;
                var descriptionParts = GetDescriptionParts();

                if (descriptionParts != null)
                {
                    foreach (var item in descriptionParts)
                        result = string.IsNullOrEmpty(result) ? item.ToString() : result + item.ToString();
                }
                return result;
            }

            /// <summary>
            /// Prefix, main and suffix parts are yielded lazily in that order; the lists are read
            /// only when ToDisplayString enumerates them.
            /// </summary>
            internal IEnumerable GetDisplayParts()
            {
                return SignatureHelpItem.Concat(SignatureHelpItem.Concat(PrefixDisplayParts, DisplayParts), SuffixDisplayParts);
            }

            internal IEnumerable GetDescriptionParts()
            {
                if (DocumentationFactory != null)
                    return DocumentationFactory(CancellationToken.None);

                return null;
            }
        }

        /// <summary>
        /// Lazy: neither sequence is read until the result is enumerated.
        /// </summary>
        private static IEnumerable Concat(IEnumerable first, IEnumerable second)
        {
            foreach (var item in first)
                yield return item;
            foreach (var item in second)
                yield return item;
        }

        /// <summary>
        /// Yields at most count items and stops without reading further; a count of 0 or less
        /// yields nothing.
        /// </summary>
        private static IEnumerable Take(IEnumerable source, int count)
        {
            if (count >= 1)
            {
                foreach (var item in source)
                {
                    yield return item;
                    if (--count == 0)
                        break;
                }
            }
        }

        /// <summary>
        /// When the last prefix part's string form is "(", "[" or "&lt;", all prefix parts except
        /// that one are returned. For example, prefix parts "Foo" and "(" give just "Foo", and an
        /// empty prefix gives an empty sequence.
        /// </summary>
        private IEnumerable GetDisplayParts()
        {
            string lastPartString = PrefixDisplayParts.Count > 0 ? PrefixDisplayParts[PrefixDisplayParts.Count - 1].ToString() : string.Empty;

            if (lastPartString == "(" ||
                lastPartString == "[" ||
                lastPartString == "<")
            {
                return Take(PrefixDisplayParts, PrefixDisplayParts.Count - 1);
            }

            return PrefixDisplayParts;
        }

        /// <summary>
        /// The factory, if set, is invoked on each call, and its output follows DescriptionParts.
        /// </summary>
        private IEnumerable GetDescriptionParts()
        {
            IEnumerable result = DescriptionParts;

            if (DocumentationFactory != null)
                result = Concat(result, DocumentationFactory(CancellationToken.None));

            return result;
        }
    }
}
