// Declarations of the Inventor automation interfaces that src/Inventor does not hold, with the
// members the Inventor Advanced MBD import calls. Inventor itself (the host program) is not here:
// these only let the import compile; Mono has no COM activation, so no Inventor is reached.
namespace Inventor
{
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The kinds of automation objects the import tells apart.
    /// </summary>
    public enum ObjectTypeEnum
    {
        /// <summary>
        /// Each member here takes its position as its value (0, 1, 2, ...), unlike the library,
        /// where each member has its own fixed value. A number from this stub's enums does not
        /// match the library's, so it must not be stored or compared with one.
        /// </summary>
        kAngularModelDimensionObject,
        kAssemblyComponentDefinitionObject,
        kDiameterModelDimensionObject,
        kFaceObject,
        kLinearModelDimensionObject,
        kModelCompositeAnnotationObject,
        kModelDatumIdentifierObject,
        kModelFeatureControlFrameObject,
        kModelGeneralNoteObject,
        kModelHoleThreadNoteObject,
        kModelLeaderNoteObject,
        kModelSurfaceTextureSymbolObject,
        kPartComponentDefinitionObject,
        kRadiusModelDimensionObject,
        kSheetMetalComponentDefinitionObject,
        kSketchArc3DObject,
        kSketchArcObject,
        kSketchCircle3DObject,
        kSketchCircleObject,
        kSketchControlPointSpline3DObject,
        kSketchControlPointSplineObject,
        kSketchEllipse3DObject,
        kSketchEllipseObject,
        kSketchEllipticalArc3DObject,
        kSketchEllipticalArcObject,
        kSketchEquationCurve3DObject,
        kSketchEquationCurveObject,
        kSketchFixedSpline3DObject,
        kSketchLine3DObject,
        kSketchLineObject,
        kSketchPoint3DObject,
        kSketchPointObject,
        kSketchSpline3DObject,
        kSketchSplineObject,
    }

    public enum AppearanceSourceTypeEnum
    {
        kPartAppearance,
        kOverrideAppearance,
        kComponentOccurrenceAppearance,
    }

    public enum AssetValueTypeEnum
    {
        kAssetValueTypeColor,
        kAssetValueTypeFloat,
        kAssetValueTypeString,
    }

    public enum BOMStructureEnum
    {
        kDefaultBOMStructure,
        kNormalBOMStructure,
        kPhantomBOMStructure,
        kReferenceBOMStructure,
        kPurchasedBOMStructure,
        kInseparableBOMStructure,
        kVariesBOMStructure,
    }

    public enum DesignViewTypeEnum
    {
        kMasterDesignViewType,
        kPublicDesignViewType,
        kTransientDesignViewType,
    }

    public enum DocumentTypeEnum
    {
        kPartDocumentObject,
        kAssemblyDocumentObject,
    }

    public enum SectionViewTypeEnum
    {
        kNoSectionViewType,
        kHalfSectionViewType,
    }

    public enum UnitsTypeEnum
    {
        kCentimeterLengthUnits,
        kMillimeterLengthUnits,
        kInchLengthUnits,
    }

    /// <summary>
    /// No interface here carries the ComImport and Guid attributes that the library's interop
    /// interfaces have, so a COM object could not be cast to these types.
    /// </summary>
    public interface Camera
    {
        Point Eye { get; set; }

        Point Target { get; set; }

        UnitVector UpVector { get; set; }

        bool Perspective { get; set; }

        void GetExtents(out double Width, out double Height);

        void ApplyWithoutTransition();
    }

    public interface Color
    {
        byte Red { get; set; }

        byte Green { get; set; }

        byte Blue { get; set; }

        void GetColor(out byte Red, out byte Green, out byte Blue);
    }

    public interface AssetValue
    {
        string Name { get; }

        AssetValueTypeEnum ValueType { get; }
    }

    public interface ColorAssetValue : AssetValue
    {
        Color Value { get; }
    }

    public interface Document
    {
        string DisplayName { get; }

        string FullFileName { get; }

        object Parent { get; }
    }

    // The document as the transaction manager takes it.
    public interface _Document : Document
    {
    }

    public interface Documents
    {
        /// <summary>
        /// The stub returns object, where the library returns a Document. OpenVisible must be
        /// passed here, where the library lets it default.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        object Open(string FullDocumentName, bool OpenVisible);
    }

    public interface ComponentDefinition
    {
        ObjectTypeEnum Type { get; }

