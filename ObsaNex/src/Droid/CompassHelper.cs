/*
 * Converts between angle ranges, measures meter distances between latitude/longitude points using
 * ThinkGeo geometry, formats distances and compass directions as short text, and computes the
 * bearing from one point to another. GetAngleFromTwoVertices returns degrees in 0–360, the range
 * ToStringDirection expects. All members are static and keep no state.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite;



namespace ObsaNex.Droid
{
    static class CompassHelper
    {
        public static double RadianToDegree(double angle)
        {
            return angle * (180 / System.Math.PI);
        }

        /// <summary>
        /// Subtracts 360 only once, so 270 becomes -90 but 600 becomes 240; values at or below 180
        /// pass through unchanged.
        /// </summary>
        public static float Make180(float value)
        {
            if (value > 180)
            {
                value -= 360;
            }
            return value;
        }

        /// <summary>
        /// Adds 360 only once, so -90 becomes 270 but -400 only becomes -40.
        /// </summary>
        public static float Make360(float value)
        {
            if (value < 0)
            {
                value += 360;
            }

            return value;
        }

        /// <summary>
        /// PointShape takes longitude as X and latitude as Y, which is why the arguments are
        /// swapped here.
        /// </summary>
        public static double Distance(double lat1,double lon1,double lat2,double lon2)
        {
            PointShape first = new PointShape(lon1, lat1);
            PointShape second = new PointShape(lon2, lat2);

            return first.GetDistanceTo(second, GeographyUnit.DecimalDegree, DistanceUnit.Meter);

        }

        [Localizable(false)]
        public static string HumanReadableDistance(double distance)
        {
            string distanceText = "";

            // The unit is chosen before rounding, so 999.999 gives "1000 m" and 1500 gives "1.5
            // km"; the number is formatted with the current culture.
            if (distance < 1000)
            {
                distanceText += System.Math.Round(distance, 2) + " m";
            }
            else
            {
                distanceText += System.Math.Round(distance / 1000, 2) + " km";
            }
            return distanceText;
        }

        /// <summary>
        /// Returns direction text
        /// </summary>
        /// <param name="degree"></param>
        /// <returns></returns>
        [Localizable(false)]
        public static string ToStringDirection(double degree)
        {
            // Boundary angles fall into the cardinal sectors, so 22.5 gives "N" and 67.5 gives
            // "E", because the diagonal sectors use strict comparisons.
            if ((degree <= 360 && degree >= 337.5) || (degree >= 0 && degree <= 22.5))
            {
                return "N";
            }
            else if (degree > 22.5 && degree < 67.5)
            {
                return "NE";
            }
            else if (degree >= 67.5 && degree <= 112.5)
            {
                return "E";
            }
            else if (degree > 112.5 && degree < 157.5)
            {
                return "SE";
            }
            else if (degree >= 157.5 && degree <= 202.5)
            {
                return "S";
            }
            else if (degree > 202.5 && degree < 247.5)
            {
                return "SW";
            }
            else if (degree >= 247.5 && degree <= 292.5)
            {
                return "W";
            }
            else if (degree > 292.5 && degree < 337.5)
            {
                return "NW";
            }
            else
            {
                // Reached for negative values, values above 360 and NaN.
                return "?";
            }
        }

        /// <summary>
        /// Generates the angle between two vertices
        /// </summary>
        /// <returns> angle in degree</returns>
        public static double GetAngleFromTwoVertices(double fromLat, double fromLon, double toLat, double toLon)
        {
            // Stays 0 when both points are identical, because no branch below assigns it.
            double result = 0;

            // The differences run from the target back to the start, so an atan result is offset
            // by 180 when the start lies north of the target. A degree of longitude is cos(latitude)
            // times as long as one of latitude.
            double x = (fromLon - toLon) * System.Math.Cos(fromLat * System.Math.PI / 180);
            double y = fromLat - toLat;

            // When y is zero the slope is infinite or NaN, but radianAngle is then unused because
            // the longitude comparison decides the result.
            double slope = x / y;
            double radianAngle = System.Math.Atan(slope);

            // Example: from (0,0) to (1,-1), x = 1 and y = -1, so atan gives -45. The middle
            // branch applies, and the final step turns -45 into 315, which is northwest.
            if (fromLat > toLat)
            {
                result = 180 + CompassHelper.RadianToDegree(radianAngle);
            }
            else if (fromLat < toLat)
            {
                result = CompassHelper.RadianToDegree(radianAngle);
            }
            else
            {
                if (fromLon > toLon)
                {
                    result = 270;
                }
                else if (fromLon < toLon)
                {
                    result = 90;
                }
            }

            if (result < 0)
                result += 360;

            return result;
        }

        
    }

}
