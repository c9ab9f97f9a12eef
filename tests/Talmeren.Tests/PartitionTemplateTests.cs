using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Talmeren.CMP.GeneralCMPs;
using Xunit;

namespace Talmeren.Tests
{
    /// <summary>Runs alone: the templates swap the host's component server and canvas, and the partition uses the document tolerance.</summary>
    [CollectionDefinition(nameof(PartitionTemplateTests), DisableParallelization = true)]
    public class PartitionTemplateCollection { }

    [Collection(nameof(PartitionTemplateTests))]
    public class PartitionTemplateTests : IDisposable
    {
        private readonly GH_ComponentServer _server = Instances.ComponentServer;
        private readonly Grasshopper.GUI.Canvas.GH_Canvas _canvas = Instances.ActiveCanvas;

        public void Dispose()
        {
            Instances.ComponentServer = _server;
            Instances.ActiveCanvas = _canvas;
        }


        private static Curve Seg(double x0, double y0, double x1, double y1) =>
            new LineCurve(new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)));

        private static Environment Env(PolylineCurve bound, params object[] obstacles) =>
            (Environment)Host.Solve(new EnvironmentCMP(), null, bound, obstacles, 3).Out(0)[0];

        /// <summary>L-shaped room (legs 10 × 4 and 4 × 10) with a 2 × 2 obstacle in its corner square.</summary>
        private static Environment LRoom() =>
            Env(Host.Poly(0, 0, 10, 0, 10, 4, 4, 4, 4, 10, 0, 10), Host.Poly(1, 1, 3, 1, 3, 3, 1, 3));

        private static double SignedArea(object curve)
        {
            Assert.True(((Curve)curve).TryGetPolyline(out Polyline pl));
            double a = 0;
            for (int i = 0; i + 1 < pl.Count; i++) a += pl[i].X * pl[i + 1].Y - pl[i + 1].X * pl[i].Y;
            return a / 2;
        }

        [Fact]
        public void PartitionOfLRoomGivesThreeRoomsTheObstacleAsHoleAndTheirAdjacency()
        {
            // Lines from the reflex corner (4,4) down to (4,0) and left to (0,4).
            var part = Host.Solve(new CreatePartitionCMP(), LRoom(), new object[] { Seg(4, 4, 4, 0), Seg(0, 4, 4, 4) });

            Assert.Empty(part.Errors());
            // Top arm 24, right arm 24, corner square 16 with the obstacle as its clockwise hole;
            // the obstacle's own inside is no region.
            Assert.Equal(new[] { 24.0, 24.0, 16.0, -4.0 }, part.Out(0).Select(SignedArea));
            Assert.Equal(new object[] { 0, 1, 2, 2 }, part.Out(1));

            var map = Host.Solve(new CreateMapFromPartitionCMP(), (object)part.Out(0).Take(3).ToArray());
            // Both arms share a wall with the corner square; with each other only the point (4,4).
            Assert.Equal(new object[] { 0, 1 }, map.Out(0));
            Assert.Equal(new object[] { 2, 2 }, map.Out(1));
        }

        [Fact]
        public void PartitionAtTwoDecimalsKeepsAWallFaceWithDecimalsWhereItIs()
        {
            // Three rooms 0..12 x 0..5, walls x 3.9..4.1 and 7.9..8.1 with doors at y 2..3, a 1 x 1 table.
            var plan = Host.Poly(0, 0, 3.9, 0, 3.9, 2, 4.1, 2, 4.1, 0, 7.9, 0, 7.9, 2, 8.1, 2, 8.1, 0, 12, 0,
                12, 5, 8.1, 5, 8.1, 3, 7.9, 3, 7.9, 5, 4.1, 5, 4.1, 3, 3.9, 3, 3.9, 5, 0, 5);
            var env = Host.Solve(new EnvironmentCMP(), null, plan, new object[] { Host.Poly(1, 1, 2, 1, 2, 2, 1, 2) }, 2).Item(0);
            var part = Host.Solve(new CreatePartitionCMP(), env, new object[] { Seg(4, 2, 4, 3), Seg(8, 2, 8, 3) });
            Assert.Equal(57.4, part.Out(0).Sum(SignedArea), 9);
        }

        [Fact]
        public void SplitterEndTouchesTheWallOnlyWithinTheDocumentTolerance()
        {
            var rect = Env(Host.Poly(0, 0, 10, 0, 10, 4, 0, 4));

            // Ends 0.0004 off the walls (tolerance 0.001): two regions, one adjacency.
            var part = Host.Solve(new CreatePartitionCMP(), rect, new object[] { Seg(6, 0.0004, 6, 3.9996) });
            Assert.Equal(new[] { 16.0, 24.0 }, part.Out(0).Select(SignedArea).OrderBy(a => a));
            var map = Host.Solve(new CreateMapFromPartitionCMP(), (object)part.Out(0).ToArray());
            Assert.Equal(new object[] { 0 }, map.Out(0));
            Assert.Equal(new object[] { 1 }, map.Out(1));

            // 0.01 short of the floor: the line hangs free and the room stays whole.
            part = Host.Solve(new CreatePartitionCMP(), rect, new object[] { Seg(6, 0.01, 6, 4) });
            Assert.Equal(new[] { 40.0 }, part.Out(0).Select(SignedArea));
        }

        [Fact]
        public void ProjectCornersGivesSPartitionLinesAndThresholds()
        {
            var pc = Host.Solve(new ProjectCornersCMP(), LRoom());

            Assert.Empty(pc.Errors());
            // Reflex corner (4,4): 4 + 4; each obstacle corner: 1 to the near wall, 7 to the far one.
            var sLines = pc.Out(0).Cast<Line>().ToList();
            Assert.Equal(10, sLines.Count);
            Assert.Equal(40.0, sLines.Sum(l => l.Length), 6);
            Assert.Empty(pc.Out(1));
            // From (4,4) to the obstacle corners it sees: (3,1), (3,3), (1,3).
            var thresholds = pc.Out(2).Cast<Line>().Select(l => l.Length).OrderBy(d => d);
            Assert.Equal(new[] { Math.Sqrt(2), Math.Sqrt(10), Math.Sqrt(10) }, thresholds, new DoubleEq());
        }

        private class DoubleEq : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-9;
            public int GetHashCode(double d) => 0;
        }

        private static ToolStripItem TemplateItem(GH_Component templates)
        {
            var menu = new ToolStripDropDown();
            templates.AppendMenuItems(menu);
            return Assert.Single(menu.Items.Cast<ToolStripItem>(), i => i.Text.EndsWith("Templates.EnvironmentIsovist.gh"));
        }

        [Fact]
        public void ChoosingTheTemplateMergesItsWiredComponentsIntoTheActiveDocument()
        {
            var server = new GH_ComponentServer();
            Assert.True(server.LoadAssembly(typeof(TalmerenInfo).Assembly));
            Instances.ComponentServer = server;
            var canvasDoc = new GH_Document();
            canvasDoc.AddObject(new TemplatesCMP { Selected = true });
            Instances.ActiveCanvas = new Grasshopper.GUI.Canvas.GH_Canvas { Document = canvasDoc };

            TemplateItem(new TemplatesCMP()).PerformClick();

            Assert.Equal(3, canvasDoc.Objects.Count);
            Assert.Equal(new[] { false, true, true }, canvasDoc.Objects.Select(o => o.Selected));
            var env = Assert.IsType<EnvironmentCMP>(canvasDoc.Objects[1]);
            var iso = Assert.IsType<IsovistCMP>(canvasDoc.Objects[2]);
            Assert.Same(env.Params.Output[0], Assert.Single(iso.Params.Input[0].Sources));
        }

        [Fact]
        public void TemplateThatCannotBeOpenedShowsTheMessageAndAddsNothing()
        {
            // A server without the plug-in cannot create the template's components.
            Instances.ComponentServer = new GH_ComponentServer();
            var canvasDoc = new GH_Document();
            Instances.ActiveCanvas = new Grasshopper.GUI.Canvas.GH_Canvas { Document = canvasDoc };
            var item = TemplateItem(new TemplatesCMP());

            // The message box is modal: a timer on the same UI thread closes it.
            var shown = new List<string>();
            using var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown.Add(f.GetType().Name);
                    f.Close();
                }
            };
            timer.Start();
            item.PerformClick();
            timer.Stop();

            Assert.Equal(new[] { "MessageBoxForm" }, shown);
            Assert.Empty(canvasDoc.Objects);
        }
    }
}