        BOMStructureEnum BOMStructure { get; }

        Document Document { get; }
    }

    public interface DocumentDescriptor
    {
        string FullDocumentName { get; }
    }

    public interface ComponentOccurrence
    {
        string Name { get; }

        bool Visible { get; }

        bool Excluded { get; }

        bool Suppressed { get; }

        bool Flexible { get; }

        bool HasBodyOverride { get; }

        string ActivePositionalRepresentation { get; }

        ComponentDefinition Definition { get; }

        DocumentTypeEnum DefinitionDocumentType { get; }

        DocumentDescriptor ReferencedDocumentDescriptor { get; }

        ComponentOccurrence ParentOccurrence { get; }

        ComponentOccurrencesEnumerator SubOccurrences { get; }

        SurfaceBodies SurfaceBodies { get; }

        Matrix Transformation { get; }

        AppearanceSourceTypeEnum AppearanceSourceType { get; }

        Asset Appearance { get; }

        bool OccurrencePropertySetsEnabled { get; }

        PropertySets OccurrencePropertySets { get; }

        void CreateGeometryProxy(object Geometry, out object Result);
    }

    // An occurrence as seen from a higher assembly.
    public interface ComponentOccurrenceProxy : ComponentOccurrence
    {
        ComponentOccurrence NativeObject { get; }
    }

    public interface ComponentOccurrences : IEnumerable
    {
        int Count { get; }
    }

    public interface ComponentOccurrencesEnumerator : IEnumerable
    {
        int Count { get; }
    }

    public interface CurveEvaluator
    {
        void GetParamExtents(out double MinParam, out double MaxParam);

        void GetStrokes(double FromParam, double ToParam, double Tolerance, out int VertexCount, out double[] VertexCoordinates);
    }

    public interface DesignViewRepresentation
    {
        string Name { get; }

        DesignViewTypeEnum DesignViewType { get; }

        Camera Camera { get; }

        void Activate();

        void GetSectionViewInfo(out SectionViewTypeEnum SectionType, out Plane StartPlane, out Plane EndPlane);
    }

    public interface Plane
    {
        Point RootPoint { get; }

        UnitVector Normal { get; }
    }

    public interface Face
    {
        int TransientKey { get; }

        SurfaceBody SurfaceBody { get; }

        AppearanceSourceTypeEnum AppearanceSourceType { get; }

        Asset Appearance { get; }

        void GetExistingFacets(double Tolerance, out int VertexCount, out int FacetCount, out double[] VertexCoordinates, out double[] NormalVectors, out int[] VertexIndices);

        void CalculateFacets(double Tolerance, out int VertexCount, out int FacetCount, out double[] VertexCoordinates, out double[] NormalVectors, out int[] VertexIndices);
    }

    public interface Faces : IEnumerable
    {
        int Count { get; }
    }

    public interface FaceCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface ObjectCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface FileOpenOptions
    {
        bool SkipAllUnresolvedFilesInAssembly { get; set; }

        bool SkipAllUnresolvedFilesInDrawing { get; set; }

        bool SkipAllUnresolvedFilesInPart { get; set; }
    }

    public interface FileOptions
    {
        FileOpenOptions FileOpenOptions { get; }
    }

    public interface GeometryIntent
    {
        dynamic Geometry { get; }
    }

    public interface GraphicsCoordinateSet
    {
        void GetCoordinates(ref double[] Coordinates);
    }

    public interface GraphicsIndexSet
    {
        void GetIndices(ref int[] Indices);
    }

    public interface GraphicsNormalSet
    {
        void GetNormals(ref double[] Normals);
    }

    public interface ModelDimensionDefinition
    {
        ModelAnnotationText Text { get; }
    }

    public interface ModelToleranceFeature
    {
        FaceCollection AllFaces { get; }
    }

    public interface ObjectVisibility
    {
        bool Annotations3D { get; }

        bool ComponentAnnotations3D { get; }

        bool OriginWorkAxes { get; }

        bool OriginWorkPlanes { get; }

        bool OriginWorkPoints { get; }

        bool UserWorkAxes { get; }

        bool UserWorkPlanes { get; }

        bool UserWorkPoints { get; }

        bool Sketches { get; }

        bool Sketches3D { get; }
    }

    /// <summary>
    /// This stub declares the type apart from ComponentDefinition, whereas in the library it
    /// derives from ComponentDefinition. Here it cannot be passed where a ComponentDefinition is
    /// expected.
    /// </summary>
    public interface PartComponentDefinition
    {
        ObjectTypeEnum Type { get; }

