/*
 * Holds the app's current project state in static properties: the open document of entities, its
 * dictionary of classes and attributes, the last clicked entity, a separate tracklog document and
 * some offset and angle settings. The dictionary drives the document. AddEmptyClasses copies each
 * dictionary class and its attributes into the document as columns, CreateDefaultDico builds a
 * three-class dictionary, and FillInDefaultAttributes seeds a new entity's attributes from its
 * class. The list-view helpers build a label, a shown value and a colour for an entity or class by
 * looking up the dictionary class of the same name. Several members read CurrentAgi or CurrentDico
 * without a null check, so those must be assigned first.
 */
using ObsaNex.file.agi;
using ObsaNex.file.fdi;
using ObsaNex.tools.gnss.NMEA;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;

namespace ObsaNex.Droid
{
    static class ProjectControler
    {
        public static agiEntity CurrentAgiEntity { get; set; } // the last clicked feature
        public static fdiDicco CurrentDico { get; set; }
        public static AgiDocument CurrentAgi { get; set; }
        public static AgiDocument TracklogAgi { get; set; }
        public static agiEntity CurrentTracklogAgiEntity { get; set; }
        /// <summary>
        /// Reading Entities dereferences CurrentAgi, so it throws NullReferenceException until a
        /// document is assigned.
        /// </summary>
        public static agiEntities Entities { get { return CurrentAgi.entities;  } }

        private const string Couche_Point = "Point";
        private const string Couche_Line = "Ligne";
        private const string Couche_Area = "Surface";

        public static float offsetH = 0;
        public static float offsetV = 0;
        public static float angle = 0;
        public static bool applyDeportDouble = false;
        public static bool applyDeportSimple = false;
        public static bool orientation = false;

        static ProjectControler()
        {
            CurrentAgi = null;
            CurrentDico = null;
            CurrentAgiEntity = null;
            CurrentTracklogAgiEntity = null;
            TracklogAgi = null;
        }

        /// <summary>
        /// Finds the smallest counter from 1 upward for which no entity of the class has the exact
        /// name "className i", rescanning every entity of the class on each pass. With "Point 1"
        /// and "Point 2" present, the passes for 1 and 2 find a match and the result is "Point 3".
        /// With only "Point 2" present, the gap is reused and the result is "Point 1".
        /// </summary>
        public static string GetDefaultFeatureName(string className)
        {
            int i = 0;
            bool exist;
            do
            {
                exist = false;
                // The increment comes before the scan, so the first candidate tried is 1, never 0.
                i++; // beginning number
                foreach(agiEntity item in CurrentAgi.getEntitiesByClassName(className))
                {
                    // An entity of the class without a "Name" key (e.g. read from a file) holds no
                    // name to compare.
                    if(item.Attrib.ContainsKey("Name") && item.Attrib["Name"] == (className + " " + i.ToString()))
                    {
                        exist = true;
                    }
                }
            }
            while (exist);
            return className + " " + i.ToString();
        }

        /// <summary>
        /// Creates a document class for each dictionary class and adds that class's attribute
        /// columns, using the IfNew calls so that running again does not duplicate them. No entity
        /// is added.
        /// </summary>
        internal static void AddEmptyClasses()
        {
            if (CurrentDico != null)
            {
                foreach (fdiClass fClass in CurrentDico.Classes)
                {
                    var agiClass = new agiClass(fClass.Name, fClass.Type);
                    CurrentAgi.ListClass.AddIfNew(agiClass);
                    foreach (fdiAttribute item in fClass.Attributes)
                    {
                        agiClass.ListColumn.AddColumnIfNew(item.Name, item.getType());
                    }
                }
            }

            // This pass looks each class up in the document by name instead of reusing the object
            // built above, so columns go to the instance the document actually holds, and it then
            // makes sure a "Name" text column exists.
            if (CurrentDico != null)
            {
                foreach (fdiClass fClass in CurrentDico.Classes)
                {
                    var agiClass = CurrentAgi.GetAgiClassByClassName(fClass.Name);
                    foreach (fdiAttribute item in fClass.Attributes)
                    {
                        agiClass.ListColumn.AddColumnIfNew(item.Name, item.getType());
                    }
                    agiClass.ListColumn.InsertColumnIfNew("Name", AttribType.Texte);// no need to update current dictionary so the attribute will not be displayed in the form
                }
            }
        }

        /// <summary>
        /// Replaces any current dictionary with three classes built from the Couche_ constants.
        /// Each class gets Name, Photo and Comment attributes, and "Name" is the key that
        /// GetDefaultFeatureName and the list helpers read.
        /// </summary>
        internal static void CreateDefaultDico()
        {
            CurrentDico = new fdiDicco();
            CurrentDico.Classes.Add(new fdiClass_Point() { Name = Couche_Point, DefaultColor = Color.Red });
            CurrentDico.Classes.Add(new fdiClass_Line() { Name = Couche_Line, DefaultColor = Color.Black });
            CurrentDico.Classes.Add(new fdiClass_Area() { Name = Couche_Area, DefaultColor = Color.Orange });

            foreach(fdiClass item in CurrentDico.Classes)
            {
                item.Attributes.Add(new fdiAttribute_Text() { Name = "Name" });
                item.Attributes.Add(new fdiAttribute_File() { Name = "Photo" });
                item.Attributes.Add(new fdiAttribute_Text() { Name = "Comment" });
            }
        }

