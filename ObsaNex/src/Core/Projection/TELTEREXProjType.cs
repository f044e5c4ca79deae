/*
 * Names a projection definition source, None, EPSG or ESRI, valued 0 to 2.
 */
using System;
using ObsaNex.Core;
using Exception = System.Exception;

namespace ObsaNex.Core.Projection
{
    public enum TELTEREXProjType
    {
        None = 0,
        EPSG = 1,
        ESRI = 2
    }
}
