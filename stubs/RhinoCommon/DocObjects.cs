// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: the document's tables and their objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects
{
    public enum ObjectMaterialSource { MaterialFromLayer, MaterialFromObject, MaterialFromParent }

    public sealed class Layer
    {
        public string Name { get; set; } = string.Empty;
        public Color Color { get; set; } = Color.Black;
        public Guid ParentLayerId { get; set; }
        public Guid Id { get; internal set; }
        public string FullPath { get; internal set; }
    }

    public sealed class LayerTable
    {
        private readonly List<Layer> _layers = new List<Layer>();

        public int Count => _layers.Count;
        public Layer this[int index] => _layers[index];

        public int Add(Layer layer)
        {
            var parent = _layers.FirstOrDefault(l => l.Id == layer.ParentLayerId);
            if (layer.ParentLayerId != Guid.Empty && parent == null) return -1;

            // Unlike Rhino, which returns -1 for an invalid name or one already used under the
            // same parent, this stub accepts duplicate and any names.
            layer.Id = Guid.NewGuid();
            layer.FullPath = parent == null ? layer.Name : parent.FullPath + "::" + layer.Name;
            _layers.Add(layer);
            return _layers.Count - 1;
        }

        /// <summary>Finds a layer by its full path, "Parent::Child", resolved through the parents.</summary>
        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            int index = _layers.FindIndex(l => string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? notFoundReturnValue : index;
        }
    }

    public sealed class ObjectAttributes
    {
        private NameValueCollection _userStrings = new NameValueCollection();

        public int LayerIndex { get; set; }
        public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;
        public int MaterialIndex { get; set; } = -1;
        public Dictionary<Guid, int> MaterialRefs { get; private set; } = new Dictionary<Guid, int>();

        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            _userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => _userStrings[key];
        public NameValueCollection GetUserStrings() => new NameValueCollection(_userStrings);

        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy._userStrings = GetUserStrings();
            copy.MaterialRefs = new Dictionary<Guid, int>(MaterialRefs);
            return copy;
        }
    }

    public sealed class RhinoObject
    {
        internal bool Selected;

        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; internal set; }
    }

    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);

        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var obj = new RhinoObject(geometry, (attributes ?? new ObjectAttributes()).Duplicate());
            _objects.Add(obj);
            return obj.Id;
        }

        public bool Select(Guid objectId)
        {
            var obj = _objects.FirstOrDefault(o => o.Id == objectId);
            if (obj == null) return false;
            obj.Selected = true;
            return true;
        }

        /// <summary>
        /// Both flags are ignored in this stub, which has no lights or grips, whereas Rhino uses
        /// them to include those objects.
        /// </summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.Selected).ToList();

        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet)
        {
            var obj = _objects.FirstOrDefault(o => o.Id == objectId);
            if (obj == null || newAttributes == null) return false;
            obj.Attributes = newAttributes.Duplicate();
            return true;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Material
    {
        public string Name { get; set; } = string.Empty;
        public Color DiffuseColor { get; set; } = Color.White;
        public Color SpecularColor { get; set; } = Color.White;
        public Guid RenderMaterialInstanceId { get; set; }

        internal Material Duplicate() => (Material)MemberwiseClone();
    }

    public sealed class MaterialTable
    {
        private readonly List<Material> _materials = new List<Material>();

        public int Count => _materials.Count;
        public Material this[int index] => _materials[index];

        public int Find(string materialName, bool ignoreDeletedMaterials) =>
            _materials.FindIndex(m => string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase));

        public int Add(Material material)
        {
            _materials.Add(material.Duplicate());
            return _materials.Count - 1;
        }

        public bool Modify(Material newSettings, int materialIndex, bool quiet)
        {
            if (newSettings == null || materialIndex < 0 || materialIndex >= _materials.Count) return false;
            _materials[materialIndex] = newSettings.Duplicate();
            return true;
        }
    }

    public sealed class RenderMaterialTable
    {
        private readonly List<RenderMaterial> _materials = new List<RenderMaterial>();

        public int Count => _materials.Count;
        public RenderMaterial this[int index] => _materials[index];

        public bool Add(RenderMaterial material)
        {
            if (material == null || _materials.Contains(material)) return false;
            _materials.Add(material);
            return true;
        }
    }
}
