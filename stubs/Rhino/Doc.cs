// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here).
// Written from the plug-in's callers: RhinoDoc.ActiveDoc with its model tolerances, and RhinoMath constants.

namespace Rhino
{
    /// <summary>Numeric constants used by the geometry stand-ins.</summary>
    public static class RhinoMath
    {
        /// <summary>Marker value for "not set" coordinates and parameters.</summary>
        internal const double UnsetValue = -1.23432101234321e+308;

        /// <summary>Values below this magnitude are treated as zero.</summary>
        public const double ZeroTolerance = 2.3283064365386963e-10;
    }

    /// <summary>The active document. Only the model tolerances are modelled.</summary>
    public sealed class RhinoDoc
    {
        private static readonly RhinoDoc s_active = new RhinoDoc();

        private RhinoDoc() { }

        /// <summary>Always the same non-null document.</summary>
        public static RhinoDoc ActiveDoc => s_active;

        /// <summary>Absolute model tolerance (default 0.001).</summary>
        public double ModelAbsoluteTolerance { get; } = 0.001;

        /// <summary>Relative model tolerance (default 0.0001).</summary>
        public double ModelRelativeTolerance { get; } = 0.0001;
    }
}
