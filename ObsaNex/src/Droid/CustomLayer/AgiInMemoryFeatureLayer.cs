/*
 * In-memory map feature layer with no behaviour of its own. It only adds public fields that tie
 * its features to an AgiDocument and an fdiClass.
 */
using ObsaNex.file.agi;
using ObsaNex.file.fdi;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Drawing;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite.Styles;

namespace ObsaNex.Droid.CustomLayer
{
    public class AgiInMemoryFeatureLayer : InMemoryFeatureLayer
    {
        public AgiDocument agiDocument;
        public fdiClass agiClass;

        public AgiInMemoryFeatureLayer()
        {

        }
    }
}
