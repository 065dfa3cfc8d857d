// Stands in for AutoCAD's .NET API, with only the members that the cad2pdms plug-in, its example and
// its tests use. The host builds and picks the entities; arcs and bulges are computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Runtime
{
    public class CommandMethodAttribute(string globalName) : Attribute
    {
        public string GlobalName { get; } = globalName;
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public record struct Point3d(double X, double Y, double Z);

    public record struct Point2d(double X, double Y);
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    public class Document
    {
        public Database Database { get; } = new Database();
        public Editor Editor { get; } = new Editor();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Error
    }

    public class Editor
    {
        private ObjectId[] mPicked = [];

        // The host picks the objects, in order, that the next selection prompt answers with.
        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            this.mPicked = selectedObjects;
        }

        // As at AutoCAD's prompt, nothing picked is no valid selection.
        public PromptSelectionResult GetSelection()
        {
            return new PromptSelectionResult(this.mPicked.Length > 0 ? PromptStatus.OK : PromptStatus.Error,
                new SelectionSet(this.mPicked));
        }
    }

    public record PromptSelectionResult(PromptStatus Status, SelectionSet Value);

    public class SelectionSet(ObjectId[] ids) : IEnumerable
    {
        public IEnumerator GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
    }

    public record SelectedObject(ObjectId ObjectId);
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead
    }

    // Refers to an object held in memory; ObjectId.Null refers to none.
    public struct ObjectId
    {
        internal DBObject mObject;

        public static ObjectId Null => default;
    }

    public class Database
    {
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.mObject ?? throw new InvalidOperationException();
        }

        // Objects live in memory only: there is nothing to write back or to undo.
        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DBObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Entity : DBObject
    {
        public ObjectId ObjectId => new ObjectId { mObject = this };
    }

    public class DBObjectCollection : List<DBObject>
    {
    }

    public class Line(Point3d start, Point3d end) : Entity
    {
        public Point3d StartPoint { get; } = start;
        public Point3d EndPoint { get; } = end;
    }

    /// <summary>
    /// A counterclockwise arc parallel to XY; its parameter is its angle in radians.
    /// </summary>
    public class Arc(Point3d center, double radius, double startAngle, double endAngle) : Entity
    {
        public double StartParam { get; } = startAngle;
        // Raised past the start, so that every parameter between the two lies on the arc.
        public double EndParam { get; } = endAngle > startAngle ? endAngle : endAngle + 2 * Math.PI;
        public Point3d StartPoint => this.GetPointAtParameter(this.StartParam);
        public Point3d EndPoint => this.GetPointAtParameter(this.EndParam);

        public Point3d GetPointAtParameter(double value)
        {
            return new Point3d(center.X + radius * Math.Cos(value), center.Y + radius * Math.Sin(value), center.Z);
        }
    }

    /// <summary>
    /// A lightweight polyline: 2D vertices at one elevation, each with the bulge of the segment after it.
    /// </summary>
    public class Polyline : Entity
    {
        private List<(Point2d Point, double Bulge)> mVertices = [];

        public double Elevation { get; set; }

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            this.mVertices.Insert(index, (point, bulge));
        }

        public void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i + 1 < this.mVertices.Count; i++)
            {
                (Point2d a, double bulge) = this.mVertices[i];
                Point2d b = this.mVertices[i + 1].Point;
                if (bulge == 0)
                {
                    entitySet.Add(new Line(new Point3d(a.X, a.Y, this.Elevation),
                        new Point3d(b.X, b.Y, this.Elevation)));
                    continue;
                }
                // With bulge = tan(angle / 4), the center is off the chord's midpoint by the chord
                // turned left times (1 - bulge^2) / (4 bulge).
                double offset = (1 - bulge * bulge) / (4 * bulge);
                double cx = (a.X + b.X) / 2 - (b.Y - a.Y) * offset;
                double cy = (a.Y + b.Y) / 2 + (b.X - a.X) * offset;
                double angleA = Math.Atan2(a.Y - cy, a.X - cx);
                double angleB = Math.Atan2(b.Y - cy, b.X - cx);
                // Arcs run counterclockwise, so a negative (clockwise) bulge gives one from b to a.
                entitySet.Add(new Arc(new Point3d(cx, cy, this.Elevation), double.Hypot(a.X - cx, a.Y - cy),
                    bulge > 0 ? angleA : angleB, bulge > 0 ? angleB : angleA));
            }
        }
    }
}
