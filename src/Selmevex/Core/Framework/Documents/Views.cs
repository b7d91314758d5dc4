using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    public enum EViewProjectionMode
    {
        Perspective,
        Orthographic,
    }

    /// <summary>
    /// Where a view's camera stands and what it sees.
    /// </summary>
    public interface ICameraSettings
    {
        Vector3d Position { get; set; }

        Vector3d ViewDirection { get; set; }

        Vector3d UpVector { get; set; }

        /// <summary>
        /// Degrees.
        /// </summary>
        double FieldOfView { get; set; }

        EViewProjectionMode Projection { get; set; }

        double TargetDistance { get; set; }

        /// <summary>
        /// The height of what an orthographic camera sees.
        /// </summary>
        double WindowSize { get; set; }

        double ClipX { get; set; }

        double ClipY { get; set; }
    }

    /// <summary>
    /// How the section cuts of a view are drawn.
    /// </summary>
    public class ClippingPlaneInfo
    {
        public double margin;

        /// <summary>
        /// Occurrences the cuts do not cut.
        /// </summary>
        public List<int> disabledClippingOccurrenceIds = new List<int>();
    }

    /// <summary>
    /// The id of a named view.
    /// </summary>
    public struct NamedViewId
    {
        public NamedViewId(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    /// <summary>
    /// Where an occurrence stands in a view: its placement in its coordinate system.
    /// </summary>
    public class PlacementInfo
    {
        public Matrix4x4 Placement { get; set; } = new Matrix4x4();

        public Matrix4x4 CoordinateSystem { get; set; } = new Matrix4x4();
    }

    /// <summary>
    /// A view as it shows the product: which occurrences, where and in what colours.
    /// </summary>
    public interface IEvaluatedNamedView
    {
        /// <summary>
        /// The occurrences shown, each with whether all of it is shown.
        /// </summary>
        IEnumerable<KeyValuePair<ICadEntity, bool>> GetOnlyFullyVisibleOccurrences();

        IEnumerable<KeyValuePair<ICadEntity, PlacementInfo>> GetPlacement();

        IEnumerable<KeyValuePair<ICadEntity, Color4f>> GetAllColorOverrides();

        IEnumerable<KeyValuePair<ICadEntity, float>> GetAllOpacityOverrides();

        IEnumerable<ICadEntity> GetAllFlash();
    }

    /// <summary>
    /// How an occurrence moves in an animation frame.
    /// </summary>
    public class FramePlacement
    {
        public ICadOccurrence Occurrence { get; set; }

        public PlacementInfo PlacementFrom { get; set; }

        public PlacementInfo PlacementTo { get; set; }
    }

    /// <summary>
    /// The row of the work instruction table an animation belongs to, by the value of a key
    /// column.
    /// </summary>
    public class WorkInstructionBinding
    {
        public string KeyColumn { get; set; }

        public object KeyValue { get; set; }

        /// <summary>
        /// Whether the table has the key column and a row with the key value.
        /// </summary>
        public bool IsValid(DataTable table)
        {
            if (table == null || KeyColumn == null || !table.Columns.Contains(KeyColumn))
            {
                return false;
            }
            foreach (DataRow row in table.Rows)
            {
                if (Equals(row[KeyColumn], KeyValue))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The inspection plan of a product: characteristics to measure, each on a balloon.
    /// </summary>
    public class InspectionPlanningInfo
    {
        public List<InspectionCharacteristic> InspectionPlan { get; } = new List<InspectionCharacteristic>();
    }

    public class InspectionCharacteristic
    {
        /// <summary>
        /// The id the characteristic's balloon carries as its name.
        /// </summary>
        public System.Guid Id { get; set; }

        public string Number { get; set; }

        public InspectionDetails Details { get; set; } = new InspectionDetails();

        public INamedView AssociatedView { get; set; }

        public ICameraSettings CameraSettings { get; set; }

        /// <summary>
        /// Faces and GD&amp;T occurrences the characteristic is measured on.
        /// </summary>
        public List<object> Associations { get; } = new List<object>();

        public Bitmap OriginalBitmap { get; set; }
    }

    public class InspectionDetails
    {
        public string Type { get; set; }

        public string InspectionClass { get; set; }

        public string NominalValue { get; set; }

        public string UpperSpecificationLimit { get; set; }

        public string LowerSpecificationLimit { get; set; }

        public string UpperAllowance { get; set; }

        public string LowerAllowance { get; set; }

        public string UnitDescription { get; set; }

        public bool IsKeyCharacteristic { get; set; }

        public string SpecialNote { get; set; }

        public string RequirementText { get; set; }
    }

    /// <summary>
    /// The process plan of a product: the scene of each step and the occurrences each step
    /// assigns (true) or removes (false).
    /// </summary>
    public class ProcessPlanningInfo
    {
        public Dictionary<int, SceneInfo> AdditionalSceneInfoCollection { get; } = new Dictionary<int, SceneInfo>();

        public Dictionary<int, List<System.Tuple<ICadOccurrence, bool>>> StepAssignments { get; } = new Dictionary<int, List<System.Tuple<ICadOccurrence, bool>>>();
    }

    public class SceneInfo
    {
        public ICameraSettings CameraSettings { get; set; }

        public List<ICadOccurrence> VisibleChildOccurrences { get; } = new List<ICadOccurrence>();

        public Dictionary<ICadEntity, PlacementInfo> PlacementInfo { get; } = new Dictionary<ICadEntity, PlacementInfo>();

        public Dictionary<ICadEntity, Color4f> ColorInfo { get; } = new Dictionary<ICadEntity, Color4f>();
    }

    /// <summary>
    /// The id of an entity as a GD&amp;T association records it: its kind, id, owning part and
    /// the occurrence path it was seen through.
    /// </summary>
    public class CoreEntityId
    {
        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        public int ParentId { get; set; }

        public IList<int> OccurrenceBreadcrumb { get; set; }
    }

    /// <summary>
    /// Makes the ids that associations and fingerprints record.
    /// </summary>
    public static class CoreEntityIdFactory
    {
        /// <summary>
        /// The entity's id, kind and owning part or component.
        /// </summary>
        public static CoreEntityId CreateCoreEntityId(ICadEntity entity)
        {
            int parentId = entity is ICadFace face ? face.OwnerPartId
                : entity is ICadBody body ? body.OwnerPart.Id
                : entity is ICadGdtAnnotation gdt ? gdt.OwnerComponent.Id
                : entity is ICadSupplementalGeometry geometry ? geometry.OwnerComponent?.Id ?? 0
                : 0;
            return new CoreEntityId { EntityType = entity.TypeOfEntity, EntityId = entity.Id, ParentId = parentId };
        }

        /// <summary>
        /// The entity as seen in the occurrence: its id with the occurrence's path.
        /// </summary>
        public static CoreEntityId CreateCoreEntityId(ICadEntity entity, ICadComponentOccurrence occurrence)
        {
            var id = CreateCoreEntityId(entity);
            id.OccurrenceBreadcrumb = occurrence?.BreadCrumbPath.Path.ToList();
            return id;
        }

        public static CoreEntityId CreateCoreEntityId(ICadComponentOccurrence occurrence)
        {
            var id = CreateCoreEntityId((ICadEntity)occurrence);
            id.OccurrenceBreadcrumb = occurrence.BreadCrumbPath.Path.ToList();
            return id;
        }
    }

    /// <summary>
    /// A face of a part's mesh.
    /// </summary>
    public interface ICadFace : ICadEntity
    {
        int OwnerPartId { get; }

        int FacePid { get; }
    }
}
