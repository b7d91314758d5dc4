/*
 * Builds section caps for views that have clipping planes. For each view, it takes each
 * non-deleted part occurrence the view fully shows (or every one, with CapHiddenOccurrences) and
 * each of the view's planes. CrossSection cuts the occurrence's transformed triangle mesh into
 * segments, Loops chains them into outlines, and each outline is fanned into triangles in a
 * TriangleGroups Primitives. Each cap becomes supplemental geometry in the view's
 * SectionCapGeometry, owned by the part or, with CapAssemblies, by the root assembly. Caps made as
 * temporary are kept in this instance's own list, so the same CapTool instance must both add them
 * and delete them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Services
{
    /// <summary>
    /// Closes the section cuts of views with caps.
    /// </summary>
    public interface ICapTool
    {
        /// <summary>
        /// Whether any view cuts the model, so that caps are wanted.
        /// </summary>
        bool DocumentContainsCaps(ICadDocument cadDocument);

        /// <summary>
        /// Adds to each cutting view a cap per part occurrence and cut: the cross-section
        /// outline, filled.
        /// </summary>
        void AddLightWeightViewCaps(ICadDocument cadDocument, Color capFillColor, bool usePartColor, bool temporary, ProgressTracker progressTracker);

        /// <summary>
        /// Removes the caps added as temporary.
        /// </summary>
        void DeleteTemporaryLightWeightViewCaps(ICadDocument cadDocument);
    }

    public class CapTool : ICapTool
    {
        /// <summary>
        /// Per-coordinate distance under which two cut points count as one in Same; it absorbs
        /// rounding where two triangles compute a crossing on the same edge from opposite
        /// directions.
        /// </summary>
        private const double Tolerance = 1e-6;
        /// <summary>
        /// View and cap pairs made with temporary set, held until
        /// DeleteTemporaryLightWeightViewCaps removes them.
        /// </summary>
        private readonly List<(INamedView View, CadSupplementalGeometry Cap)> temporaryCaps = new List<(INamedView, CadSupplementalGeometry)>();

        /// <summary>
        /// With capHiddenOccurrences, occurrences that the view does not show are capped too;
        /// with capAssemblies, the caps belong to the root assembly instead of the parts.
        /// </summary>
        public CapTool(bool capHiddenOccurrences, bool capAssemblies)
        {
            CapHiddenOccurrences = capHiddenOccurrences;
            CapAssemblies = capAssemblies;
        }

        public bool CapHiddenOccurrences { get; }

        public bool CapAssemblies { get; }

        public bool DocumentContainsCaps(ICadDocument cadDocument)
        {
            // The && stops before GetProduct when the document has no 3D data.
            return cadDocument.Has3DData && cadDocument.GetProduct().Views.Any(v => v.ClippingPlanes.Any());
        }

        public void AddLightWeightViewCaps(ICadDocument cadDocument, Color capFillColor, bool usePartColor, bool temporary, ProgressTracker progressTracker)
        {
            // The cast throws InvalidCastException if the product is not a CadProduct.
            var product = (CadProduct)cadDocument.GetProduct();
            var views = product.Views.Where(v => v.ClippingPlanes.Any()).ToList();
            // One progress item per cutting view; FinishedItem follows each view's occurrences.
            progressTracker.Init(views.Count);
            foreach (var view in views)
            {
                // Occurrences the evaluated view shows fully; they matter only when
                // CapHiddenOccurrences is false.
                var shown = new HashSet<ICadEntity>(product.GenerateEvaluatedNamedView(view, null).GetOnlyFullyVisibleOccurrences().Select(p => p.Key));
                foreach (var occurrence in product.Occurrences.OfType<ICadPartOccurrence>().Where(o => !o.IsDeleted && (CapHiddenOccurrences || shown.Contains(o))))
                {
                    foreach (var plane in view.ClippingPlanes)
                    {
                        // The 0-255 channels of a System.Drawing colour scale to 0-1, e.g. R = 255
                        // gives 1f and 128 gives about 0.502.
                        var color = usePartColor ? occurrence.ReferencedPart.DominantColor
                            : new Color4f(capFillColor.R / 255f, capFillColor.G / 255f, capFillColor.B / 255f, capFillColor.A / 255f);
                        var primitives = CrossSection(occurrence, plane, color);
                        // A plane that misses the mesh, or an outline too short to fill, gives no
                        // cap.
                        if (primitives == null)
                        {
                            continue;
                        }
                        var owner = CapAssemblies ? (ICadDagComponent)product.RootAssembly : occurrence.ReferencedPart;
                        // The id is "cap-", the view id and the occurrence id, e.g. view 7 and
                        // occurrence 12 give cap-7-12.
                        var cap = new CadSupplementalGeometry(product, owner, "cap-" + view.Id + "-" + occurrence.Id, SupplementalGeometryType.SupplementalGeometrySectionCap)
                        {
                            Name = "Section cap of " + occurrence.Name,
                            PublishedName = "Section cap of " + occurrence.Name,
                            VisualRepresentation = primitives,
                            SectionCapPartOccurrenceId = occurrence.Id,
                        };
                        view.SectionCapGeometry.Add(cap);
                        // Only caps made with temporary set are recorded for later deletion.
                        if (temporary)
                        {
                            temporaryCaps.Add((view, cap));
                        }
                    }
                }
                progressTracker.FinishedItem();
            }
        }

        public void DeleteTemporaryLightWeightViewCaps(ICadDocument cadDocument)
        {
            // cadDocument is not used: every recorded cap is removed from its view and marked
            // deleted, then the record is emptied, so a second call does nothing.
            foreach (var (view, cap) in temporaryCaps)
            {
                view.SectionCapGeometry.Remove(cap);
                cap.IsDeleted = true;
            }
            temporaryCaps.Clear();
        }

        /// <summary>
        /// The occurrence's mesh cut by the plane: the cut segments joined into closed outlines,
        /// each filled as a fan of triangles whose index lists pair the plane's normal (index 0)
        /// with each vertex. Null where the plane misses the mesh.
        /// </summary>
        private static Primitives.Primitives CrossSection(ICadPartOccurrence occurrence, Plane3d plane, Color4f color)
        {
            var mesh = occurrence.ReferencedPart.GetMesh();
            // Corners are transformed before they are measured against the plane, so the cut is
            // taken in the transformed space.
            var transform = occurrence.GetFullyResolvedTransform();
            var segments = new List<(Vector3d A, Vector3d B)>();
            foreach (var face in mesh.TriStripFaceList)
            {
                foreach (var triangle in Primitives.Mesh.PartMesh.Triangles(face))
                {
                    // Each triangle's vertex ids go through Vertex2PositionMap to positions, then
                    // through the occurrence transform.
                    var corners = triangle.Select(v => mesh.PositionList[mesh.Vertex2PositionMap[v]])
                        .Select(p => transform.TransformPosition(new Vector3d(p.x, p.y, p.z))).ToArray();
                    var crossings = new List<Vector3d>();
                    for (int k = 0; k < 3; k++)
                    {
                        Vector3d p = corners[k], q = corners[(k + 1) % 3];
                        double dp = plane.SignedDistance(p), dq = plane.SignedDistance(q);
                        // An edge crosses when its ends lie on different sides; a distance of
                        // exactly 0 counts as the non-negative side.
                        if ((dp < 0) != (dq < 0))
                        {
                            // Linear interpolation: dp = 2 and dq = -1 give t = 2/3, two thirds of
                            // the way from p to q; the signs differ here, so dp - dq is never 0.
                            double t = dp / (dp - dq);
                            crossings.Add(new Vector3d(p.X + (q.X - p.X) * t, p.Y + (q.Y - p.Y) * t, p.Z + (q.Z - p.Z) * t));
                        }
                    }
                    // Sign changes around a triangle's three edges are always 0 or 2, so this
                    // keeps exactly the triangles the plane passes through.
                    if (crossings.Count == 2)
                    {
                        segments.Add((crossings[0], crossings[1]));
                    }
                }
            }
            if (segments.Count == 0)
            {
                return null;
            }

            var primitives = new Primitives.Primitives();
            var normal = plane.NormalVector;
            // This single normal sits at index 0, which every normal slot in the index lists
            // refers to.
            primitives.Normals.Add(new ImmutablePrimitiveCoord(normal.X, normal.Y, normal.Z));
            var group = new PrimitiveGroup(PrimitiveType.TriangleGroups, color);
            primitives.AddPrimitiveGroup(group);
            foreach (var loop in Loops(segments))
            {
                // Each outline's points are added as new vertices; the indices are their positions
                // in primitives.Vertices.
                var indices = loop.Select(p => primitives.AddVertex(p.ToCoords3f())).ToList();
                var triangles = new List<int>();
                // Fan around the first point: loop indices a, b, c, d, e give (a,b,c), (a,c,d) and
                // (a,d,e), each vertex preceded by normal index 0.
                for (int i = 1; i + 1 < indices.Count; i++)
                {
                    triangles.AddRange(new[] { 0, indices[0], 0, indices[i], 0, indices[i + 1] });
                }
                // An outline with fewer than three points makes no triangles and is left out.
                if (triangles.Count > 0)
                {
                    primitives.AddVertexIndexList(group, triangles);
                }
            }
            return group.VertexIndexData.Count == 0 ? null : primitives;
        }

        /// <summary>
        /// Joins segments that meet end to end into outlines.
        /// </summary>
        private static IEnumerable<List<Vector3d>> Loops(List<(Vector3d A, Vector3d B)> segments)
        {
            // Segments are removed from a copy, so the caller's list stays intact.
            var left = new List<(Vector3d A, Vector3d B)>(segments);
            while (left.Count > 0)
            {
                // Each outline starts from the first unused segment and grows only from its last
                // point.
                var loop = new List<Vector3d> { left[0].A, left[0].B };
                left.RemoveAt(0);
                bool extended = true;
                while (extended)
                {
                    extended = false;
                    // Each pass takes the first segment touching the current end, appends its
                    // other point and starts the scan again.
                    for (int i = 0; i < left.Count; i++)
                    {
                        var end = loop[loop.Count - 1];
                        if (Same(left[i].A, end) || Same(left[i].B, end))
                        {
                            loop.Add(Same(left[i].A, end) ? left[i].B : left[i].A);
                            left.RemoveAt(i);
                            extended = true;
                            break;
                        }
                    }
                }
                // A closed outline ends on its start point, so that repeat is dropped; an open
                // chain is returned as it is.
                if (Same(loop[0], loop[loop.Count - 1]))
                {
                    loop.RemoveAt(loop.Count - 1);
                }
                yield return loop;
            }
        }

        private static bool Same(Vector3d a, Vector3d b)
        {
            // Each coordinate must differ by less than Tolerance.
            return System.Math.Abs(a.X - b.X) < Tolerance && System.Math.Abs(a.Y - b.Y) < Tolerance && System.Math.Abs(a.Z - b.Z) < Tolerance;
        }
    }
}
