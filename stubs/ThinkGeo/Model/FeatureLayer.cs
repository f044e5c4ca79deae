// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Layers.Layer and FeatureLayer (a layer drawing the features
// of a FeatureSource).
using System.Collections.ObjectModel;

namespace ThinkGeo.MapSuite.Layers
{
    public abstract partial class Layer
    {
        protected Layer() { IsVisible = true; Name = ""; }

        public string Name { get; set; }
        public bool IsVisible { get; set; }
        public bool IsOpen { get; protected set; }

        public void Open() { OpenCore(); IsOpen = true; }
        public void Close() { CloseCore(); IsOpen = false; }

        protected virtual void OpenCore() { }
        protected virtual void CloseCore() { }
    }

    public abstract partial class FeatureLayer : Layer
    {
        private FeatureSource _featureSource;

        public FeatureSource FeatureSource
        {
            get { return _featureSource; }
            set { _featureSource = value; QueryTools = new QueryTools(value); EditTools = new EditTools(value); }
        }

        public QueryTools QueryTools { get; private set; }
        public EditTools EditTools { get; private set; }

        public Collection<string> FeatureIdsToExclude { get { return FeatureSource.FeatureIdsToExclude; } }

        protected override void OpenCore() { FeatureSource.Open(); }
        protected override void CloseCore() { FeatureSource.Close(); }
    }
}
