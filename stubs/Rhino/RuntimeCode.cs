// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// the Rhino 8 script engine surface (Rhino.Runtime.Code.*). Written from the plug-in's callers.
// No script language is available here, so RhinoCode.Languages is always empty.

namespace Rhino.Runtime.Code
{
    using Rhino.Runtime.Code.Languages;

    /// <summary>Entry point of the script engine.</summary>
    public static class RhinoCode
    {
        /// <summary>The loaded script languages. Always empty in this stand-in.</summary>
        public static LanguageCollection Languages { get; } = new LanguageCollection();
    }

    /// <summary>A piece of script code created by a language.</summary>
    public abstract class Code
    {
        /// <summary>Runs the code with the given context.</summary>
        public abstract void Run(Rhino.Runtime.Code.Execution.RunContext context);
    }
}

namespace Rhino.Runtime.Code.Languages
{
    using System.Collections;

    /// <summary>Identifies a language.</summary>
    public class LanguageSpec
    {
        private readonly string _text;

        internal LanguageSpec(string text) { _text = text ?? string.Empty; }

        /// <summary>The language identifier as text.</summary>
        public override string ToString() => _text;
    }

    /// <summary>A script language.</summary>
    public interface ILanguage
    {
        /// <summary>The language identifier.</summary>
        LanguageSpec Id { get; }

        /// <summary>Creates code in this language from source text.</summary>
        global::Rhino.Runtime.Code.Code CreateCode(string text);
    }

    /// <summary>The set of loaded languages.</summary>
    public sealed class LanguageCollection : IEnumerable<ILanguage>
    {
        private readonly List<ILanguage> _items = new List<ILanguage>();

        internal LanguageCollection() { }

        public IEnumerator<ILanguage> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Runtime.Code.Execution
{
    /// <summary>A named value of a run context.</summary>
    public class ContextItem
    {
        internal ContextItem(object value) { Value = value; }

        /// <summary>The value.</summary>
        public object Value { get; internal set; }
    }

    /// <summary>Named inputs of a run context.</summary>
    public sealed class ContextInputs
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ContextInputs() { }

        /// <summary>Sets the value of a named input.</summary>
        public object this[string name]
        {
            set => _values[name] = value;
        }
    }

    /// <summary>Named outputs of a run context.</summary>
    public sealed class ContextOutputs
    {
        private readonly Dictionary<string, ContextItem> _values = new Dictionary<string, ContextItem>();

        internal ContextOutputs() { }

        /// <summary>Gets or sets a named output. Reading a declared output never gives null.</summary>
        public ContextItem this[string name]
        {
            get
            {
                if (!_values.TryGetValue(name, out var item) || item == null)
                {
                    item = new ContextItem(null);
                    _values[name] = item;
                }
                return item;
            }
            set => _values[name] = value ?? new ContextItem(null);
        }
    }

    /// <summary>Context in which script code runs.</summary>
    public class RunContext
    {
        public RunContext(bool captureStdout, bool captureStderr) { }

        /// <summary>Whether inputs and outputs are applied to the script's variables.</summary>
        public bool AutoApplyParams { get; set; }

        /// <summary>Named inputs.</summary>
        public ContextInputs Inputs { get; } = new ContextInputs();

        /// <summary>Named outputs.</summary>
        public ContextOutputs Outputs { get; } = new ContextOutputs();
    }
}