        /// <summary>
        /// Uses the "Name" attribute when the entity has one, otherwise the list position. That
        /// gives labels such as "Ligne / Ligne 2" or "Ligne 4".
        /// </summary>
        internal static string GetFeatureName4ListViews(agiEntity agiEntity, int position)
        {
            string featureName;
            if (agiEntity.Attrib.Keys.Contains("Name"))
            {
                featureName = agiEntity.classe + " / " + agiEntity.Attrib["Name"];
            }
            else
            {
                featureName = agiEntity.classe + " " + position;
            }
            return featureName;
        }

        /// <summary>
        /// Returns the value of the first dictionary attribute, in dictionary order, that is
        /// flagged DisplayedInObjectList and present on the entity. A flagged attribute missing
        /// from the entity is skipped rather than ending the search. With no dictionary, an unknown
        /// class or no match, it returns an empty string.
        /// </summary>
        internal static string GetFeatureDefaultVal4ListViews(agiEntity agiEntity)
        {
            if (CurrentDico == null) return "";
            fdiClass fdiClass = CurrentDico.GetClassByName(agiEntity.classe);
            if (fdiClass == null) return "";

            foreach (fdiAttribute item in fdiClass.Attributes)
            {
                if (item.DisplayedInObjectList)
                {
                    if (agiEntity.Attrib.ContainsKey(item.Name)) return agiEntity.Attrib[item.Name];
                }
            }
            return "";
        }

        /// <summary>
        /// Both public overloads resolve the dictionary class by name and hand it to the private
        /// overload, which turns an unknown class into black.
        /// </summary>
        internal static Android.Graphics.Color GetFeatureColor4ListViews(agiEntity agiEntity)
        {
            fdiClass fClass = CurrentDico.GetClassByName(agiEntity.classe);
            return GetFeatureColor4ListViews(fClass);
        }

        internal static Android.Graphics.Color GetFeatureColor4ListViews(agiClass agiClass)
        {
            fdiClass fClass = CurrentDico.GetClassByName(agiClass.Name);
            return GetFeatureColor4ListViews(fClass);
        }

        /// <summary>
        /// Returns null when the class is not in the dictionary. Otherwise it returns the name, or
        /// "name - description" when a description is set.
        /// </summary>
        internal static string GetClassDescription(agiClass agiClass)
        {
            fdiClass fClass = CurrentDico.GetClassByName(agiClass.Name);
            if (fClass == null) return null;

            if (!string.IsNullOrEmpty(fClass.Description))
            {
                return fClass.Name + " - " + fClass.Description;
            }
            else
            {
                return fClass.Name;
            }
        }

        /// <summary>
        /// Name is set first; a dictionary attribute also called "Name" replaces the generated value
        /// only with a non-empty default.
        /// </summary>
        internal static void FillInDefaultAttributes(fdiClass aClass, agiEntity entity)
        {
            // The name is generated before the loop so that text defaults below can still override
            // it.
            entity.Attrib["Name"] = GetDefaultFeatureName(entity.classe);
            foreach (fdiAttribute item in aClass.Attributes)
            {
                if (item is fdiAttribute_Text)
                {
                    // Text attributes other than "Name" are always written, and a null default is
                    // stored as an empty string.
                    if (item.Name != "Name" || !string.IsNullOrEmpty((item as fdiAttribute_Text).DefaultValue))
                    entity.Attrib[item.Name] = (item as fdiAttribute_Text).DefaultValue ?? "";
                }
                else if (item is fdiAttribute_Numeric)
                {
                    // A zero default leaves the attribute unset. Any other value is formatted with
                    // the invariant culture, so 2.5 is stored as "2.5" whatever the device locale.
                    if ((item as fdiAttribute_Numeric).Default != 0M)
                        entity.Attrib[item.Name] = (item as fdiAttribute_Numeric).Default.ToString(CultureInfo.InvariantCulture);
                }
                else if (item is fdiAttribute_Menu)
                {
                    if ((item as fdiAttribute_Menu).Default != null)
                        entity.Attrib[item.Name] = (item as fdiAttribute_Menu).Default.ToString();
                }
                else if (item is fdiAttribute_Date)
                {
                    fdiAttribute_Date attDate = item as fdiAttribute_Date;
                    // Date and time attributes are filled only when Auto is set, using the current
                    // local time formatted by the attribute itself. Attribute types not matched
                    // above are left unset.
                    if (attDate.Auto)
                    {
                        entity.Attrib[item.Name] = attDate.FormatDate(DateTime.Now);
                    }
                }
                else if (item is fdiAttribute_Time)
                {
                    fdiAttribute_Time attTime = item as fdiAttribute_Time;
                    if (attTime.Auto)
                    {
                        entity.Attrib[item.Name] = attTime.FormatTime(DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the System.Drawing colour into an Android colour through its packed ARGB integer,
        /// so alpha is kept. An unknown class gives black.
        /// </summary>
        private static Android.Graphics.Color GetFeatureColor4ListViews(fdiClass fClass)
        {
            if (fClass == null) return Android.Graphics.Color.Black;
            return new Android.Graphics.Color(fClass.DefaultColor.ToArgb());
        }
    }
}
