/*
 * Tells whether an export attribute's constructor arguments name a given language, using exact
 * string comparison. A string argument is compared directly. Any other argument whose value is
 * enumerable is checked item by item, whether the item is a plain string or a
 * CustomAttributeTypedArgument wrapping one. This handles both a single language argument and an
 * array of further languages. Returns false when nothing matches.
 */
using System.Collections;
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    internal static class CustomAttributesExtensions
    {
        public static bool IsSupportedLanguage(this CustomAttributeData attribute, string language)
        {
            foreach (var caa in attribute.ConstructorArguments)
            {
                if (caa.Value is string s)
                {
                    if (s == language)
                        return true;
                }
                else
                {
                    var en = caa.Value as IEnumerable;
                    if (en != null)
                    {
                        foreach (var oo in en)
                        {
                            s = oo as string;
                            if (s != null && s == language)
                                return true;

                            // Array arguments in CustomAttributeData come back as a collection of
                            // CustomAttributeTypedArgument, so the language string sits in each
                            // element's Value.
                            if (oo is CustomAttributeTypedArgument caa2)
                            {
                                s = caa2.Value as string;
                                if (s != null && s == language)
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
