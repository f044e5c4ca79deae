using ObsaNex.Core.AltitudeGrid;
using ObsaNex.Core.Projection;
using Android.Content;
using System;
using System.ComponentModel;

namespace ObsaNex.Droid
{
	/// <summary>
	/// GPS info
	/// </summary>
	public class GpsInfo{

        /// <summary>
        /// Sbas shares the value 2 with Dgnss, so casting 2 always reads as one enum member and
        /// DiffModeString has no separate case for Sbas; the value 3 has no member and falls to the
        /// default text.
        /// </summary>
        public enum DiffentialMode { Network = 0, [Description("GPS")] Gps = 1, [Description("GNSS")] Dgnss = 2, [Description("Rtk Fixe")] RtkFixe = 4, [Description("Rtk Flottant")] RtkFlottant = 5, [Description("Rtx")] Rtx = 6, [Description("Rtx Code")] RtxCode = 7, [Description("SBAS")] Sbas = 2,[Description("XFill")] Xfill = 8, [Description("XFill Rtx")]XfillRtx = 9}



        #region « Attributs internes »
        //----------------------------------------
        /// <summary>
        /// coordonnée longitude du point (deg)
        /// </summary>
        internal double Longitude;
		/// <summary>
		/// coordonnée latitude du point (deg)
		/// </summary>
		internal double Latitude;
		/// <summary>
		/// altitude du point (m)
		/// </summary>
        private float _altHae;

        /// <summary>
        /// The getter is private, so outside code can only write the ellipsoid height. Every write
        /// clears the cached sea-level height, which makes GetZMSL recompute it from the new value.
        /// </summary>
        public float AltHae {
            private get { return _altHae; }
            set { _altHae = value; _altMsl = 0f; }
        }
        private float _altMsl;
        /// <summary>
        /// valeur du cap en degres ou 0.0 si inconnu
        /// </summary>
        internal float Bearing;
		/// <summary>
		/// valeur de la vitesse en m/s 
		/// </summary>
		internal float Speed;
		/// <summary>
		/// date de l'information
		/// </summary>
		internal DateTime DtTime;
		/// <summary>
		/// correspond a la precision horizontale (a 95%) en metre
		/// </summary>
		internal float AccuracyH;
		/// <summary>
		/// correspond a la precision verticale (a 95%) en metre
		/// </summary>
		internal float AccuracyV;

		/// <summary>
		/// precison globale (en metres)
		/// </summary>
		internal double PDop;
		/// <summary>
		/// Differential GPS status (see DiffentialMode)
		/// </summary>
		internal int DGps; 
		/// <summary>
		/// Nb of satelites
		/// </summary>
		internal int NbSatUsed;

        /// <summary>
        /// The cast never checks range, so a DGps value with no member still yields an enum value
        /// without a name.
        /// </summary>
        internal DiffentialMode DiffMode => (DiffentialMode)this.DGps;
        //---------------------------------------------
        #endregion



        public string getGPSInfo(Context context)
        {
            // Status line built from the mode text plus optional parts, e.g. "RTK 12 sat. (1.25
            // m/3 cm) PDOP: 1.8". Each part is skipped when its value is zero or below.
            var msg = this.DiffModeString(context);
            if (this.NbSatUsed > 0)
            {
                msg += $" {this.NbSatUsed} sat.";
            }
            if (this.AccuracyH > 0f)
            {
                // Above 1 m the accuracy is shown in metres. Below 0.1 m it is shown in
                // centimetres with one decimal, e.g. 0.045 gives 4.5 cm. Otherwise it is shown as
                // whole centimetres, e.g. 0.35 gives 35 cm.
                if (this.AccuracyH > 1f)
                    msg += $" ({this.AccuracyH:0.##} m";
                else if (this.AccuracyH < 0.1)
                    msg += $" ({AccuracyH * 100:0.#} cm";
                else
                    msg += $" ({AccuracyH * 100:00} cm";

                // The vertical part is only added inside the horizontal bracket, so it never shows
                // without a horizontal value.
                if (Math.Abs(this.AccuracyV) > 0.000001)
                {
                    if (this.AccuracyV > 1f)
                        msg += $"/{AccuracyV:0.##} m";
                    else if (this.AccuracyV < 0.1)
                        msg += $"/{AccuracyV * 100:0.#} cm";
                    else
                        msg += $"/{AccuracyV * 100:00} cm";
                }
                msg += ")";
            }
            if (this.PDop > 0)
            {
                msg += $" PDOP: {this.PDop:0.#}";
            }
            return msg;
        }

