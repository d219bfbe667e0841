// Stand-in for ESRI ArcObjects (carto: annotation label expression engines, VBScript, JScript and
// Python). Each engine reads a label expression (SetExpression) or FindLabel code (SetCode) with a
// tiny evaluator of its own, written for this stand-in:
//   - an expression is [FIELD] references, string literals and names joined by concatenation:
//     VBScript `&` with "double-quoted" strings ("" inside is a quote) and vbNewLine, vbCrLf, vbLf,
//     vbCr, vbTab; JScript and Python `+` with '...' or "..." strings (backslash escapes).
//     Parentheses group, and CStr(x) / String(x) / str(x) pass their argument through;
//   - code defines the entry point and nothing else: VBScript `Function FindLabel ( [A] ) ...
//     FindLabel = expr ... End Function`; JScript `function FindLabel ( [A] ) { ... return expr; }`;
//     Python `def FindLabel ( [A] ):` and an indented body (or one line after the colon) with
//     `return expr`. Parameters are [FIELD]s. The body holds only `name = expr` (VBScript `Dim a, b`,
//     JScript `var name = expr`) and `return expr`; comments (' # // /* */) are skipped.
// Every value is text; a null field value is "". Attribute lists the distinct [FIELD] names of the
// whole text (also of text that does not parse) in order of first use. Anything else the evaluator
// cannot read (unclosed string or comment, `[` without `]`, an empty or odd field name, a missing
// entry point, a name not defined, a statement or token it does not know) is a parse error: the
// parser is still returned, LastError gives its line, column and description ("" and 0, 0 when
// there is none), and FindLabel throws a COMException for it. FindLabel reads the values of a
// stored feature (ESRI.ArcGIS.Geodatabase.Feature in Datasets.cs) and throws a COMException for a
// field its class lacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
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
        public IAnnotationExpressionParser SetExpression(string objectName, string expression) => new LabelScript(LabelLanguage.VBScript, expression, null);
        public IAnnotationExpressionParser SetCode(string code, string entryPoint) => new LabelScript(LabelLanguage.VBScript, code, entryPoint ?? "");
    }

    public class AnnotationJScriptEngine : IAnnotationExpressionEngine
    {
        public virtual string Name => "JScript";
        public IAnnotationExpressionParser SetExpression(string objectName, string expression) => new LabelScript(LabelLanguage.JScript, expression, null);
        public IAnnotationExpressionParser SetCode(string code, string entryPoint) => new LabelScript(LabelLanguage.JScript, code, entryPoint ?? "");
    }

    public class AnnotationPythonEngine : IAnnotationExpressionEngine
    {
        public virtual string Name => "Python";
        public IAnnotationExpressionParser SetExpression(string objectName, string expression) => new LabelScript(LabelLanguage.Python, expression, null);
        public IAnnotationExpressionParser SetCode(string code, string entryPoint) => new LabelScript(LabelLanguage.Python, code, entryPoint ?? "");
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

    internal enum LabelLanguage { VBScript, JScript, Python }

    /// <summary>A parsed label expression or FindLabel function, see the top of the file.</summary>
    internal sealed class LabelScript : IAnnotationExpressionParser, IIndexedString
    {
        enum K { Field, Str, Name, Sym, End }
        sealed class Tok { public K Kind; public string Text; public int Line, Col, EndCol; }
        sealed class Env
        {
            public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> Vars;
            public string Result;
        }
        sealed class ParseError : Exception { public readonly Tok At; public ParseError(Tok at, string m) : base(m) { At = at; } }

        readonly LabelLanguage _lang;
        readonly List<Tok> _toks = new List<Tok>();
        readonly List<string> _fields = new List<string>();
        readonly HashSet<string> _vars;
        int _errLine, _errCol;
        string _err = "";
        Func<Env, string> _run;
        int _pos, _end, _line;   // parse position, end of the token range, line a statement keeps to (0: any)

        bool VB => _lang == LabelLanguage.VBScript;
        StringComparer Cmp => VB ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

        internal LabelScript(LabelLanguage lang, string text, string entryPoint)
        {
            _lang = lang;
            _vars = new HashSet<string>(Cmp);
            Lex(text ?? "");
            if (_err != "") return;
            _end = _toks.Count - 1;
            try
            {
                if (entryPoint == null)
                {
                    _run = Expr();
                    if (Peek.Kind != K.End) throw new ParseError(Peek, "expected end of expression at '" + Peek.Text + "'");
                }
                else _run = Code(entryPoint);
            }
            catch (ParseError e) { Fail(e.At.Line, e.At.Col, e.Message); }
        }

        // ------------------------------------------------------------ IAnnotationExpressionParser
        public int AttributeCount => _fields.Count;
        public IIndexedString Attribute => this;
        public string this[int index] => index >= 0 && index < _fields.Count ? _fields[index] : throw StoreError.Com("no label attribute at index " + index);

        public void LastError(ref int line, ref int column, ref string description)
        {
            line = _errLine; column = _errCol; description = _err;
        }

        public string FindLabel(IFeature feature)
        {
            if (_err != "") throw StoreError.Com($"label expression error at line {_errLine}, column {_errCol}: {_err}");
            // Only this stub's own Feature objects can be read, and any other IFeature
            // implementation gives a COMException, whereas the ArcObjects parser takes any
            // IFeature.
            if (!(feature is Feature f)) throw StoreError.Com("FindLabel needs a feature of a stand-in geodatabase");
            var env = new Env { Vars = new Dictionary<string, string>(Cmp) };
            foreach (var name in _fields)
            {
                var v = f.Value(name);   // throws for a field the class lacks
                env.Fields[name] = v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
            return _run(env);
        }

        void Fail(int line, int col, string message)
        {
            if (_err != "") return;
            _errLine = line; _errCol = col; _err = message;
        }

        // ------------------------------------------------------------ lexer
        void Lex(string s)
        {
            int line = 1, lineStart = 0, i = 0;
            void Add(K kind, string text, int at, int end) => _toks.Add(new Tok { Kind = kind, Text = text, Line = line, Col = at - lineStart + 1, EndCol = end - lineStart + 1 });
            while (i < s.Length)
            {
                char c = s[i];
                char next = i + 1 < s.Length ? s[i + 1] : '\0';
                int col = i - lineStart + 1;
                if (c == '\n') { line++; lineStart = ++i; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                // VBScript Rem comments are not recognised: Rem lexes as a name, so a line
                // starting with it fails to parse, while in VBScript it opens a comment just as
                // the apostrophe does.
                if ((VB && c == '\'') || (_lang == LabelLanguage.Python && c == '#') || (_lang == LabelLanguage.JScript && c == '/' && next == '/'))
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                if (_lang == LabelLanguage.JScript && c == '/' && next == '*')
                {
                    int close = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (close < 0) { Fail(line, col, "comment without */"); break; }
                    for (; i < close + 2; i++) if (s[i] == '\n') { line++; lineStart = i + 1; }
                    continue;
                }
                if (c == '[')
                {
                    int j = s.IndexOfAny(new[] { ']', '\n', '[' }, i + 1);
                    if (j < 0 || s[j] != ']') { Fail(line, col, "'[' without ']'"); i = j < 0 ? s.Length : j; continue; }
                    string name = s.Substring(i + 1, j - i - 1).Trim();
                    if (name == "") Fail(line, col, "empty field name []");
                    else if (!(char.IsLetter(name[0]) || name[0] == '_') || !name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.'))
                        Fail(line, col, "[" + name + "] is not a field name");
                    else
                    {
                        Add(K.Field, name, i, j + 1);
                        if (!_fields.Contains(name, StringComparer.OrdinalIgnoreCase)) _fields.Add(name);
                    }
                    i = j + 1;
                    continue;
                }
                if (c == ']') { Fail(line, col, "']' without '['"); i++; continue; }
                // Python triple-quoted strings are not supported: ''' or """ lexes as an empty
                // string and then opens a second string, which must close on the same line.
                if (c == '"' || (c == '\'' && !VB))
                {
                    var sb = new StringBuilder();
                    int j = i + 1;
                    for (; j < s.Length && s[j] != '\n'; j++)
                    {
                        if (s[j] == c)
                        {
                            if (VB && j + 1 < s.Length && s[j + 1] == '"') { sb.Append('"'); j++; continue; }
                            break;
                        }
                        // Only \n, \t and \r are translated, and any other escaped character
                        // stands for itself, so hexadecimal and Unicode escapes come out as their
                        // letters and digits, where JScript and Python read them as the character
                        // they encode.
                        if (!VB && s[j] == '\\' && j + 1 < s.Length && s[j + 1] != '\n')
                        {
                            char e = s[++j];
                            sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e);
                            continue;
                        }
                        sb.Append(s[j]);
                    }
                    if (j >= s.Length || s[j] != c) { Fail(line, col, "string without its closing quote"); i = j; continue; }
                    Add(K.Str, sb.ToString(), i, j + 1);
                    i = j + 1;
                    continue;
                }
                // A lone underscore also lexes as a name, so VBScript's trailing " _" line
                // continuation is not understood and the text fails to parse.
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    int j = i;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
                    Add(K.Name, s.Substring(i, j - i), i, j);
                    i = j;
                    continue;
                }
                Add(K.Sym, c.ToString(), i, i + 1);
                i++;
            }
            _toks.Add(new Tok { Kind = K.End, Text = "end of text", Line = line, Col = s.Length - lineStart + 1 });
        }

        // ------------------------------------------------------------ parser
        Tok Peek => At(_pos);
        Tok At(int p)
        {
            var t = _toks[Math.Min(p, _toks.Count - 1)];
            if (t.Kind != K.End && (p >= _end || (_line > 0 && t.Line != _line)))   // just after the last token read
                return p > 0 ? new Tok { Kind = K.End, Text = "end of statement", Line = _toks[p - 1].Line, Col = _toks[p - 1].EndCol } : _toks[_toks.Count - 1];
            return t;
        }
        bool Sym(Tok t, string s) => t.Kind == K.Sym && t.Text == s;
        bool Word(Tok t, string w) => t.Kind == K.Name && Cmp.Equals(t.Text, w);
        void Expect(string s)
        {
            if (!Sym(Peek, s)) throw new ParseError(Peek, "expected '" + s + "' at '" + Peek.Text + "'");
            _pos++;
        }

        Func<Env, string> Expr()
        {
            var parts = new List<Func<Env, string>> { Term() };
            // Only & joins VBScript text here; a + between VBScript strings, which VBScript also
            // accepts as concatenation, stops the expression and is reported as a parse error.
            while (Sym(Peek, VB ? "&" : "+")) { _pos++; parts.Add(Term()); }
            return parts.Count == 1 ? parts[0] : e => string.Concat(parts.Select(p => p(e)));
        }

        Func<Env, string> Term()
        {
            var t = Peek;
            _pos++;
            switch (t.Kind)
            {
                case K.Field: return e => e.Fields[t.Text];
                case K.Str: return e => t.Text;
                case K.Sym when t.Text == "(":
                    var inner = Expr();
                    Expect(")");
                    return inner;
                case K.Name:
                    if (Word(t, VB ? "CStr" : _lang == LabelLanguage.JScript ? "String" : "str") && Sym(Peek, "("))
                    {
                        _pos++;
                        var arg = Expr();
                        Expect(")");
                        return arg;
                    }
                    string constant = !VB ? null : Word(t, "vbNewLine") || Word(t, "vbCrLf") ? "\r\n" : Word(t, "vbLf") ? "\n" : Word(t, "vbCr") ? "\r" : Word(t, "vbTab") ? "\t" : null;
                    if (constant != null) return e => constant;
                    if (_vars.Contains(t.Text)) return e => e.Vars.TryGetValue(t.Text, out var v) ? v : "";
                    throw new ParseError(t, "'" + t.Text + "' is not a field, string or defined name");
                default:
                    throw new ParseError(t, t.Kind == K.End ? "expected a field or string at " + t.Text : "cannot evaluate '" + t.Text + "'");
            }
        }

        Func<Env, string> Code(string entry)
        {
            string keyword = VB ? "Function" : _lang == LabelLanguage.JScript ? "function" : "def";
            int h = Enumerable.Range(0, _toks.Count - 1).Where(i => Word(_toks[i], keyword) && Word(_toks[i + 1], entry)).DefaultIfEmpty(-1).First();
            if (h < 0) throw new ParseError(new Tok { Line = 1, Col = 1 }, "no function " + entry + " in the code");
            if (h > 0) throw new ParseError(_toks[0], "unexpected '" + _toks[0].Text + "' before function " + entry);
            var head = _toks[h];
            _pos = h + 2;
            Expect("(");
            while (!Sym(Peek, ")"))
            {
                if (Peek.Kind != K.Field) throw new ParseError(Peek, "a parameter of " + entry + " must be a [FIELD], not '" + Peek.Text + "'");
                _pos++;
                if (Sym(Peek, ",")) _pos++; else if (!Sym(Peek, ")")) throw new ParseError(Peek, "expected ',' or ')' at '" + Peek.Text + "'");
            }
            _pos++;

            int after;   // first token after the function
            if (VB)
            {
                _end = Enumerable.Range(_pos, _toks.Count - 1 - _pos).Where(i => Word(_toks[i], "End") && Word(_toks[i + 1], "Function")).DefaultIfEmpty(-1).First();
                if (_end < 0) throw new ParseError(head, "Function " + entry + " without End Function");
                after = _end + 2;
            }
            else if (_lang == LabelLanguage.JScript)
            {
                Expect("{");
                _end = Enumerable.Range(_pos, _toks.Count - 1 - _pos).Where(i => Sym(_toks[i], "}")).DefaultIfEmpty(-1).First();
                if (_end < 0) throw new ParseError(head, "function " + entry + " without its closing '}'");
                after = _end + 1;
            }
            else
            {
                Expect(":");
                var colon = _toks[_pos - 1];
                _end = _pos;
                // Indentation is measured in columns against the def keyword, with a tab counting
                // as one column, so a bracketed continuation line indented no further than def
                // ends the body here, though Python would continue it.
                if (_toks[_pos].Line == colon.Line)   // body on the def line
                    while (_toks[_end].Kind != K.End && _toks[_end].Line == colon.Line) _end++;
                else                                   // indented block
                    while (_toks[_end].Kind != K.End && (_toks[_end].Line == _toks[_end - 1].Line || _toks[_end].Col > head.Col)) _end++;
                if (_end == _pos) throw new ParseError(_toks[_pos], "def " + entry + " without an indented body");
                after = _end;
            }
            if (_toks[after].Kind != K.End) { _end = _toks.Count - 1; throw new ParseError(_toks[after], "unexpected '" + _toks[after].Text + "' after function " + entry); }

            if (VB) _vars.Add(entry);
            string sep = VB ? ":" : ";";
            var steps = new List<Func<Env, bool>>();
            bool gives = false;
            while (_pos < _end)
            {
                var t = _toks[_pos];
                if (Sym(t, sep)) { _pos++; continue; }
                _line = _lang == LabelLanguage.JScript ? 0 : t.Line;
                steps.Add(Statement(entry, ref gives));
                _line = 0;
                var n = _toks[_pos];
                if (_pos < _end && !Sym(n, sep) && n.Line == _toks[_pos - 1].Line)
                    throw new ParseError(n, "expected end of statement at '" + n.Text + "'");
            }
            if (!gives) throw new ParseError(head, VB ? entry + " is never given a value" : entry + " has no return statement");
            return e =>
            {
                if (VB) e.Vars[entry] = "";
                foreach (var step in steps) if (step(e)) return e.Result;
                return VB ? e.Vars[entry] : e.Result;
            };
        }

        Func<Env, bool> Statement(string entry, ref bool gives)
        {
            var t = Peek;
            if (VB && Word(t, "Dim"))
            {
                _pos++;
                var names = new List<string>();
                while (true)
                {
                    if (Peek.Kind != K.Name) throw new ParseError(Peek, "expected a name after Dim at '" + Peek.Text + "'");
                    names.Add(Peek.Text);
                    _vars.Add(Peek.Text);
                    _pos++;
                    if (!Sym(Peek, ",")) break;
                    _pos++;
                }
                return e => { foreach (var n in names) e.Vars[n] = ""; return false; };
            }
            if (!VB && Word(t, "return"))
            {
                _pos++;
                var value = Expr();
                gives = true;
                return e => { e.Result = value(e); return true; };
            }
            if (_lang == LabelLanguage.JScript && Word(t, "var")) { _pos++; t = Peek; }
            if (t.Kind == K.Name && Sym(At(_pos + 1), "="))
            {
                _pos += 2;
                var value = Expr();
                _vars.Add(t.Text);
                if (VB && Word(t, entry)) gives = true;
                return e => { e.Vars[t.Text] = value(e); return false; };
            }
            throw new ParseError(t, "cannot evaluate the statement at '" + t.Text + "'");
        }
    }
}
