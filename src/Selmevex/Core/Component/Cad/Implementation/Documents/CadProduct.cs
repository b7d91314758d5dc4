using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public class CadProduct : ICadProduct
    {
        private readonly Func<int> allocateId;
        private readonly Dictionary<int, ICadEntity> entities = new Dictionary<int, ICadEntity>();
        private readonly List<ICadOccurrence> occurrences = new List<ICadOccurrence>();

        /// <summary>
        /// Entity ids come from the document, so they are unique across it.
        /// </summary>
        public CadProduct(Func<int> allocateId)
        {
            this.allocateId = allocateId;
            Workspace = new Workspace(this);
        }

        public Workspace Workspace { get; }

        public ICadAssembly RootAssembly { get; private set; }

        public ICadAssemblyOccurrence RootOccurrence { get; private set; }

        public IEnumerable<ICadOccurrence> AllOccurrencesExceptRoot => occurrences.Where(o => o != RootOccurrence);

        public IList<QueryInfo> Queries { get; } = new List<QueryInfo>();

        public IList<INamedView> Views { get; } = new List<INamedView>();

        public IList<IEvaluatedAnimationSequence> Animations { get; } = new List<IEvaluatedAnimationSequence>();

        public int AnimationCount => Animations.Count;

        public INamedView CreateNamedView(string name, RenderMode renderMode, int actionId, ICadDagComponent component)
        {
            var view = new CadNamedView(this, name, renderMode, component) { ActionId = actionId };
            Views.Add(view);
            return view;
        }

        public int Register(ICadEntity entity)
        {
            int id = allocateId();
            entities[id] = entity;
            return id;
        }

        public ICadEntity EntityById(int id) => entities.TryGetValue(id, out ICadEntity entity) ? entity : null;

        public ICadAssembly CreateRootAssembly()
        {
            RootAssembly = CreateCadAssembly();
            RootAssembly.Name = "My Assembly";
            return RootAssembly;
        }

        public ICadAssembly CreateCadAssembly() => new CadAssembly(this);

        public ICadPart CreateCadPart() => new CadPart(this);

        public ICadInstance CreateCadInstance() => new CadInstance(this);

        public void RebuildOccurrenceTree()
        {
            foreach (var occurrence in occurrences)
            {
                entities.Remove(occurrence.Id);
            }
            occurrences.Clear();
            RootOccurrence = RootAssembly == null ? null : (ICadAssemblyOccurrence)AddOccurrence(null, null, RootAssembly);
        }

        public IEnumerable<IDynamicObject> GetDynamicObjectCollectionForExport(DynamicObjectTypeId objectTypeId)
        {
            var used = AllOccurrencesExceptRoot.OfType<ICadComponentOccurrence>().ToList();
            if (objectTypeId == StandardDynamicObjectTypes.OccurrenceType.Id)
            {
                return AllOccurrencesExceptRoot.ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.ComponentOccurrenceType.Id)
            {
                return used;
            }
            if (objectTypeId == StandardDynamicObjectTypes.ComponentType.Id)
            {
                return used.Select(o => o.DagComponent).Distinct().ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.InstanceType.Id)
            {
                return used.Select(o => o.Instance).Distinct().ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.ViewType.Id)
            {
                return Views.ToList();
            }
            if (objectTypeId == StandardDynamicObjectTypes.WorkspaceType.Id)
            {
                return new IDynamicObject[] { Workspace };
            }
            return new IDynamicObject[0];
        }

        public void ApplyOccurrenceOverrideColorMap(Dictionary<CadDocBreadCrumbPath, Color4f> colorMap)
        {
            foreach (var occurrence in occurrences.OfType<ICadComponentOccurrence>())
            {
                if (colorMap.TryGetValue(occurrence.BreadCrumbPath, out Color4f colour))
                {
                    occurrence.OverrideColor = colour;
                }
            }
        }

        private CadComponentOccurrence AddOccurrence(CadAssemblyOccurrence parent, ICadInstance instance, ICadDagComponent component)
        {
            if (!(component is ICadAssembly assembly))
            {
                var partOccurrence = new CadPartOccurrence(this, parent, instance, (ICadPart)component);
                occurrences.Add(partOccurrence);
                return partOccurrence;
            }
            var assemblyOccurrence = new CadAssemblyOccurrence(this, parent, instance, assembly);
            occurrences.Add(assemblyOccurrence);
            foreach (var child in assembly.Instances)
            {
                AddOccurrence(assemblyOccurrence, child, child.ReferencedEntity);
            }
            return assemblyOccurrence;
        }
    }
}
