/*
 * Classifies a document's text span through non-public Roslyn classification members that are
 * reached by reflection. GetClassifiedSpansAsync is the entry point. It builds an options object
 * with regex colorizing off, gets the document's semantic model, and passes both to
 * CallGetClassifiedSpansWithOptions. That method looks up a static non-public
 * Classifier.GetClassifiedSpans overload and invokes it. The MethodInfo it finds is kept in a
 * static field and reused on later calls. The options object stays typed as object throughout, and
 * its ColorizeRegexPatterns flag is written and read either through the property or through the
 * private field behind it.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Text;

#nullable disable
public static class ClassificationOptionsHelper
{
    /// <summary>
    /// Set on the first call to CallGetClassifiedSpansWithOptions that finds a match, using the
    /// runtime types of that call's solutionServices and classificationOptions. Later calls reuse
    /// it as is and don't repeat the lookup.
    /// </summary>
    private static MethodInfo methodGetClassifiedSpansWithOptions;

    /// <summary>
    /// Returns the model the document already holds when TryGetSemanticModel succeeds, which skips
    /// the async computation. Otherwise it computes the model and throws InvalidOperationException
    /// when the document yields null.
    /// </summary>
    public static async ValueTask<SemanticModel> GetRequiredSemanticModelAsync(this Document document, CancellationToken cancellationToken)
    {
        if (document.TryGetSemanticModel(out SemanticModel semanticModel))
            return semanticModel;
        var result = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
        return result ?? throw new InvalidOperationException($"SyntaxTree is required to accomplish the task but is not supported by document {document.Name}");
    }

    /// <summary>
    /// Looks up the overload by its exact parameter list, built from the runtime types of
    /// solutionServices and classificationOptions plus four fixed types. Because GetType is called
    /// on both objects during the lookup, neither may be null while the lookup runs.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<ClassifiedSpan> CallGetClassifiedSpansWithOptions(
        object solutionServices,
        Project project,
        SemanticModel semanticModel, TextSpan textSpan,
        object classificationOptions,
        CancellationToken cancellationToken = default)
    {
        if (methodGetClassifiedSpansWithOptions == null)
        {
            var t = typeof(Classifier);
            System.Type[] parameterTypes = new System.Type[] {
                solutionServices.GetType(),
                typeof(Project),
                typeof(SemanticModel),
                typeof(TextSpan),
                classificationOptions.GetType(),
                typeof(CancellationToken)
            };
            // GetMethod returns null when no overload has exactly these parameter types. The field
            // then stays null, the exception below is thrown, and the next call repeats the
            // lookup.
            methodGetClassifiedSpansWithOptions = t.GetMethod("GetClassifiedSpans",
                BindingFlags.Static | BindingFlags.NonPublic, null, parameterTypes, null);
        }

        if (methodGetClassifiedSpansWithOptions == null)
            throw new InvalidOperationException("GetClassifiedSpans method not found");

        // The argument order must match parameterTypes above. Invoke wraps any exception thrown by
        // the target method in a TargetInvocationException.
        var args = new object[] { solutionServices, project, semanticModel, textSpan, classificationOptions, cancellationToken };
        return (System.Collections.Generic.IEnumerable<ClassifiedSpan>)
            methodGetClassifiedSpansWithOptions.Invoke(null, args);
    }

    public static async Task<System.Collections.Generic.IEnumerable<ClassifiedSpan>> GetClassifiedSpansAsync(
        Document document, TextSpan span, CancellationToken cancellationToken = default)
    {
        // Regex colorizing is always off on this path.
        var options = CreateClassificationOptions(false);
        var semanticModel = await document.GetRequiredSemanticModelAsync(cancellationToken).ConfigureAwait(false);
        return CallGetClassifiedSpansWithOptions(document.Project.Solution.Services,
            document.Project, semanticModel, span, options, cancellationToken);
    }

    /// <summary>
    /// Finds the ClassificationOptions type by full name in the assembly that holds Classifier and
    /// creates it with Activator, which needs a public parameterless constructor or a value type.
    /// The flag is then set through the property if it is writable, or else through the private
    /// field behind it. If neither exists, the flag keeps its default value.
    /// </summary>
    public static object CreateClassificationOptions(bool colorizeRegexPatterns)
    {
        var assembly = typeof(Classifier).Assembly;
        var t = assembly.GetType("Microsoft.CodeAnalysis.Classification.ClassificationOptions");
        // This guard is reached when the assembly has no type with that full name.
        if (t == null)
            throw new InvalidOperationException("Type not found");

        var classificationOptions = Activator.CreateInstance(t);
        var prop = t.GetProperty("ColorizeRegexPatterns");
        if (prop != null && prop.CanWrite)
        {
            prop.SetValue(classificationOptions, colorizeRegexPatterns);
        }
        else
        {
            var f = t.GetField("<ColorizeRegexPatterns>k__BackingField",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null)
                f.SetValue(classificationOptions, colorizeRegexPatterns);
        }

        return classificationOptions;
    }

    /// <summary>
    /// Reads the flag from the property first and from the backing field second. Throws
    /// InvalidOperationException when neither is found.
    /// </summary>
    public static bool GetColorizeRegexPatterns(object classificationOptions)
    {
        var t = classificationOptions.GetType();
        var prop = t.GetProperty("ColorizeRegexPatterns");
        if (prop != null)
            return (bool)prop.GetValue(classificationOptions);

        var f = t.GetField("<ColorizeRegexPatterns>k__BackingField",
            BindingFlags.NonPublic | BindingFlags.Instance);
        if (f != null)
            return (bool)f.GetValue(classificationOptions);

        throw new InvalidOperationException("Property not found");
    }
}
