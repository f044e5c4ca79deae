/*
 * Defines a named feature class with a shape type and its own column list, plus a list of such
 * classes looked up by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using ObsaNex.Core;
using ObsaNex.file.fdi;

namespace ObsaNex.file.agi
{
    public class agiClass
    {
        public readonly string Name = "";
        public readonly GsiShapeType ShapeType;
        public readonly agiColumns ListColumn;

        /// <summary>
        /// Every public constructor chains here, so each class starts with a text column called
        /// Name before anything else is added.
        /// </summary>
        agiClass()
        {
            ListColumn = new agiColumns();
            ListColumn.AddColumnIfNew("Name", AttribType.Texte);
        }

        public agiClass(String aName, GsiShapeType aShapeType ) : this()
        {
            Name = aName;
            ShapeType = aShapeType;
        }

        public agiClass(String aName, ClassType aType) : this()
        {
            Name = aName;
            // Maps Point, Ligne and Surface to the matching shape; any other ClassType value
            // leaves ShapeType at its default.
            if (aType == ClassType.Point) ShapeType = GsiShapeType.PointShape;
            else if (aType == ClassType.Ligne) ShapeType = GsiShapeType.PolylineShape;
            else if (aType == ClassType.Surface) ShapeType = GsiShapeType.PolygonShape;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class agiClasses : List<agiClass>
    {
        /// <summary>
        /// Names are compared ignoring case; if one is already present the new class is dropped, so
        /// the first one added wins.
        /// </summary>
        public void AddIfNew( agiClass aClassToAdd )
        {
            foreach (agiClass cls in this)
            {
                if (cls.Name.Equals( aClassToAdd.Name, StringComparison.InvariantCultureIgnoreCase)) return;
            }

            Add(aClassToAdd);
        }

        /// <summary>
        /// Linear scan over the list, ignoring case; returns null when no class has that name.
        /// </summary>
        public agiClass getClassByName(String aClassName)
        {
            foreach (agiClass cls in this)
            {
                if (cls.Name.Equals(aClassName, StringComparison.InvariantCultureIgnoreCase)) return cls;
            }

            return null;
        }
    }
}
