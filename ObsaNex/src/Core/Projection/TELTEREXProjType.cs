using System;
using ObsaNex.Core;
using Exception = System.Exception;
using xx = ThinkGeo.MapSuite.Layers;
using x = ThinkGeo.MapSuite;

namespace ObsaNex.Core.Projection
{
    /// <summary>
    /// Authority of a projection code.
    /// </summary>
    public enum TELTEREXProjType
    {
        None = 0,
        EPSG = 1,
        ESRI = 2
    }
}
