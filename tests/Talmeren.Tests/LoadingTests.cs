/*
 * Loads the plug-in assembly into a fresh component server and checks for no load errors, one
 * Talmeren library with icons, and one component per distinct GUID, each with parameters.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Talmeren;
using Xunit;

namespace Talmeren.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void ComponentServerLoadsEveryComponentOnce()
        {
            var server = Instances.ComponentServer = new GH_ComponentServer();
            var assembly = typeof(TalmerenInfo).Assembly;

            Assert.True(server.LoadAssembly(assembly));

            Assert.Empty(server.LoadErrors);
            Assert.NotNull(server.CategoryIcons["Talmeren"]);
            var info = Assert.Single(server.Libraries);
            Assert.Equal("Talmeren", info.Name);
            Assert.NotNull(info.Icon);
            // Distinct GUIDs are counted, not types, so two concrete component types sharing a
            // GUID must yield a single server entry.
            int guids = assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => ((GH_Component)Activator.CreateInstance(t)).ComponentGuid)
                .Distinct().Count();
            Assert.Equal(guids, server.Components.Count);
            Assert.All(server.Components, c =>
            {
                Assert.NotEmpty(c.Params.Input.Concat(c.Params.Output));
                // Reading the icon getter makes any exception thrown while building the icon fail
                // the test.
                _ = c.Icon_24x24;
            });
        }
    }
}
