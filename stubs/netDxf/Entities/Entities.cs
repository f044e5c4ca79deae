// Stands in for the netDxf.Entities types ExportDXF uses (netDxf): points, block inserts with attributes,
// attribute definitions and 3D polylines, each writing itself as DXF entities.
using System;
using System.Collections.Generic;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract partial class EntityObject
    {
        public Layer Layer { get; set; }
        public AciColor Color { get; set; } = AciColor.ByLayer;

        internal abstract void Write(DxfWriter w);

        private protected void Common(DxfWriter w, string type)
        {
            w.Pair(0, type);
            w.Pair(8, Layer?.Name ?? "0");
            if (Color.Index != 256) w.Pair(62, Color.Index);
        }
    }

    public partial class Point : EntityObject
    {
        public Vector3 Position { get; set; }

        public Point()
        {
        }

        public Point(double x, double y, double z)
        {
            Position = new Vector3(x, y, z);
        }

        internal override void Write(DxfWriter w)
        {
            Common(w, "POINT");
            w.Point(10, Position);
        }
    }

    [Flags]
    public enum AttributeFlags { None = 0, Hidden = 1, Constant = 2, Verify = 4, Predefined = 8 }

    public partial class AttributeDefinition : EntityObject
    {
        public string Tag { get; }
        public double Height { get; set; }
        public TextStyle Style { get; set; }
        public AttributeFlags Flags { get; set; }
        public Vector3 Position { get; set; }
        public string Value { get; set; } = "";

        public AttributeDefinition(string tag, double textHeight, TextStyle style)
        {
            // Nothing is checked here, so a null style or a height of zero or less is kept, and a
            // null style fails only when written. netDxf's constructor throws for both.
            Tag = tag;
            Height = textHeight;
            Style = style;
        }

        internal override void Write(DxfWriter w)
        {
            Common(w, "ATTDEF");
            w.Point(10, Position);
            w.Pair(40, Height);
            w.Pair(1, Value);
            w.Pair(7, Style.Name);
            w.Pair(3, Tag);
            w.Pair(2, Tag);
            w.Pair(70, (int)Flags);
        }
    }

    public partial class Attribute
    {
        public AttributeDefinition Definition { get; }
        public string Tag => Definition.Tag;
        public string Value { get; set; }
        public Vector3 Position { get; set; }

        internal Attribute(AttributeDefinition definition)
        {
            Definition = definition;
            Value = definition.Value;
            Position = definition.Position;
        }

        internal void Write(DxfWriter w, Insert owner)
        {
            w.Pair(0, "ATTRIB");
            w.Pair(8, owner.Layer?.Name ?? "0");
            if (Definition.Color.Index != 256) w.Pair(62, Definition.Color.Index);
            w.Point(10, Position);
            w.Pair(40, Definition.Height);
            w.Pair(1, Value ?? "");
            w.Pair(2, Tag);
            w.Pair(70, (int)Definition.Flags);
            w.Pair(7, Definition.Style.Name);
        }
    }

    public partial class AttributeCollection : IEnumerable<Attribute>
    {
        private readonly List<Attribute> _items = new List<Attribute>();
        internal void Add(Attribute a) => _items.Add(a);
        public int Count => _items.Count;

        /// <summary>The attribute with this tag, or null when the block defines none.</summary>
        public Attribute AttributeWithTag(string tag) => _items.Find(a => string.Equals(a.Tag, tag, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<Attribute> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Insert : EntityObject
    {
        public Block Block { get; }
        public Vector3 Position { get; set; }
        public AttributeCollection Attributes { get; } = new AttributeCollection();

        /// <summary>One attribute per definition of the block, at the definition's place and default value.</summary>
        public Insert(Block block)
        {
            Block = block;
            foreach (var def in block.AttributeDefinitions) Attributes.Add(new Attribute(def));
        }

        internal override void Write(DxfWriter w)
        {
            Common(w, "INSERT");
            if (Attributes.Count > 0) w.Pair(66, 1);
            w.Pair(2, Block.Name);
            w.Point(10, Position);
            if (Attributes.Count == 0) return;
            foreach (var a in Attributes) a.Write(w, this);
            w.Pair(0, "SEQEND"); w.Pair(8, Layer?.Name ?? "0");
        }
    }

    /// <summary>A 3D polyline (POLYLINE flag 8, plus 1 when closed, with VERTEX entities and SEQEND).</summary>
    public partial class Polyline : EntityObject
    {
        public List<Vector3> Vertexes { get; }
        public bool IsClosed { get; set; }

        public Polyline(List<Vector3> vertexes) : this(vertexes, false)
        {
        }

        public Polyline(List<Vector3> vertexes, bool isClosed)
        {
            Vertexes = new List<Vector3>(vertexes);
            IsClosed = isClosed;
        }

        internal override void Write(DxfWriter w)
        {
            Common(w, "POLYLINE");
            w.Pair(66, 1);
            w.Point(10, new Vector3());
            w.Pair(70, 8 | (IsClosed ? 1 : 0));
            foreach (var v in Vertexes)
            {
                w.Pair(0, "VERTEX"); w.Pair(8, Layer?.Name ?? "0");
                w.Point(10, v);
                w.Pair(70, 32);
            }
            w.Pair(0, "SEQEND"); w.Pair(8, Layer?.Name ?? "0");
        }
    }
}
