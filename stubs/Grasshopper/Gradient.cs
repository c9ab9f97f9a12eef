// Stand-in for part of Grasshopper (the visual-scripting host inside Rhino), which is not served
// here. Written from the plug-in's callers; not Grasshopper's own source.
// This file: the colour gradient used by MeshGradientCMP.
using System.Drawing;

namespace Grasshopper.GUI.Gradient
{
    /// <summary>Colour grips along t; colours between grips are mixed linearly per ARGB channel.</summary>
    public class GH_Gradient
    {
        private readonly List<KeyValuePair<double, Color>> _grips = new();

        /// <summary>Adds a grip; grips are kept in increasing t (a grip at an equal t goes after).</summary>
        public void AddGrip(double t, Color colour)
        {
            int i = _grips.FindLastIndex(g => g.Key <= t) + 1;
            _grips.Insert(i, new KeyValuePair<double, Color>(t, colour));
        }

        /// <summary>The colour at t, clamped to the first and last grip; black when there are no grips.</summary>
        public Color ColourAt(double t)
        {
            if (_grips.Count == 0) return Color.Black;
            if (t <= _grips[0].Key) return _grips[0].Value;
            for (int i = 1; i < _grips.Count; i++)
            {
                if (t > _grips[i].Key) continue;
                KeyValuePair<double, Color> a = _grips[i - 1], b = _grips[i];
                double f = (t - a.Key) / (b.Key - a.Key);
                int Mix(int x, int y) => (int)Math.Round(x + (y - x) * f);
                return Color.FromArgb(Mix(a.Value.A, b.Value.A), Mix(a.Value.R, b.Value.R), Mix(a.Value.G, b.Value.G), Mix(a.Value.B, b.Value.B));
            }
            return _grips[_grips.Count - 1].Value;
        }
    }
}