        object Document { get; }

        SurfaceBodies SurfaceBodies { get; }

        WorkSurfaces WorkSurfaces { get; }

        MeshFeatureSets MeshFeatureSets { get; }

        ModelAnnotations ModelAnnotations { get; }

        RepresentationsManager RepresentationsManager { get; }

        PlanarSketches Sketches { get; }

        Sketches3D Sketches3D { get; }

        WorkAxes WorkAxes { get; }

        WorkPlanes WorkPlanes { get; }

        WorkPoints WorkPoints { get; }
    }

    public interface UnitsOfMeasure
    {
        UnitsTypeEnum LengthUnits { get; }
    }

    public interface PartDocument : Document
    {
        PartComponentDefinition ComponentDefinition { get; }

        AppearanceSourceTypeEnum AppearanceSourceType { get; }

        Asset ActiveAppearance { get; }

        PropertySets PropertySets { get; }

        UnitsOfMeasure UnitsOfMeasure { get; }

        Views Views { get; }

        ObjectVisibility ObjectVisibility { get; }
    }

    public interface PlanarSketch
    {
        string Name { get; }

        bool Visible { get; }

        bool Consumed { get; }

        SketchEntities SketchEntities { get; }

        TextBoxes TextBoxes { get; }
    }

    public interface PlanarSketches : IEnumerable
    {
        int Count { get; }
    }

    public interface Sketch3D
    {
        string Name { get; }

        bool Visible { get; }

        bool Consumed { get; }

        SketchEntities3D SketchEntities3D { get; }
    }

    public interface Sketches3D : IEnumerable
    {
        int Count { get; }
    }

    public interface SketchEntity
    {
        ObjectTypeEnum Type { get; }

        bool Construction { get; }
    }

    public interface SketchEntities : IEnumerable
    {
    }

    public interface SketchEntity3D
    {
        ObjectTypeEnum Type { get; }

        bool Construction { get; }
    }

    public interface SketchEntities3D : IEnumerable
    {
    }

    public interface TextBox
    {
        Color Color { get; }

        string FormattedText { get; }

        void GetFacetsInfo(out int VertexCount, out int FacetCount, out double[] VertexCoordinates, out int[] VertexIndices);
    }

    public interface TextBoxes : IEnumerable
    {
    }

    public interface Point
    {
        void GetPointData(ref double[] Coords);

        void TransformBy(Matrix Matrix);
    }

    public interface UnitVector
    {
        void GetUnitVectorData(ref double[] Coords);

        void TransformBy(Matrix Matrix);
    }

    public interface Property
    {
        int PropId { get; }

        string Name { get; }

        object Value { get; }
    }

    public interface PropertySet : IEnumerable
    {
        string InternalName { get; }

        void GetPropertyInfo(out int[] PropIds, out string[] PropNames, out object[] PropValues);
    }

    public interface PropertySets : IEnumerable
    {
    }

    public interface RepresentationsManager
    {
        DesignViewRepresentation ActiveDesignViewRepresentation { get; }

        DesignViewRepresentations DesignViewRepresentations { get; }
    }

    public interface DesignViewRepresentations : IEnumerable
    {
    }

    public interface SoftwareVersion
    {
        string DisplayVersion { get; }
    }

    public interface SurfaceBody
    {
        string Name { get; }

        bool Visible { get; }

        bool IsSolid { get; }

        Faces Faces { get; }

        ComponentDefinition ComponentDefinition { get; }

        AppearanceSourceTypeEnum AppearanceSourceType { get; }

        Asset Appearance { get; }

        PartFeature CreatedByFeature { get; }

        ObjectCollection GetFaceColors(Faces Faces);

        void GetExistingFacetTolerances(out int ToleranceCount, out double[] ExistingTolerances);
    }

    public interface PartFeature
    {
        AppearanceSourceTypeEnum AppearanceSourceType { get; }

        Asset Appearance { get; }
    }

    public interface SurfaceBodies : IEnumerable
    {
        int Count { get; }
    }

    public interface Transaction
    {
        void End();

        void Abort();
    }

    public interface TransactionManager
    {
        Transaction StartTransaction(_Document Document, string DisplayName);
    }

    public interface TransientObjects
    {
        Camera CreateCamera();
    }

