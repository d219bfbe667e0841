// Stand-in for ESRI ArcObjects (carto: annotation label expression engines, VBScript, JScript and
// Python). Compile-only so far: the engines report their name; parsing an expression or FindLabel
// code is not written yet. A feature handed to FindLabel is an ESRI.ArcGIS.Geodatabase.Feature
// (Datasets.cs), whose values are read with Value(field).
using System;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface IAnnotationExpressionEngine
    {
        string Name { get; }
        IAnnotationExpressionParser SetExpression(string objectName, string expression);
        IAnnotationExpressionParser SetCode(string code, string entryPoint);
    }

    public interface IAnnotationExpressionParser
    {
        string FindLabel(IFeature feature);
        void LastError(ref int line, ref int column, ref string description);
        int AttributeCount { get; }
        IIndexedString Attribute { get; }
    }

    /// <summary>The indexed property parser.Attribute[i].</summary>
    public interface IIndexedString { string this[int index] { get; } }

    public class AnnotationVBScriptEngine : IAnnotationExpressionEngine
    {
        public virtual string Name => "VBScript";
        public IAnnotationExpressionParser SetExpression(string objectName, string expression) => throw new NotSupportedException("stand-in: not yet");
        public IAnnotationExpressionParser SetCode(string code, string entryPoint) => throw new NotSupportedException("stand-in: not yet");
    }

    public class AnnotationJScriptEngine : IAnnotationExpressionEngine
    {
        public virtual string Name => "JScript";
        public IAnnotationExpressionParser SetExpression(string objectName, string expression) => throw new NotSupportedException("stand-in: not yet");
        public IAnnotationExpressionParser SetCode(string code, string entryPoint) => throw new NotSupportedException("stand-in: not yet");
    }

    public class AnnotationPythonEngine : IAnnotationExpressionEngine
    {
        public virtual string Name => "Python";
        public IAnnotationExpressionParser SetExpression(string objectName, string expression) => throw new NotSupportedException("stand-in: not yet");
        public IAnnotationExpressionParser SetCode(string code, string entryPoint) => throw new NotSupportedException("stand-in: not yet");
    }

    public class AnnotationVBScriptEngineClass : AnnotationVBScriptEngine { }
    public class AnnotationJScriptEngineClass : AnnotationJScriptEngine { }
    public class AnnotationPythonEngineClass : AnnotationPythonEngine { }

    internal static class AnnotationEngines
    {
        /// <summary>The engine of a stored engine name (VBScript, JScript or Python).</summary>
        internal static IAnnotationExpressionEngine ByName(string name)
        {
            switch ((name ?? "").Trim().ToLowerInvariant())
            {
                case "vbscript": return new AnnotationVBScriptEngine();
                case "jscript": return new AnnotationJScriptEngine();
                case "python": return new AnnotationPythonEngine();
                default: throw StoreError.Com("unknown label expression engine '" + name + "'");
            }
        }
    }
}
