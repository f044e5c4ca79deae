// Stands in for netDxf.Blocks.Block (netDxf): a block definition with its entities and attribute definitions.
using System;
using System.Collections.Generic;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf.Blocks
{
    public partial class Block
    {
        /// <summary>
        /// The base point is always written as the origin here; netDxf's Block has an Origin
        /// property and writes that instead.
        /// </summary>
        public string Name { get; }
        public Layer Layer { get; set; }
        public List<EntityObject> Entities { get; } = new List<EntityObject>();
        public AttributeDefinitionDictionary AttributeDefinitions { get; } = new AttributeDefinitionDictionary();

        public Block(string name)
        {
            Name = name;
        }

        internal void Write(DxfWriter w)
        {
            string layer = Layer?.Name ?? "0";
            w.Pair(0, "BLOCK"); w.Pair(8, layer); w.Pair(2, Name);
            w.Pair(70, AttributeDefinitions.Count > 0 ? 2 : 0);
            w.Point(10, new Vector3());
            w.Pair(3, Name);
            foreach (var e in Entities) e.Write(w);
            foreach (var a in AttributeDefinitions) a.Write(w);
            w.Pair(0, "ENDBLK"); w.Pair(8, layer);
        }
    }

    /// <summary>Attribute definitions by tag, in the order they were added; a second one with the same tag is refused.</summary>
    public partial class AttributeDefinitionDictionary : IEnumerable<AttributeDefinition>
    {
        private readonly List<AttributeDefinition> _items = new List<AttributeDefinition>();
        public int Count => _items.Count;

        public void Add(AttributeDefinition item)
        {
            if (_items.Exists(a => a.Tag == item.Tag))
                throw new ArgumentException("An attribute definition with the tag " + item.Tag + " already exists.");
            _items.Add(item);
        }

        public IEnumerator<AttributeDefinition> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
