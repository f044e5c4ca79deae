/*
 * Loads a regular height-correction grid from a text file and uses it to move altitudes between
 * HAE and MSL. The constructor parses a one-line header of bounds, steps, read order and layout
 * flags, then reads the remaining tokens into a column-by-row float array. Each conversion first
 * projects the caller's point through a projection to WGS84, which is cached per style, and checks
 * that it lies inside the header bounds. It then subtracts or adds a bilinearly interpolated
 * correction. Points outside the bounds keep their input height.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using ObsaNex.Core.Projection;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Core.AltitudeGrid
{
    public class MntGrid : GridBase
    {
        /// <summary>
        /// _mGrid[x, y] is the node at column x counted from _xMin and row y counted from _yMin,
        /// whatever order the file used; the readOrder loops below map each order into this layout.
        /// </summary>
        private readonly float[,] _mGrid;
        /// <summary>
        /// These starting extremes are replaced by the header values, and any parse failure makes
        /// the constructor throw, so a built grid always holds parsed bounds and steps.
        /// </summary>
        private readonly double _xMax = double.MinValue;
        private readonly double _xMin = double.MaxValue;
        private readonly double _xPas = double.MinValue;
        private readonly double _yMax = double.MinValue;
        private readonly double _yMin = double.MaxValue;
        private readonly double _yPas = double.MinValue;
        /// <summary>
        /// Last projection style seen by Projette and its conversion to WGS84; both are replaced
        /// together only when a different style comes in.
        /// </summary>
        private TELTEREXProjectionStyle _projectionStyle;
        private Proj4Projection _projectionToWgs84;

        /// <summary>
        /// Reads a MNT file and returns a grid
        /// </summary>
        /// <param name="fileName">Filename to open</param>
        /// <param name="readHeaderOnly">To read values in memory</param>
        /// <returns>MNT grid</returns>
        public MntGrid(string fileName, bool readHeaderOnly = false)
        {
            try
            {
                using (var sr = new StreamReader(fileName, Encoding.Default))
                {
                    // Read datas header
                    var s = sr.ReadLine();
                    // Collapses runs of spaces so that Split yields one token per field; for
                    // example "0   10" becomes "0 10".
                    while (s.Contains("  ")) // remove double spaces
                    {
                        s = s.Replace("  ", " ");
                    }

                    // Tokens 0 to 10 are fixed fields: the bounds, the steps, the read order, the
                    // coordinate flag, the values per node, the trailing-value flag and the
                    // translation; every token from 11 on belongs to the name.
                    var items = s.Split(' ');

                    // Read datas grid

                    _xMin = double.Parse(items[0], CultureInfo.InvariantCulture);
                    _xMax = double.Parse(items[1], CultureInfo.InvariantCulture);
                    _yMin = double.Parse(items[2], CultureInfo.InvariantCulture);
                    _yMax = double.Parse(items[3], CultureInfo.InvariantCulture);
                    _xPas = double.Parse(items[4], CultureInfo.InvariantCulture);
                    _yPas = double.Parse(items[5], CultureInfo.InvariantCulture);

                    // Selects one of the five traversal orders below; any other value throws only
                    // after the data has been read.
                    var readOrder = int.Parse(items[6]);
                    // When withCoordinates is set, each node carries two leading values (coordinates)
                    // before the height, so the first height is at index 2 and nodes span 3 tokens.
                    var withCoordinates = int.Parse(items[7]) > 0;
                    var nbValPerNode = int.Parse(items[8]);
                    // withTrailingValue adds one more token per node after the height.
                    var withTrailingValue = int.Parse(items[9]) > 0;
                    var translation = double.Parse(items[10], CultureInfo.InvariantCulture);

                    Name = "";
                    // Rejoins tokens 11 onward with single spaces; for example "Geoide géométrique
                    // pour X" becomes "X" once the prefix is removed and the result trimmed.
                    for (int i = 11; i < items.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(Name))
                        {
                            Name += " ";
                        }
                        Name += items[i];
                    }

                    Name = Name.Replace("Geoide géométrique pour", "").Trim();

                    // Checked before any grid value is read, so an unsupported file fails even
                    // when readHeaderOnly is set.
                    if (nbValPerNode != 1)
                        throw new ApplicationException(string.Format("Unable to read '{0}', unsupported nbValPerNode ({1})", fileName, nbValPerNode));

                    if (translation != 0)
                        throw new ApplicationException(string.Format("Unable to read '{0}', unsupported TranlationValue ({1})", fileName, translation));

                    // Header-only reads leave _mGrid null, so only Name and the bounds are usable;
                    // conversions at covered points need the full read.
                    if (readHeaderOnly)
                        return;

                    // On lit toutes les lignes
                    var col = 1 + (int)Math.Round((_xMax - _xMin) / _xPas);
                    var row = 1 + (int)Math.Round((_yMax - _yMin) / _yPas);
                    _mGrid = new float[col, row];

                    // The whole body is flattened to single-space tokens, so line breaks carry no
                    // meaning and values are consumed purely in sequence; extra trailing tokens
                    // are ignored.
                    var all = sr.ReadToEnd();
                    all = all.Replace("\r", " ");
                    all = all.Replace("\n", " ");
                    all = all.Replace("\t", " ");
                    while (all.Contains("  ")) // remove double spaces
                    {
                        all = all.Replace("  ", " ");
                    }
                    var mnts = all.Trim().Split(' ');

                    // decal is the index of the next height token and step is the number of tokens
                    // per node; with coordinates and a trailing value, heights sit at tokens 2, 6,
                    // 10 and so on.
                    var decal = withCoordinates ? 2 : 0;
                    var step = withCoordinates ? 3 : 1;

                    if (withTrailingValue)
                        step++;
                    // Order 1 reads column by column from the first column, each column from row 0
                    // upward.
                    if (readOrder == 1)
                    {
                        for (int x = 0; x < col; x++)
                        {
                            for (int y = 0; y < row; y++)
                            {
                                _mGrid[x, y] = float.Parse(mnts[decal], CultureInfo.InvariantCulture);
                                decal += step;
                            }
                        }
                    }
                    else if (readOrder == 2)
                    {
                        // Order 2 reads row by row, with the first file row stored as the top row
                        // (row - 1) and later rows going downward; each row runs from the first
                        // column.
                        for (int y = 0; y < row; y++)
                        {
                            for (int x = 0; x < col; x++)
                            {
                                _mGrid[x, row - y - 1] = float.Parse(mnts[decal], CultureInfo.InvariantCulture);
                                decal += step;
                            }
                        }
                    }
                    else if (readOrder == 3)
                    {
                        // Order 3 reads column by column, each column stored from the top row
                        // downward.
                        for (int x = 0; x < col; x++)
                        {
                            for (int y = 0; y < row; y++)
                            {
                                _mGrid[x, row - y - 1] = float.Parse(mnts[decal], CultureInfo.InvariantCulture);
                                decal += step;
                            }
                        }
                    }
                    else if (readOrder == 4)
                    {
                        // Order 4 reads row by row from row 0 upward, each row from the first
                        // column.
                        for (int y = 0; y < row; y++)
                        {
                            for (int x = 0; x < col; x++)
                            {
                                _mGrid[x, y] = float.Parse(mnts[decal], CultureInfo.InvariantCulture);
                                decal += step;
                            }
                        }
                    }
                    else if (readOrder == 5)
                    {
                        // Order 5 reads row by row from row 0, filling each row from the last
                        // column back to the first.
                        for (int y = 0; y < row; y++)
                        {
                            for (int x = 0; x < col; x++)
                            {
                                _mGrid[col - x - 1, y] = float.Parse(mnts[decal], CultureInfo.InvariantCulture);
                                decal += step;
                            }
                        }
                    }
                    else
                        throw new ApplicationException(string.Format("Unable to read '{0}', unsupported readOrder ({1})",
                            fileName, readOrder));
                }
            }
            catch (ApplicationException)
            {
                // Specific ApplicationException messages are passed on unchanged.
                throw;
            }
            catch (Exception)
            {
                // Any other failure becomes one generic message, for example a missing file, an
                // empty file (null first line), fewer than 11 header tokens, a bad number, or
                // fewer data tokens than the grid needs.
                throw new ApplicationException("Unable to open '" + fileName + "', file is malformed.");
            }
        }

        public override bool IsActive()
        {
            return true;
        }

        /// <summary>
        /// Indique si la grille MNT couvre le point x,y
        /// </summary>
        public override bool IsCovered(double x, double y, TELTEREXProjectionStyle proj)
        {
            double orX, orY;
            // Coverage is judged in the grid's own coordinates, so the point is projected before
            // the bounds check.
            Projette(x, y, out orX, out orY, proj);

            return IsCovered(orX, orY);
        }

        public override double GetGridHae2Msl(double x, double y, double zHae, double zIgnoredMsl, double adjustAltitude,
            TELTEREXProjectionStyle proj)
        {
            // NaN is passed straight through without projecting.
            if (double.IsNaN(zHae))
                return double.NaN;

            // On converti la coordonnée local dans le système de coordonnée du MNT
            double orX, orY;
            Projette(x, y, out orX, out orY, proj);

            if (IsCovered(orX, orY))
                return zHae - GetGridCorrection(orX, orY) + adjustAltitude;

            return zHae;
        }

        public override double GetGridMsl2Hae(double x, double y, double zMsl, double adjustAltitude,
            TELTEREXProjectionStyle proj)
        {
            if (double.IsNaN(zMsl))
                return double.NaN;

            // On converti la coordonnée local dans le système de coordonnée du MNT
            double orX, orY;
            Projette(x, y, out orX, out orY, proj);

            if (IsCovered(orX, orY))
                return zMsl + GetGridCorrection(orX, orY) - adjustAltitude;

            return zMsl;
        }

        private void Projette(double x, double y, out double x84, out double y84, TELTEREXProjectionStyle projectionStyle)
        {
            // The first call with a non-null style fills the cache; while the style stays the
            // same, the cached conversion is reused.
            if (projectionStyle != _projectionStyle)
            {
                _projectionToWgs84 = ProjectionManager.GetProjectionToWGS84(projectionStyle);
                _projectionStyle = projectionStyle;
            }

            // GetProjection returns null when the style is already WGS84, so the coordinates are
            // used as they are.
            if (_projectionToWgs84 == null)
            {
                x84 = x;
                y84 = y;
            }
            else
            {
                // On converti la coordonnée local dans le système de coordonnée du MNT
                var p = _projectionToWgs84.ConvertToExternalProjection(x, y);
                x84 = p.X;
                y84 = p.Y;
            }
        }

        /// <summary>
        /// Returns true if point is contain in MNT.
        /// </summary>
        private bool IsCovered(double x84, double y84)
        {
            // The bounds are inclusive, so points on the edges count as covered.
            return x84 >= _xMin && x84 <= _xMax && y84 >= _yMin && y84 <= _yMax;
        }

        /// <summary>
        /// Get position in XY Cyclic Grid
        /// </summary>
        private double GetGridCorrection(double x84, double y84)
        {
            //Get the point from where X and Y begins
            var unitX = (long)Math.Floor((x84 - _xMin) / _xPas);
            var unitY = (long)Math.Floor((y84 - _yMin) / _yPas);
            // A point on the east or north edge uses the last cell.
            if (unitX == _mGrid.GetLength(0) - 1) unitX--;
            if (unitY == _mGrid.GetLength(1) - 1) unitY--;

            var x1 = unitX * _xPas + _xMin;
            var y1 = unitY * _yPas + _yMin;

            //Interpolation bilinéaire
            /* Unités mobiles entre 0 et 1*/
            var tx = (x84 - x1) / _xPas;
            var ty = (y84 - y1) / _yPas;

            /* On determine les valeurs */
            var tlk = _mGrid[unitX, unitY];
            var trk = _mGrid[unitX, unitY + 1];
            var tlk1 = _mGrid[unitX + 1, unitY];
            var trk1 = _mGrid[unitX + 1, unitY + 1];
            /* Terme zmoyen */
            return (1 - tx) * (1 - ty) * tlk + (1 - tx) * ty * trk + tx * (1 - ty) * tlk1 + tx * ty * trk1;
        }
    }
}
