/*
 * Turns the user's selected AutoCAD lines, arcs and polylines into PDMS design-aid command lines
 * and writes them to a text file. The export command prompts for a selection and sends each entity
 * by type to makeLine, makeArc or makePolyline. Each of these appends command text to the shared
 * mAidObjects list, and polylines are first exploded into lines and arcs. After the transaction
 * commits, outputAids adds a closing alert and writes the whole list, so export must create the
 * list before any make method runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

namespace cad2pdms
{
    public class CadExportor
    {
        /// <summary>
        /// Holds the command strings in selection order and is created anew for each successful
        /// selection, so one run's output never mixes with another's.
        /// </summary>
        private List<string> mAidObjects;
        private static readonly CultureInfo mCulture = CultureInfo.InvariantCulture;

        [Autodesk.AutoCAD.Runtime.CommandMethod("cad2pdms")]
        public void export()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.
                Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // The transaction is only used to open entities for reading, and the using block
            // disposes it even when the selection is cancelled.
            Transaction trans = db.TransactionManager.StartTransaction();
            using (trans)
            {
                // select a set of objects
                PromptSelectionResult promptSelRes = doc.Editor.GetSelection();
                // On a cancelled or failed prompt nothing is collected and no file is written.
                if (promptSelRes.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                {
                    SelectionSet selectionSet = promptSelRes.Value;
                    this.mAidObjects = new List<string>();

                    foreach (Autodesk.AutoCAD.EditorInput.SelectedObject selectedObject in selectionSet)
                    {
                        if (selectedObject != null)
                        {
                            // An exception on one entity is swallowed so the remaining entities
                            // are still exported. Entities that are not lines, arcs or polylines
                            // fall through and produce no output.
                            try
                            {
                                Entity entity = trans.GetObject(selectedObject.ObjectId,
                                    OpenMode.ForRead) as Entity;
                                Line line = entity as Line;
                                if (line != null)
                                {
                                    this.makeLine(line);
                                }
                                else
                                {
                                    Arc arc = entity as Arc;
                                    if (arc != null)
                                    {
                                        this.makeArc(arc);
                                    }
                                    else
                                    {
                                        Autodesk.AutoCAD.DatabaseServices.Polyline polyline =
                                            entity as Autodesk.AutoCAD.DatabaseServices.Polyline;
                                        if (polyline != null)
                                        {
                                            this.makePolyline(polyline);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    trans.Commit();

                    // The file is written only after every selected entity has been turned into
                    // text.
                    this.outputAids();
                }
            }
        }

        public void makeLine(Line theLine)
        {
            Point3d start = theLine.StartPoint;
            Point3d end = theLine.EndPoint;
            // With the invariant culture PDMS gets '.' decimals; format "F" gives its default digits,
            // while arcs use "0.##", which drops trailing zeros; e.g. 12.5 gives "12.50" here and
            // "12.5" for an arc.
            string aidObject = "AID LINE E" + start.X.ToString("F", mCulture) + "N" + start.Y.ToString("F", mCulture) +
                "U" + start.Z.ToString("F", mCulture) + " TO E" + end.X.ToString("F", mCulture) + "N" + end.Y.ToString("F", mCulture) +
                "U" + end.Z.ToString("F", mCulture) + " LINESTYLE DOTTED";
            this.mAidObjects.Add(aidObject);
        }

        public void makeArc(Arc theArc)
        {
            Point3d start = theArc.StartPoint;
            Point3d end = theArc.EndPoint;
            // Taking the parameter halfway between start and end gives a third point on the curve,
            // e.g. parameters 0 and 2 give the point at 1. The THRU point tells PDMS which way the
            // arc bends between its endpoints.
            Point3d mid = theArc.GetPointAtParameter((theArc.StartParam + theArc.EndParam) / 2);
            // "0.##" keeps at most two decimals and no trailing zeros, e.g. 3.14159 becomes "3.14"
            // and 2.0 becomes "2".
            string aidObject = "AID ARC E" + string.Format(mCulture, "{0:0.##}", start.X) + "N" + string.Format(mCulture, "{0:0.##}", start.Y) +
                "U" + string.Format(mCulture, "{0:0.##}", start.Z) + " TO E" + string.Format(mCulture, "{0:0.##}", end.X) +
                "N" + string.Format(mCulture, "{0:0.##}", end.Y) + "U" + string.Format(mCulture, "{0:0.##}", end.Z) + " THRU E" +
                string.Format(mCulture, "{0:0.##}", mid.X) + "N" + string.Format(mCulture, "{0:0.##}", mid.Y) + "U" + string.Format(mCulture, "{0:0.##}", mid.Z);
            this.mAidObjects.Add(aidObject);
        }

        public void makePolyline(Autodesk.AutoCAD.DatabaseServices.Polyline thePolyline)
        {
            DBObjectCollection entitySet = new DBObjectCollection();
            // Explode fills the collection with new entities that are not in the database, so this
            // method owns them; straight segments come back as lines and curved ones as arcs.
            thePolyline.Explode(entitySet);
            foreach (Entity entity in entitySet)
            {
                Line line = entity as Line;
                Arc arc = entity as Arc;
                if (line != null)
                {
                    this.makeLine(line);
                }
                else if (arc != null)
                {
                    this.makeArc(arc);
                }
                // Every exploded piece is disposed, including any type that was skipped, because
                // nothing else holds a reference to it.
                entity.Dispose();
            }
        }

        public void outputAids()
        {
            // As the last line, the alert runs only after all aid commands before it.
            this.mAidObjects.Add("!!alert.message('All the design aid objects have been imported to the PDMS!')");
            // WriteAllLines replaces any file already at this path, so each run overwrites the
            // previous output.
            System.IO.File.WriteAllLines(@"d:/cad2pdms.txt", this.mAidObjects);
        }
    }
}