    public interface View
    {
        Camera Camera { get; }
    }

    public interface Views : IEnumerable
    {
    }

    public interface WorkAxis
    {
        string Name { get; }

        bool Visible { get; }

        bool Construction { get; }

        bool IsCoordinateSystemElement { get; }

        void GetSize(out Point StartPoint, out Point EndPoint);
    }

    public interface WorkAxes : IEnumerable
    {
    }

    public interface WorkPlane
    {
        string Name { get; }

        bool Visible { get; }

        bool Construction { get; }

        bool IsCoordinateSystemElement { get; }

        void GetPosition(out Point RootPoint, out UnitVector XAxis, out UnitVector YAxis);

        void GetSize(out Point MinPoint, out Point MaxPoint);
    }

    public interface WorkPlanes : IEnumerable
    {
    }

    public interface WorkPoint
    {
        string Name { get; }

        bool Visible { get; }

        bool Construction { get; }

        bool IsCoordinateSystemElement { get; }

        Point Point { get; }
    }

    public interface WorkPoints : IEnumerable
    {
    }

    public interface SketchArc : SketchEntity
    {
        /// <summary>
        /// Geometry3d is typed dynamic here, so member calls on it bind at run time. In the library
        /// each sketch entity gives a fixed geometry type, for example an arc type for an arc.
        /// </summary>
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchCircle : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchControlPointSpline : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchEllipse : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchEllipticalArc : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchEquationCurve : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchLine : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchSpline : SketchEntity
    {
        dynamic Geometry3d { get; }

        Color OverrideColor { get; }
    }

    public interface SketchArc3D : SketchEntity3D
    {
        /// <summary>
        /// As with the 2D entities, the stub types Geometry as dynamic, where the library gives
        /// each 3D sketch entity a fixed geometry type, so calls on it bind only at run time.
        /// </summary>
        dynamic Geometry { get; }
    }

    public interface SketchCircle3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchControlPointSpline3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchEllipse3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchEllipticalArc3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchEquationCurve3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchFixedSpline3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchLine3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface SketchSpline3D : SketchEntity3D
    {
        dynamic Geometry { get; }
    }

    public interface ModelDatumIdentifier : ModelAnnotation
    {
        ModelDatumIdentifierDefinition Definition { get; }
    }

    public interface ModelFeatureControlFrame : ModelAnnotation
    {
        ModelFeatureControlFrameDefinition Definition { get; }
    }

    public interface ModelHoleThreadNote : ModelAnnotation
    {
        ModelHoleThreadNoteDefinition Definition { get; }
    }

    public interface ModelLeaderNote : ModelAnnotation
    {
        ModelLeaderNoteDefinition Definition { get; }
    }

    public interface ModelSurfaceTextureSymbol : ModelAnnotation
    {
        ModelSurfaceTextureSymbolDefinition Definition { get; }
    }

    public interface DiameterModelDimension : ModelAnnotation
    {
        DiameterModelDimensionDefinition Definition { get; }
    }

    public interface RadiusModelDimension : ModelAnnotation
    {
        RadiusModelDimensionDefinition Definition { get; }
    }

    public interface DiameterModelDimensionDefinition : ModelDimensionDefinition
    {
        GeometryIntent Intent { get; }
    }

    public interface RadiusModelDimensionDefinition : ModelDimensionDefinition
    {
        GeometryIntent Intent { get; }
    }

    public interface ModelDatumIdentifierDefinition
    {
        string DatumText { get; }

        GeometryIntent Intent { get; }
    }

    public interface ModelFeatureControlFrameDefinition
    {
        bool AllAround { get; }

        string TopNotes { get; }

        GeometryIntent Intent { get; }
    }

    public interface ModelHoleThreadNoteDefinition
    {
        ModelAnnotationText Text { get; }

        GeometryIntent Intent { get; }
    }

    public interface ModelLeaderNoteDefinition
    {
        ModelAnnotationText Text { get; }

        GeometryIntent Intent { get; }
    }

    public interface ModelSurfaceTextureSymbolDefinition
    {
        string AdditionalProductionMethod { get; }

        string AdditionalRoughness { get; }

        string AdditionalSamplingLength { get; }

        string MachiningAllowance { get; }

        string MaximumRoughness { get; }

        string MinimumRoughness { get; }

        string ProductionMethod { get; }

        string SamplingLength { get; }

        string SurfaceWaviness { get; }

        GeometryIntent Intent { get; }
    }
}
