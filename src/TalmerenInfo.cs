/*
 * Supplies the plugin's name, icon, description, id, author details and version to Grasshopper,
 * and registers the same icon for the Talmeren tab before components load.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Talmeren;

public class TalmerenInfo : GH_AssemblyInfo
{
    public override string Name => "Talmeren";
    public override Bitmap Icon => Talmeren.Resources.main24;
    public override string Description => "A toolkit for spatial analysis of buildings based on Space Syntax";

    /// <summary>
    /// Grasshopper identifies the assembly by this Id, so it must stay the same across builds.
    /// </summary>
    public override Guid Id => new ("02a82ef3-0190-4da1-8f10-1fd397cb34c6");
    public override string AuthorName => "Jane Doe";
    public override string AuthorContact => "jane.doe@university.example";
    public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
}

public class TabProperties : GH_AssemblyPriority
{
    public override GH_LoadingInstruction PriorityLoad()
    {
        Grasshopper.Instances.ComponentServer.AddCategoryIcon("Talmeren", Talmeren.Resources.main24);
        return GH_LoadingInstruction.Proceed;
    }
}
