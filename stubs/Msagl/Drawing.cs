// Stand-in for the one member of MSAGL's Drawing library (Microsoft.Msagl.Drawing, not served
// here) that the plug-in uses: the layer direction named in Arrangement.cs. Written from that caller.
namespace Microsoft.Msagl.Drawing
{
    public enum LayerDirection { TB }
}
