/*
 * Reads and writes an XML survey document: a root "document" element with header attributes,
 * software and dictionary details, raster and shapefile lists, a correction flag and a series of
 * entity elements, each holding one geometry and named attribute values. Load parses the header
 * and turns each entity node into an agiEntity through agiEntity.DeSerialize, which also fills the
 * shared agiClasses list with classes and their columns. Save keeps the previous file as a .bak
 * copy, then writes everything back. Entities are written sorted by date, and each entity writes
 * only the attributes its class lists as columns, so the class list and the entities must agree
 * before saving. The other methods look up or edit entities by class name, feature id, vertex
 * order or GUID.
 */
using ObsaNex.Core;
using ObsaNex.Core.AltitudeGrid;
using ObsaNex.file.fdi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ObsaNex.file.agi
{
    /// <summary>
    /// In-memory form of one document: header strings, the entity list, the class and column list
    /// shared with the entities' serialization, and the raster and shapefile names, kept in file
    /// order.
    /// </summary>
    [Localizable(false)]
    public class AgiDocument
    {
        /// <summary>
        /// Zone passed to Load, or the machine's local zone when the two-argument overload is used.
        /// </summary>
        public TimeZoneInfo AgiTimeZone;
        /// <summary>
        /// Read from the "correction" attribute of the "ssf" element; Load copies it onto every
        /// entity it keeps.
        /// </summary>
        public bool bCorrectionDifferentielle;
        public agiEntities entities;
        /// <summary>
        /// Classes and their columns, built while entities are read and used by Serialize to decide
        /// which attributes each entity writes.
        /// </summary>
        public agiClasses ListClass;
        public List<string> RasterFiles;
        public List<string> ShapeFiles;
        public String software;
        public String version;
        public String description = "";
        /// <summary>
        /// Dictionary file name; Save writes only its file-name part, so any folder part is not
        /// written to the file.
        /// </summary>
        public String dicName = "";
        public String fileName = "";
        public String lambert = "";
        public String name = "";
        public String utm = "";
        public AgiDocument()
        {
            entities = new agiEntities();
            ListClass = new agiClasses();
            RasterFiles = new List<string>();
            ShapeFiles = new List<string>();
        }

        /// <summary>
        /// Uses the machine's local time zone.
        /// </summary>
        public static AgiDocument Load(string aFilePathName, out string Error)
        {
            return Load(aFilePathName, TimeZoneInfo.Local, out Error);
        }

        /// <summary>
        /// Returns null when the file has no "document" root, or when an exception occurs before
        /// any entity was kept. If an exception occurs after some entities were kept, the partly
        /// filled document is returned and errorMsg holds the message, so callers must check
        /// errorMsg even when the result is not null.
        /// </summary>
        public static AgiDocument Load(string aFilePathName, TimeZoneInfo aAgiTimeZone, out string errorMsg)
        {
            AgiDocument agi = new AgiDocument
            {
                fileName = aFilePathName,
                AgiTimeZone = aAgiTimeZone
            };
            bool bError = false;
            errorMsg = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities referenced
                // by the file.
                doc.XmlResolver = null;
                doc.Load(aFilePathName);
                XmlNode root = doc.SelectSingleNode("/document");
                if (root == null)
                {
                    bError = true;
                    errorMsg = "fichier agi illisible";
                    // Leaves before the correction flag is copied onto entities; nothing has been
                    // added yet at this point.
                    return null;
                }

                agi.name = XmlHelper.GetSureXmlNodeAttribute(root, "", "name");
                agi.description = XmlHelper.GetSureXmlNodeAttribute(root, "", "description");
                agi.lambert = XmlHelper.GetSureXmlNodeAttribute(root, "", "lambert");
                agi.utm = XmlHelper.GetSureXmlNodeAttribute(root, "", "utm");
                agi.software = XmlHelper.GetSureXmlNodeAttribute(root, "Software", "Name");
                agi.version = XmlHelper.GetSureXmlNodeAttribute(root, "Software", "Version");
                // Any value other than exactly "1" counts as false.
                agi.bCorrectionDifferentielle = XmlHelper.GetSureXmlNodeAttribute(root, "./ssf", "correction").Equals("1");
                agi.dicName = XmlHelper.GetSureXmlNodeAttribute(root, "./dictionary", "fileName");

                XmlNodeList entityNodes = root.SelectNodes("./entity");
                foreach (XmlNode n in entityNodes)
                {
                    // A failure while reading one entity, such as an unknown attribute type or a
                    // repeated attribute name, throws out of the whole loop, so later entities,
                    // rasters and shapefiles are not read.
                    agiEntity entity = agiEntity.DeSerialize(n, agi.ListClass);
                    // Entities whose type is not point, line or area have no geometry and are
                    // dropped here. Their class has already been added to ListClass by
                    // DeSerialize.
                    if (entity.objGeo != null)
                    {
                        agi.entities.Add(entity);
                    }
                }

                // les rasters
                XmlNodeList rasters = root.SelectNodes("./rasters/raster");
                agi.RasterFiles = new List<string>();
                foreach (XmlNode n in rasters)
                {
                    // An element without a fileName attribute makes the indexer return null, and
                    // reading Value then throws into the catch below.
                    agi.RasterFiles.Add(n.Attributes["fileName"].Value);
                }

                // les shapefiles
                XmlNodeList shapeFiles = root.SelectNodes("./shapeFile");
                agi.ShapeFiles = new List<string>();
                foreach (XmlNode n in shapeFiles)
                {
                    agi.ShapeFiles.Add(n.Attributes["fileName"].Value);
                }
            }
            catch (Exception e)
            {
                bError = true;
                errorMsg = e.Message;
            }
            // Runs after the try so that entities kept before a failure also receive the
            // document's correction flag.
            foreach (agiEntity a in agi.entities)
            {
                a.bCorrectionDifferentielle = agi.bCorrectionDifferentielle;
            }

            // A failure with at least one entity kept still returns the document; only an empty
            // result is treated as a total failure.
            if (bError && agi.entities.Count == 0)
            {
                return null;
            }
            return agi;
        }

        /// <summary>
        /// Any existing .bak is deleted first, because File.Move will not overwrite an existing
        /// target. The current file is then renamed to .bak and a fresh file is written under the
        /// original name. If writing fails, the previous content remains only in the .bak copy.
        /// </summary>
        public void Save()
        {
            if (File.Exists(Path.ChangeExtension(fileName, ".bak")))
            {
                File.Delete(Path.ChangeExtension(fileName, ".bak"));
            }

            if (File.Exists(fileName))
            {
                System.IO.File.Move(fileName, System.IO.Path.ChangeExtension(fileName, ".bak"));
            }
            // UTF8Encoding(false) writes UTF-8 without a byte-order mark.
            using (XmlTextWriter writer = new XmlTextWriter(fileName, new UTF8Encoding(false)))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("document");

                writer.WriteAttributeString("name", name);
                writer.WriteAttributeString("description", description);
                writer.WriteAttributeString("lambert", lambert);
                writer.WriteAttributeString("utm", utm);

                writer.WriteStartElement("Software");
                writer.WriteAttributeString("Name", software);
                writer.WriteAttributeString("Version", version);
                writer.WriteEndElement();

                writer.WriteStartElement("dictionary");
                writer.WriteAttributeString("fileName", Path.GetFileName(dicName));
                writer.WriteEndElement();

                // Rasters go inside a "rasters" wrapper, while shapefiles below are written
                // directly under the root, matching the paths Load reads.
                writer.WriteStartElement("rasters");
                foreach (string raster in RasterFiles)
                {
                    writer.WriteStartElement("raster");
                    writer.WriteAttributeString("fileName", raster);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                foreach (string shapefile in ShapeFiles)
                {
                    writer.WriteStartElement("shapeFile");
                    writer.WriteAttributeString("fileName", shapefile);
                    writer.WriteEndElement();
                }

                // Load does not read these statistics back; they are recomputed on every save.
                // Every entity needs a geometry here, which holds for entities that come from
                // Load.
                writer.WriteStartElement("stats");
                writer.WriteAttributeString("entities", entities.Count.ToString());
                int nbPositions = 0;
                foreach (agiEntity e in entities)
                {
                    nbPositions += e.objGeo.getNbSommet();
                }
                writer.WriteAttributeString("positions", nbPositions.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("ssf");
                writer.WriteAttributeString("correction", bCorrectionDifferentielle ? "1" : "0");
                writer.WriteEndElement();

                // Entities are written last, in ascending date order. For each entity the
                // attributes follow the column order of its class in ListClass.
                entities.serialize(writer, ListClass);

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Returns true when at least one entity's geometry is an ao_point. An empty document gives
        /// false; the two methods below follow the same rule for lines and polygons.
        /// </summary>
        public bool ContainsPoints()
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.objGeo is ao_point)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsLines()
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.objGeo is ao_polyline)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsPolygons()
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.objGeo is ao_polygon)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Class names are compared case-sensitively here, unlike in getEntityByFeatureID. Entities
        /// with no vertices are skipped, so the first match that has vertices gives the count.
        /// Returns 0 when nothing matches.
        /// </summary>
        public int getNbSommetsByFeatureId(string LayerName, int Id)
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.classe == LayerName && entity.objGeo.getNbSommet() > 0 && entity.objGeo.getFeatureId() == Id)
                {
                    return entity.objGeo.getNbSommet();
                }
            }
            return 0;
        }

        /// <summary>
        /// Int32.Parse throws on an id that is not a whole number. The other string overloads below
        /// behave the same way.
        /// </summary>
        public int getNbSommetsByFeatureId(string LayerName, string Id)
        {
            return getNbSommetsByFeatureId(LayerName, Int32.Parse(Id));
        }

        /// <summary>
        /// Order is 1-based: Order 1 returns vertex index 0, and Order 3 on a two-vertex line
        /// returns null. A point entity ignores Order and returns MoyenneDesSommets. The first
        /// entity that matches the class and id decides the result; the search does not go on to
        /// later entities.
        /// </summary>
        public agiPoint getPointByFeatureIdOrder(string LayerName, int Id, int Order)
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.classe == LayerName && entity.objGeo.getFeatureId() == Id)
                {
                    if (entity.objGeo is ao_point)
                    {
                        return entity.objGeo.MoyenneDesSommets;
                    }
                    if (entity.objGeo.getNbSommet() >= Order)
                    {
                        return entity.objGeo.getSommetAt(Order - 1);
                    }
                    return null;
                }
            }
            return null;
        }

        public agiPoint getPointByFeatureIdOrder(string LayerName, String Id, int Order)
        {
            return getPointByFeatureIdOrder(LayerName, Int32.Parse(Id), Order);
        }

        /// <summary>
        /// Removes vertex Order-1 from the first entity that matches (class compared
        /// case-sensitively); nothing happens when no entity matches.
        /// </summary>
        public void RemovePointByFeatureIdOrder(string LayerName, int Id, int Order)
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.classe == LayerName && entity.objGeo.getFeatureId() == Id)
                {
                    entity.objGeo.removeSommetAt(Order - 1);
                    return;
                }
            }
        }

        public void RemovePointByFeatureIdOrder(string LayerName, String Id, int Order)
        {
            RemovePointByFeatureIdOrder(LayerName, Int32.Parse(Id), Order);
        }

        /// <summary>
        /// Matches the class name ignoring case and returns the first matching entity, or null.
        /// </summary>
        public agiEntity getEntityByFeatureID(string LayerName, int Id)
        {
            foreach (agiEntity entity in entities)
            {
                if (entity.classe.Equals(LayerName, StringComparison.InvariantCultureIgnoreCase) && entity.objGeo.getFeatureId() == Id)
                {
                    return entity;
                }
            }
            return null;
        }

        public agiEntity getEntityByFeatureID(string LayerName, String Id)
        {
            return getEntityByFeatureID(LayerName, Int32.Parse(Id));
        }

        /// <summary>
        /// Retrouve la classe avec son nom (pas sensible à la casse)
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public agiClass GetAgiClassByClassName(string className)
        {
            // Returns the first class whose name matches, or null when none does.
            return ListClass.FirstOrDefault(agiClass => agiClass.Name.Equals(className, StringComparison.InvariantCultureIgnoreCase));
        }

        public agiEntity getEntityByFeatureGUID(string guid)
        {
            // Exact, case-sensitive comparison; returns the first match or null.
            return entities.FirstOrDefault(ae => ae.objGeo.getFeatureGUID() == guid);
        }

        public List<agiEntity> getEntitiesByClassName(string LayerName)
        {
            return entities.Where(ae => ae.classe.Equals(LayerName, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// After AddIfNew, the class is fetched again by name, so columns attach to whichever
        /// instance ListClass holds, including a class that was already there.
        /// </summary>
        public void CreateEmptyLayerAndColumns(fdiDicco dico)
        {
            foreach (fdiClass fc in dico.Classes)
            {
                agiClass ac = new agiClass(fc.Name, fc.Type);
                ListClass.AddIfNew(ac);
                foreach (fdiAttribute fa in fc.Attributes)
                {
                    ListClass.getClassByName(fc.Name).ListColumn.AddColumnIfNew(fa.Name, fa.getType());
                }
            }
        }

        /// <summary>
        /// Permet de renommer le nom de la couche pour toutes les entités de la couche
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void RenameLayer(string oldName, string newName)
        {
            // Only the entities' class names change; ListClass entries stay as they are. Serialize
            // looks up columns by the entity's class name, so the new name needs a matching class
            // before saving.
            foreach (agiEntity entity in entities)
            {
                if (entity.classe.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    entity.classe = newName;
                }
            }
        }

        public void DeleteEntityByFeatureGUID(string guid)
        {
            agiEntity entity = getEntityByFeatureGUID(guid);
            if (entity != null)
            {
                // Removes only the first entity carrying that GUID.
                entities.Remove(entity);
            }
        }

        public void AddMissingAttributes(fdiDicco dico)
        {
            // An exception ends the whole pass silently; entities handled before it keep the
            // attributes already added.
            try
            {
                foreach (agiEntity entity in entities)
                {
                    // Class names match ignoring case; entities whose class is not in the
                    // dictionary are left unchanged. Existing attribute values are never
                    // overwritten, missing ones are added as empty strings.
                    List<fdiAttribute> attributes = dico.Classes.Find(x => x.Name.Equals(entity.classe, StringComparison.InvariantCultureIgnoreCase))?.Attributes;
                    if (attributes != null)
                    {
                        foreach (fdiAttribute attribute in attributes)
                        {
                            if (!entity.Attrib.ContainsKey(attribute.Name))
                            {
                                entity.Attrib.Add(attribute.Name, "");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignore les erreurs
            }
        }
    }

    public class agiEntities : List<agiEntity>
    {
        /// <summary>
        /// Sorting a copy leaves the list's own order unchanged. OrderBy is a stable sort, so
        /// entities with the same date keep their list order. An entity without geometry has date
        /// DateTime.MinValue and would be written first.
        /// </summary>
        public void serialize(XmlTextWriter writer, agiClasses ListClasses)
        {
            List<agiEntity> lSorted = new List<agiEntity>();
            lSorted.AddRange(this);

            //tri pour sortie selon l'heure croissante
            //Dangereux à faire dans le cas des points catugo : on ne conserve pas l'ordre de prise de mesure
            var sortedByDate = lSorted.OrderBy(x => x.date);
            foreach (agiEntity entity in sortedByDate)
            {
                entity.Serialize(writer, ListClasses);
            }
        }
    }

    /// <summary>
    /// One feature: a class (layer) name, a shape type, a geometry, antenna details and attribute
    /// values keyed by attribute name.
    /// </summary>
    [Localizable(false)]
    public class agiEntity : ICloneable, IComparable<agiEntity>
    {
        public Dictionary<string, string> Attrib;
        public string classe = "";
        public String featureId = "";
        /// <summary>
        /// Set by AgiDocument.Load from the document-level flag, not read from the entity element.
        /// </summary>
        public bool bCorrectionDifferentielle;
        public ao_base objGeo;
        public GsiShapeType type;
        public String AntennaType;
        public String AntennaMethod;
        public String AntennaHeight;

        /// <summary>
        /// The date comes from the geometry; with no geometry it is DateTime.MinValue, which sorts
        /// before all other dates.
        /// </summary>
        public DateTime date
        {
            get
            {
                return objGeo != null ? objGeo.Date : DateTime.MinValue;
            }
        }

        public agiEntity()
        {
            Attrib = new Dictionary<string, string>();
        }

        public agiEntity(ao_base aGeoObject)
        {
            objGeo = aGeoObject;
            Attrib = new Dictionary<string, string>();
        }

        /// <summary>
        /// Shallow copy: the clone shares objGeo and the Attrib dictionary with the original. Use
        /// CloneDeep for an independent copy.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Orders entities by date alone; two entities with the same date compare as equal.
        /// </summary>
        public int CompareTo(agiEntity t)
        {
            int retour = date.CompareTo(t.date);
            if (retour == 0)
            {
                return 0;
            }
            else
            {
                return retour;
            }
        }

        /// <summary>
        /// Reads the class name, antenna values and shape type, then builds the geometry from the
        /// child element that matches the type. An unknown type leaves objGeo null. The entity's
        /// class is registered in ListClasses, and each attribute adds its column to that class
        /// before the value is stored.
        /// </summary>
        public static agiEntity DeSerialize(XmlNode nEntity, agiClasses ListClasses)
        {
            agiEntity entity = new agiEntity();
            entity.classe = XmlHelper.GetSureXmlNodeAttribute(nEntity, "", "class");

            entity.AntennaType = XmlHelper.GetSureXmlNodeAttribute(nEntity, "./Antenna", "Type");
            entity.AntennaMethod = XmlHelper.GetSureXmlNodeAttribute(nEntity, "./Antenna", "Method");
            entity.AntennaHeight = XmlHelper.GetSureXmlNodeAttribute(nEntity, "./Antenna", "Height");
            switch (XmlHelper.GetSureXmlNodeAttribute(nEntity, "", "type"))
            {
                case "point":
                    entity.type = GsiShapeType.Point;
                    entity.objGeo = ao_point.DeSerialize(nEntity.SelectSingleNode("./data"));
                    break;
                case "line":
                    entity.type = GsiShapeType.Line;
                    entity.objGeo = ao_polyline.DeSerialize(nEntity.SelectSingleNode("./polyline"));
                    break;
                case "area":
                    entity.type = GsiShapeType.Area;
                    entity.objGeo = ao_polygon.DeSerialize(nEntity.SelectSingleNode("./polygon"));
                    break;
            }

            float offsetH = agiUtil.ReadFloatAttribute(nEntity, "offsetH");
            float offsetV = agiUtil.ReadFloatAttribute(nEntity, "offsetV");
            float angle = agiUtil.ReadFloatAttribute(nEntity, "angle");
            // Entity-level offsets are copied onto every vertex only when offsetH or offsetV is
            // nonzero. They replace any per-point offsets, and the angle alone is never applied.
            if (offsetH != 0 || offsetV != 0)
            {
                foreach (var point in entity.objGeo.ListeDesSommets)
                {
                    if (point is agiPoint pt)
                    {
                        pt.offsetH = offsetH;
                        pt.offsetV = offsetV;
                        pt.angle = angle;
                    }
                }
            }

            ListClasses.AddIfNew(new agiClass(entity.classe, entity.type));

            XmlNodeList attributes = nEntity.SelectNodes("./attrib");
            foreach (XmlNode nAttrib in attributes)
            {
                string sAttribName = XmlHelper.GetSureXmlNodeAttribute(nAttrib, "", "name");
                string sValue = XmlHelper.GetSureXmlNodeAttribute(nAttrib, "", "value");
                // NUL characters are removed and whitespace is trimmed, so " 12\0" is stored as
                // "12".
                sValue = sValue.Replace("\0", "").Trim();
                string sType = XmlHelper.GetSureXmlNodeAttribute(nAttrib, "", "type");
                AttribType attType;
                switch (sType)
                {
                    // A missing type attribute reads as text.
                    case "":
                    case "text":
                        attType = AttribType.Texte;
                        break;

                    case "numeric":
                        attType = AttribType.Numerique;
                        break;

                    case "menu":
                        attType = AttribType.Menu;
                        break;

                    case "date":
                        attType = AttribType.Date;
                        break;

                    case "time":
                        attType = AttribType.Heure;
                        break;

                    case "filename":
                    case "file":
                        attType = AttribType.Fichier;
                        break;

                    default:
                        // The exception ends this entity and, inside Load, the rest of the entity
                        // list as well.
                        throw new ApplicationException("Entrée 'Attribut' incorrecte.");
                }
                ListClasses.getClassByName(entity.classe).ListColumn.AddColumnIfNew(sAttribName, attType);
                // Dictionary.Add throws when an attribute name appears twice in the same entity.
                entity.Attrib.Add(sAttribName, sValue);
            }
            return entity;
        }

        /// <summary>
        /// Writes the type, class, Antenna element and geometry, then one "attrib" element for each
        /// column of the entity's class that has a value. Values whose names are not columns of the
        /// class are not written.
        /// </summary>
        public void Serialize(XmlTextWriter writer, agiClasses ListClasses)
        {
            writer.WriteStartElement("entity");

            // Any other shape type writes an empty type, which DeSerialize does not recognise, so
            // that entity would be dropped on the next Load.
            string strType = "";
            switch (type)
            {
                case GsiShapeType.Point:
                    strType = "point";
                    break;

                case GsiShapeType.Line:
                    strType = "line";
                    break;

                case GsiShapeType.Area:
                    strType = "area";
                    break;
            }
            writer.WriteAttributeString("type", strType);
            writer.WriteAttributeString("class", classe);
            writer.WriteStartElement("Antenna");
            writer.WriteAttributeString("Type", AntennaType);
            writer.WriteAttributeString("Method", AntennaMethod);
            writer.WriteAttributeString("Height", AntennaHeight);
            writer.WriteEndElement();//antenna
            objGeo.Serialize(writer);

            foreach (agiColumn ac in ListClasses.getClassByName(classe).ListColumn)
            {
                if (Attrib.ContainsKey(ac.name))
                {
                    writer.WriteStartElement("attrib");
                    writer.WriteAttributeString("name", ac.name);
                    writer.WriteAttributeString("value", Attrib[ac.name]);
                    try
                    {
                        // Several types collapse on output: CodeBarre is written as "text" and
                        // Signature and Croquis as "file", so after a reload they come back as
                        // Texte and Fichier. A type not listed writes no type attribute, which
                        // reads back as text.
                        switch (ac.type)
                        {
                            case AttribType.Texte:
                            case AttribType.CodeBarre:
                                writer.WriteAttributeString("type", "text");
                                break;

                            case AttribType.Fichier:
                            case AttribType.Signature:
                            case AttribType.Croquis:
                                writer.WriteAttributeString("type", "file");
                                break;

                            case AttribType.Numerique:
                                writer.WriteAttributeString("type", "numeric");
                                break;

                            case AttribType.Menu:
                                writer.WriteAttributeString("type", "menu");
                                break;

                            case AttribType.Date:
                                writer.WriteAttributeString("type", "date");
                                break;

                            case AttribType.Heure:
                                writer.WriteAttributeString("type", "time");
                                break;
                        }
                    }
                    catch (Exception)

                    {
                        // empeche le plantage si la date est mal formée (vides, caractères incorrects, etc...). On ignore juste le type associé.
                    }

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        public override string ToString()
        {
            // The key "Name" is case-sensitive; without it the result is the class name and
            // feature id, such as "classe 12".
            if (Attrib.ContainsKey("Name"))
            {
                return Attrib["Name"];
            }
            return string.Format("{0} {1}", classe, objGeo.getFeatureId());
        }

        /// <summary>
        /// Copies the geometry through its own CloneDeep and copies the attribute dictionary, so
        /// changes to either do not reach the original entity.
        /// </summary>
        public agiEntity CloneDeep()
        {
            agiEntity retour = this.Clone() as agiEntity;
            retour.objGeo = this.objGeo.CloneDeep();
            retour.Attrib = new Dictionary<string, string>(this.Attrib);
            return retour;
        }
    }

    /// <summary>
    /// One measured position: coordinates, ellipsoidal height z_hae, date and time strings,
    /// satellite quality values, precisions and offsets.
    /// </summary>
    public class agiPoint : ICloneable
    {
        public string date = "";
        public string date_end = "";
        public float pdop = 0;
        public int dgps = 0;
        public int Sat = 0;
        public float Speed = 0.0f;
        public string time = "";
        public string time_end = "";
        public double x = 0;
        public double y = 0;
        public float z_hae = 0;
        public float PrecisionH = 0;
        public float PrecisionV = 0;
        public float offsetH = 0;
        public float offsetV = 0;
        public float angle = 0;

        public agiPoint()
        {
        }

        public agiPoint(double dX, double dY)
        {
            x = dX;
            y = dY;
        }

        public agiPoint(double dX, double dY, float dZ)
        {
            x = dX;
            y = dY;
            z_hae = dZ;
        }

        /// <summary>
        /// dZ_msl is accepted but not stored; only z_hae is set.
        /// </summary>
        public agiPoint(double dX, double dY, float dZ_hae = 0, float dZ_msl = 0)
        {
            x = dX;
            y = dY;
            z_hae = dZ_hae;
        }

        public double Latitude
        {
            // Latitude is y and Longitude is x, so x and y are expected to be longitude and
            // latitude.
            get { return y; }
        }

        public double Longitude
        {
            get { return x; }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Converts z_hae to a height from the altitude grid at x, y, passing zeros for the two
        /// remaining numeric arguments.
        /// </summary>
        public float getMSL(GridBase grilleAltitude, ObsaNex.Core.Projection.TELTEREXProjectionStyle proj)
        {
            return (float)grilleAltitude.GetGridHae2Msl(x, y, z_hae, 0, 0, proj);
        }

        /// <summary>
        /// The date and time strings are read as UTC because "+00:00" is appended, then converted
        /// to tz. For example, time "10:00:00" with a zone at UTC+2 gives 12:00. Missing or
        /// unparsable values give DateTime.MinValue.
        /// </summary>
        public DateTime getLocalDateTime(TimeZoneInfo tz)
        {
            if (string.IsNullOrEmpty(date) || string.IsNullOrEmpty(time))
            {
                return DateTime.MinValue;
            }

            try
            {
                DateTime dt = DateTime.Parse(date + " " + time + "+00:00");
                // Converts that time into the zone tz.
                return TimeZoneInfo.ConvertTime(dt, tz);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Because the text carries a "+00:00" offset, DateTime.Parse turns the UTC moment into the
        /// machine's local time, so the result is local rather than UTC. Empty or unparsable values
        /// give DateTime.MinValue.
        /// </summary>
        public DateTime getDateTime()
        {
            if (string.IsNullOrEmpty(date) || string.IsNullOrEmpty(time))
            {
                return DateTime.MinValue;
            }

            try
            {
                return DateTime.Parse(date + " " + time + "+00:00");
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Attribute names are short forms: "p" and "pv" are the horizontal and vertical
        /// precisions, and "z" is the ellipsoidal height.
        /// </summary>
        public static agiPoint DeSerialize(XmlNode nPoint)
        {
            agiPoint retour = new agiPoint();
            retour.x = agiUtil.ReadDoubleAttribute(nPoint, "x");
            retour.y = agiUtil.ReadDoubleAttribute(nPoint, "y");
            retour.z_hae = agiUtil.ReadFloatAttribute(nPoint, "z");
            retour.date = agiUtil.ReadAttributeNotNull(nPoint, "date");
            retour.time = agiUtil.ReadAttributeNotNull(nPoint, "time");
            retour.date_end = agiUtil.ReadAttributeNotNull(nPoint, "date_end");
            retour.time_end = agiUtil.ReadAttributeNotNull(nPoint, "time_end");
            retour.pdop = agiUtil.ReadFloatAttribute(nPoint, "pdop");
            retour.dgps = agiUtil.ReadIntAttribute(nPoint, "dgps");
            retour.Sat = agiUtil.ReadIntAttribute(nPoint, "sat");
            retour.Speed = agiUtil.ReadFloatAttribute(nPoint, "speed");
            retour.PrecisionH = agiUtil.ReadFloatAttribute(nPoint, "p");
            retour.PrecisionV = agiUtil.ReadFloatAttribute(nPoint, "pv");
            retour.offsetH = agiUtil.ReadFloatAttribute(nPoint, "offsetH");
            retour.offsetV = agiUtil.ReadFloatAttribute(nPoint, "offsetV");
            retour.angle = agiUtil.ReadFloatAttribute(nPoint, "angle");
            return retour;
        }

        public void Serialize(XmlTextWriter writer)
        {
            writer.WriteStartElement("point");
            agiUtil.WriteDouble8DigitsAttribute(writer, "x", x);
            agiUtil.WriteDouble8DigitsAttribute(writer, "y", y);
            // A NaN height is written as an empty "z" attribute instead of the text "NaN".
            if (Double.IsNaN(z_hae))
            {
                writer.WriteAttributeString("z", "");
            }
            else
            {
                agiUtil.WriteDouble3DigitsAttribute(writer, "z", z_hae);
            }
            writer.WriteAttributeString("date", date);
            writer.WriteAttributeString("time", time);
            // The end date and end time are written together, and only when date_end is not empty.
            if (!string.IsNullOrEmpty(date_end))
            {
                writer.WriteAttributeString("date_end", date_end);
                writer.WriteAttributeString("time_end", time_end);
            }
            // Invariant culture keeps "." as the decimal separator whatever the machine's regional
            // settings.
            writer.WriteAttributeString("pdop", pdop.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("dgps", dgps.ToString());
            writer.WriteAttributeString("sat", Sat.ToString());
            writer.WriteAttributeString("speed", Speed.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Zero precisions are left out of the output.
            if (PrecisionH != 0)
            {
                writer.WriteAttributeString("p", PrecisionH.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            if (PrecisionV != 0)
            {
                writer.WriteAttributeString("pv", PrecisionV.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            // Offsets and angle are written together, only when an offset is nonzero, matching the
            // rule used when reading entity-level offsets.
            if (offsetV != 0 || offsetH != 0)
            {
                writer.WriteAttributeString("offsetH", offsetH.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("offsetV", offsetV.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("angle", angle.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            writer.WriteEndElement();
        }
    }
}
