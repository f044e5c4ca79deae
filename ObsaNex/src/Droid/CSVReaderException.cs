/*
 * Defines an ApplicationException subtype whose single constructor only forwards a message to the
 * base class.
 */
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite.Styles;
using System;
using System.Linq.Expressions;

namespace ObsaNex.Droid
{
    public class CSVReaderException : ApplicationException
    {
        public CSVReaderException(string message)
            : base(message) { }
    }
}
