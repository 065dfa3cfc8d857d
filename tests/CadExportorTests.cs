/*
 * Each test builds entities with the stub types, picks their ids on a fresh active document, runs
 * the export command and reads back the lines it wrote to d:/cad2pdms.txt.
 */
using System;
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using cad2pdms;
using Xunit;

/// <summary>
/// Runs the command as AutoCAD does; the tests share its file and the active document, so they stay in one class.
/// </summary>
public class CadExportorTests
{
    private const string Alert = "!!alert.message('All the design aid objects have been imported to the PDMS!')";
    private const string LineAid = "AID LINE E0.00N0.00U0.00 TO E12.50N1.00U2.00 LINESTYLE DOTTED";
    private static readonly Line mLine = new Line(new Point3d(0, 0, 0), new Point3d(12.5, 1, 2));

    public CadExportorTests()
    {
        Directory.CreateDirectory("d:");
        // Aids keep '.' decimals in a culture that writes commas.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    }

    private static string[] export(params ObjectId[] picked)
    {
        // A fresh document per call keeps one test's picked ids from reaching the next.
        Application.DocumentManager.MdiActiveDocument = new Document();
        Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(picked);
        new CadExportor().export();
        return File.ReadAllLines("d:/cad2pdms.txt");
    }

    [Fact]
    public void writesLinesArcsAndPolylineSegmentsInSelectionOrder()
    {
        Polyline polyline = new Polyline { Elevation = 5.5 };
        polyline.AddVertexAt(0, new Point2d(0, 10), 0, 0, 0);
        // Bulge 1 is a half circle from (2,10) to (4,10): offset 0 puts the center at (3,10), so
        // the arc runs from π to 2π through (3,9).
        polyline.AddVertexAt(1, new Point2d(2, 10), 1, 0, 0);
        polyline.AddVertexAt(2, new Point2d(4, 10), 0, 0, 0);
        // End 0.5π is below start 1.5π, so it becomes 2.5π; the arc runs (1,-1) to (1,3) through
        // (3,1) at 2π.
        Arc arc = new Arc(new Point3d(1, 1, 0), 2, 1.5 * Math.PI, 0.5 * Math.PI);
        Assert.Equal(new[] { LineAid, "AID ARC E1N-1U0 TO E1N3U0 THRU E3N1U0",
            "AID LINE E0.00N10.00U5.50 TO E2.00N10.00U5.50 LINESTYLE DOTTED",
            "AID ARC E2N10U5.5 TO E4N10U5.5 THRU E3N9U5.5", Alert },
            export(mLine.ObjectId, arc.ObjectId, polyline.ObjectId));
    }

    [Fact]
    public void skipsAnEntityThatFailsAndWritesTheRest()
    {
        // GetObject throws for ObjectId.Null, yet both lines around it are still written.
        Assert.Equal(new[] { LineAid, LineAid, Alert }, export(mLine.ObjectId, ObjectId.Null, mLine.ObjectId));
    }

    [Fact]
    public void writesNothingForAnEmptySelection()
    {
        File.WriteAllText("d:/cad2pdms.txt", "earlier");
        // An empty pick gives PromptStatus.Error, and the earlier file stays untouched.
        Assert.Equal(new[] { "earlier" }, export());
    }
}
