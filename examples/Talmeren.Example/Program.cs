using System.Globalization;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

// Does the host's part and no more: loads the plug-in, places its components, gives them input,
// wires and solves them. Every value printed comes from a component output.
static class Program
{
    static readonly GH_ComponentServer Server = Instances.ComponentServer;

    static int Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (args.Length != 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: mono Talmeren.Example.exe <swiss-dwellings.csv>");
            return 2;
        }

        // Load the plug-in file as Grasshopper loads a .gha.
        if (!Server.LoadAssembly(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Talmeren.dll"))))
        {
            Console.Error.WriteLine("Talmeren.dll asked not to be loaded");
            return 1;
        }
        foreach (GH_AssemblyInfo lib in Server.Libraries)
            Console.WriteLine($"{lib.Name} {lib.AssemblyVersion}: {Server.Components.Count} components");
        foreach (var group in Server.Components.GroupBy(c => $"{c.Category} > {c.SubCategory}").OrderBy(g => g.Key))
            Console.WriteLine($"  {group.Key} ({group.Count()}): {string.Join(", ", group.Select(c => c.Name).OrderBy(n => n))}");
        foreach (string error in Server.LoadErrors) Console.WriteLine("  load error: " + error);

        // The Swiss Dwellings chain as wired on a canvas. A toggle (true) and a panel (the path) feed
        // the reader; its id list feeds Get Building, so every building flows down the chain.
        GH_Component reader = Place("Create SwissDwellings Reader");
        GH_Component getBuilding = Place("Get Building From ID");
        GH_Component deBuilding = Place("Deconstruct Swiss Dwelling Building");
        GH_Component deFloor = Place("Deconstruct Swiss Dwelling Floor");
        GH_Component deUnit = Place("Deconstruct SDUnit");
        GH_Component deElement = Place("Deconstruct Swiss Dwelling Element");
        GH_Component geometry = Place("ProcessSDFloorGeometry");
        reader.Params.Input[0].AddVolatileData(new GH_Path(0), 0, true);
        reader.Params.Input[2].AddVolatileData(new GH_Path(0), 0, Path.GetFullPath(args[0]));
        Wire(reader, 0, getBuilding, 0);
        Wire(reader, 1, getBuilding, 1);
        Wire(getBuilding, 0, deBuilding, 0);
        Wire(deBuilding, 1, deFloor, 0);
        Wire(deFloor, 1, deUnit, 0);
        Wire(deUnit, 1, deElement, 0); // the area entities
        Wire(deBuilding, 1, geometry, 0);
        foreach (GH_Component c in new[] { reader, getBuilding, deBuilding, deFloor, deUnit, deElement, geometry })
        {
            c.CollectData();
            c.ComputeData();
            foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                foreach (string m in c.RuntimeMessages(level)) Console.WriteLine($"{c.Name}: {level}: {m}");
        }

        Console.WriteLine();
        Console.WriteLine($"Building ids: {string.Join(", ", Items(reader, 1))}");
        // Every list output puts iteration i on branch i, so walking the branches in order nests
        // floors in buildings, units in floors and area elements in units.
        List<object> buildings = Items(deBuilding, 0), floors = Items(deFloor, 0), units = Items(deUnit, 0);
        int f = 0, u = 0, e = 0;
        for (int b = 0; b < buildings.Count; b++)
        {
            Console.WriteLine($"Building {buildings[b]}: {Branch(deBuilding, 1, b).Count} floor(s)");
            for (int i = 0; i < Branch(deBuilding, 1, b).Count; i++, f++)
            {
                Console.WriteLine($"  Floor {floors[f]}: {Branch(deFloor, 1, f).Count} unit(s)");
                string[] names = { "outside boundary", "inside boundary", "obstacles" };
                for (int j = 0; j < names.Length; j++)
                    Console.WriteLine($"    {names[j]}: {Branch(geometry, j, f).Count} curve(s) {string.Join("; ", Branch(geometry, j, f).Select(Describe))}");
                for (int k = 0; k < Branch(deFloor, 1, f).Count; k++, u++)
                {
                    Console.WriteLine($"    Unit {units[u] ?? "(none)"}: {Branch(deUnit, 1, u).Count} area(s), {Branch(deUnit, 2, u).Count} feature(s), " +
                                      $"{Branch(deUnit, 3, u).Count} opening(s), {Branch(deUnit, 4, u).Count} separator(s)");
                    for (int a = 0; a < Branch(deUnit, 1, u).Count; a++, e++)
                    {
                        object Field(int j) => Items(deElement, j)[e];
                        Console.WriteLine($"      {Field(7)} {Field(8)}: apartment {Field(0)}, building {Field(1)}, plan {Field(2)}, floor {Field(3)}, " +
                                          $"unit {Field(4)}, area {Field(5)}, {Field(6)}, elevation {Field(10)}, height {Field(11)}, boundary {Describe(Field(9))}");
                    }
                }
            }
        }
        return 0;
    }

    static GH_Component Place(string name) =>
        Server.EmitObject(Server.Components.First(c => c.Name == name).ComponentGuid);

    static void Wire(GH_Component from, int output, GH_Component to, int input) =>
        to.Params.Input[input].Sources.Add(from.Params.Output[output]);

    static List<object> Items(GH_Component c, int output) => c.Params.Output[output].VolatileData.AllData(false);

    /// <summary>The items of output branch i; a list output puts iteration i on its own branch.</summary>
    static List<object> Branch(GH_Component c, int output, int i) => c.Params.Output[output].VolatileData.Branches[i];

    /// <summary>Vertex count and enclosed area of a polyline curve.</summary>
    static string Describe(object curve) =>
        curve is Curve c && c.TryGetPolyline(out Polyline p)
            ? $"{p.Count} vertices" + (c.IsClosed ? $", area {AreaMassProperties.Compute(c).Area:F2}" : ", open")
            : "(no polyline)";
}
