// Stands in for netDxf.Tables.Layer and netDxf.Tables.TextStyle (netDxf): a named layer with its colour, a text style.
namespace netDxf.Tables
{
    public partial class Layer
    {
        public string Name { get; }
        public AciColor Color { get; set; } = new AciColor(7);

        public Layer(string name)
        {
            Name = name;
        }
    }

    public partial class TextStyle
    {
        public string Name { get; }

        public TextStyle(string name)
        {
            Name = name;
        }

        public static TextStyle Default { get; } = new TextStyle("Standard");
    }
}
