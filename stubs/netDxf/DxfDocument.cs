// Stands in for netDxf.DxfDocument (netDxf): holds layers, blocks and entities and writes them as DXF text
// (the plain R12 section layout: HEADER, TABLES with LTYPE/LAYER/STYLE, BLOCKS, ENTITIES).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public partial class DxfDocument
    {
        public DxfVersion Version { get; }
        public Layers Layers { get; } = new Layers();
        public BlockRecords Blocks { get; } = new BlockRecords();
        private readonly List<EntityObject> _entities = new List<EntityObject>();

        public DxfDocument(DxfVersion version)
        {
            Version = version;
            Layers.Add(new Layer("0"));
        }

        public void AddEntity(EntityObject entity)
        {
            Use(entity.Layer);
            if (entity is Insert insert && !Blocks.Contains(insert.Block.Name))
            {
                Blocks.Add(insert.Block);
                Use(insert.Block.Layer);
                foreach (var e in insert.Block.Entities) Use(e.Layer);
            }
            _entities.Add(entity);
        }

        private void Use(Layer layer)
        {
            if (layer != null && !Layers.Contains(layer.Name)) Layers.Add(layer);
        }

        public void Save(string file)
        {
            var w = new DxfWriter();
            w.Pair(0, "SECTION"); w.Pair(2, "HEADER");
            // $ACADVER is always AC1009 here, whatever Version holds; netDxf writes the version
            // the document was created with.
            w.Pair(9, "$ACADVER"); w.Pair(1, "AC1009");
            w.Pair(0, "ENDSEC");

            w.Pair(0, "SECTION"); w.Pair(2, "TABLES");
            w.Pair(0, "TABLE"); w.Pair(2, "LTYPE"); w.Pair(70, 1);
            w.Pair(0, "LTYPE"); w.Pair(2, "CONTINUOUS"); w.Pair(70, 0); w.Pair(3, "Solid line"); w.Pair(72, 65); w.Pair(73, 0); w.Pair(40, 0.0);
            w.Pair(0, "ENDTAB");
            w.Pair(0, "TABLE"); w.Pair(2, "LAYER"); w.Pair(70, Layers.Count);
            foreach (var l in Layers)
            {
                // Every layer is written with linetype CONTINUOUS and flags 0 here; netDxf writes
                // each layer's own linetype and state.
                w.Pair(0, "LAYER"); w.Pair(2, l.Name); w.Pair(70, 0); w.Pair(62, l.Color.Index); w.Pair(6, "CONTINUOUS");
            }
            w.Pair(0, "ENDTAB");
            w.Pair(0, "TABLE"); w.Pair(2, "STYLE"); w.Pair(70, 1);
            w.Pair(0, "STYLE"); w.Pair(2, TextStyle.Default.Name); w.Pair(70, 0); w.Pair(40, 0.0); w.Pair(41, 1.0); w.Pair(50, 0.0); w.Pair(71, 0); w.Pair(42, 0.2); w.Pair(3, "txt"); w.Pair(4, "");
            w.Pair(0, "ENDTAB");
            w.Pair(0, "ENDSEC");

            w.Pair(0, "SECTION"); w.Pair(2, "BLOCKS");
            foreach (var b in Blocks) b.Write(w);
            w.Pair(0, "ENDSEC");

            w.Pair(0, "SECTION"); w.Pair(2, "ENTITIES");
            foreach (var e in _entities) e.Write(w);
            w.Pair(0, "ENDSEC");
            w.Pair(0, "EOF");
            File.WriteAllText(file, w.ToString());
        }
    }

    /// <summary>Group code / value lines of a DXF file (invariant numbers).</summary>
    internal partial class DxfWriter
    {
        private readonly System.Text.StringBuilder _sb = new System.Text.StringBuilder();

        public void Pair(int code, string value)
        {
            _sb.Append(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("\r\n").Append(value).Append("\r\n");
        }

        public void Pair(int code, int value) => Pair(code, value.ToString(CultureInfo.InvariantCulture).PadLeft(6));

        public void Pair(int code, double value) => Pair(code, value.ToString("0.0###############", CultureInfo.InvariantCulture));

        public void Point(int code, Vector3 v)
        {
            Pair(code, v.X); Pair(code + 10, v.Y); Pair(code + 20, v.Z);
        }

        public override string ToString() => _sb.ToString();
    }

    public partial class Layers : IEnumerable<Layer>
    {
        private readonly List<Layer> _items = new List<Layer>();
        public int Count => _items.Count;
        public bool Contains(string name) => _items.Exists(l => string.Equals(l.Name, name, System.StringComparison.OrdinalIgnoreCase));
        public Layer Add(Layer layer)
        {
            if (!Contains(layer.Name)) _items.Add(layer);
            return this[layer.Name];
        }
        public Layer this[string name] => _items.Find(l => string.Equals(l.Name, name, System.StringComparison.OrdinalIgnoreCase));
        public IEnumerator<Layer> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class BlockRecords : IEnumerable<Block>
    {
        private readonly List<Block> _items = new List<Block>();
        public bool Contains(string name) => _items.Exists(b => string.Equals(b.Name, name, System.StringComparison.OrdinalIgnoreCase));
        public Block Add(Block block)
        {
            if (!Contains(block.Name)) _items.Add(block);
            return this[block.Name];
        }
        public Block this[string name] => _items.Find(b => string.Equals(b.Name, name, System.StringComparison.OrdinalIgnoreCase));
        public IEnumerator<Block> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace netDxf.Header
{
    public enum DxfVersion { AutoCad12, AutoCad2000, AutoCad2004, AutoCad2007, AutoCad2010, AutoCad2013, AutoCad2018 }
}