        /// <returns>The z HAE.</returns>
		public float GetZHAE(GridBase grilleAltitude, float hauteurAntenne)
		{

			// Zero counts as "no height" here. A true height of exactly 0 m is treated as missing,
			// and both getters then return 0.
			if (AltHae == 0 && _altMsl == 0) return 0;

			// Sea-level to ellipsoid conversion happens only when the grid covers the point. The
			// result is stored in AltHae, which also clears _altMsl.
			if (AltHae == 0 && grilleAltitude.IsCovered(this.Longitude, this.Latitude, ProjectionManager.ProjectionStyleWgs84))
			{
				this.AltHae = (float)grilleAltitude.GetGridMsl2Hae(this.Longitude, this.Latitude, _altMsl, 0.0, ProjectionManager.ProjectionStyleWgs84);
			}

			if (AltHae == 0) return 0;


			// The antenna height is subtracted so the result refers to the ground point instead of
			// the antenna.
			return AltHae - hauteurAntenne;
		}

        /// <returns>The z MSL.</returns>
		public float GetZMSL(GridBase grilleAltitude, float hauteurAntenne)
        {

            if (AltHae == 0 && _altMsl == 0) return 0;

            // on recupere les donnees de conversion
            if (_altMsl == 0 && grilleAltitude.IsCovered(this.Longitude, this.Latitude, ProjectionManager.ProjectionStyleWgs84))
            {
                // The converted value is cached in _altMsl and reused until AltHae is set again.
                _altMsl = (float)grilleAltitude.GetGridHae2Msl(this.Longitude, this.Latitude, AltHae, 0.0, 0.0, ProjectionManager.ProjectionStyleWgs84);
            }

            if (_altMsl == 0) return 0;

            return _altMsl - hauteurAntenne;
		}

        /// <summary>
        /// Retourne la description de la methode de differentiation Gps
        /// </summary>
        /// <returns>The GPS info.</returns>
        internal string DiffModeString(Context context)
		{
			switch (this.DGps) {
			case (int)DiffentialMode.Network:
				return context.GetString(Resource.String.DGpsNetwork);
			case (int)DiffentialMode.Gps:
				return context.GetString(Resource.String.DGpsGS);
			case (int)DiffentialMode.Dgnss:
                return context.GetString(Resource.String.DGpsDGPS);
            case (int)DiffentialMode.RtkFixe:
				return context.GetString(Resource.String.DGpsRtkFixe);
			case (int)DiffentialMode.RtkFlottant:
				return context.GetString(Resource.String.DGpsRtkFlottant);
			case (int)DiffentialMode.Rtx:
				return context.GetString(Resource.String.DGpsRtx);
			case (int)DiffentialMode.RtxCode:
				return context.GetString(Resource.String.DGpsRtxCode);
			case (int)DiffentialMode.Xfill:
				return context.GetString(Resource.String.DGpsXFill);
			case (int)DiffentialMode.XfillRtx:
				return context.GetString(Resource.String.DGpsXFillRtx);
			default:
				// pas de def
				return context.GetString(Resource.String.DGpsNodef);
			}
		}

		/// <summary>
		/// Indique si les valeurs sont bien remplies
		/// </summary>
		/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
		internal bool IsValid()
		{
			// A point lying exactly on the equator or the prime meridian is rejected as unset.
			if (Longitude == 0.0 || Latitude == 0.0)
				return false;

			return true;
		}
	}
}
