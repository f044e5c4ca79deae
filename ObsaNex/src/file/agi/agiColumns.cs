/*
 * Describes attribute columns by name and type and keeps them in a list in which names are unique,
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaNex.file.fdi;

namespace ObsaNex.file.agi
{
    public class agiColumn
    {
        public String name = "";
        public AttribType type;

        public override string ToString()
        {
            return name;
        }
    }

    [System.ComponentModel.Localizable(false)]
    public class agiColumns : List<agiColumn>
    {
        /// <summary>
        /// If the name already exists in any case, nothing changes and the existing column keeps
        /// its original type.
        /// </summary>
        public void AddColumnIfNew(String name, AttribType type )
        {
            if (GetColumnByName(name) != null) return;

            agiColumn c = new agiColumn();
            c.name = name;
            c.type = type;
            Add(c);
        }

        public agiColumn GetColumnByName( String aName )
        {
            // Returns null when no column matches.
            return this.FirstOrDefault(c => c.name.Equals(aName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Same duplicate rule as AddColumnIfNew, but the new column goes to the front of the list
        /// instead of the end.
        /// </summary>
        public void InsertColumnIfNew(String name, AttribType type)
        {
            if (GetColumnByName(name) != null) return;

            agiColumn c = new agiColumn();
            c.name = name;
            c.type = type;
            Insert(0, c);
        }
    }
}
