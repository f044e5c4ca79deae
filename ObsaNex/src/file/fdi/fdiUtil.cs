/*
 * Holds the keywords of the .fdi and .afs dictionary formats and a helper that cleans free text
 * before it is written.
 */
using System;
using System.Collections.Generic;

namespace ObsaNex.file.fdi
{
	public class fdiUtil
    {
        /// <summary>
        /// These strings match the literals that fdiDicco's readers and writers switch on;
        /// fdi_Dictionary is the second field of the .fdi header.
        /// </summary>
        public const string fdi_Dictionary = "Dictionary";
        public const string fdi_point = "point";
        public const string fdi_line = "line";
        public const string fdi_area = "area";


		public const string fdi_at_text = "text";
        public const string fdi_at_numeric = "numeric";
        public const string fdi_at_menu = "menu";
        public const string fdi_at_date = "date";
        public const string fdi_at_time = "time";
        public const string fdi_at_file = "filename";
		public const string fdi_at_signature = "signature";
		public const string fdi_at_croquis = "croquis";
		public const string fdi_at_codeBarre = "code_barre";


		public const string fdi_op_normal = "normal";
        public const string fdi_op_forbidden = "not_permitted";
        public const string fdi_op_required = "required";

        public const string fdi_tracklog_class = "tracklog";

        #region utiles
        internal static string NormaliseEntry(string name)
        {
            // Tabs, commas and semicolons become spaces, double quotes are dropped, and the ends
            // are trimmed. A value therefore cannot split an .fdi field or close a quoted value
            // early; for example, Rue, Nord; Est becomes Rue  Nord  Est.
            return name.Replace("\t", " ").Replace(",", " ").Replace(";", " ").Replace("\"", "").Trim();
        }
        #endregion
    }
}
