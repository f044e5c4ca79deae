/*
 * Holds one filter condition: an fdiAttribute, a Comparaison and an operand whose kind (text,
 * date, number pair or flag) depends on which constructor built it, while the other operand fields
 * keep their default values.
 */
using System;
using ObsaNex.file.fdi;

namespace ObsaNex.Droid
{
    public class fdiFilter
    {
        /// <summary>
        /// Of the constructors, only the two-number one sets X and Y; otherwise both stay 0.
        /// </summary>
        public double X, Y;
        
        public fdiAttribute fdiAttribute;
        public string MatchingText;
        public bool Checked;
        public Comparaison Comparaison;
        /// <summary>
        /// Of the constructors, only the DateTime one sets date; otherwise it stays
        /// default(DateTime).
        /// </summary>
        public DateTime date;
        
        public fdiFilter(fdiAttribute fdiAttribute, Comparaison comparaison, string filter)
        {           
            this.fdiAttribute = fdiAttribute;
            MatchingText = filter;
            this.Comparaison = comparaison;

        }
        public fdiFilter(fdiAttribute fdiAttribute, Comparaison comparaison, DateTime filter)
        {
            this.fdiAttribute = fdiAttribute;
            date = filter;
            this.Comparaison = comparaison;

        }
        public fdiFilter(fdiAttribute fdiAttribute, Comparaison comparaison, double x, double y)
        {
            this.fdiAttribute = fdiAttribute;
            X = x;
            Y = y;
            this.Comparaison = comparaison;
        }

        public fdiFilter(fdiAttribute fdiAttribute, Comparaison comparaison, bool check)
        {               
            this.fdiAttribute = fdiAttribute;
            Checked = check;
            this.Comparaison = comparaison;
        }
    }
}
