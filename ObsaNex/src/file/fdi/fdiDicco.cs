/*
 * Holds a feature dictionary, a named list of point, line and area classes with their attributes,
 * and moves it between two on-disk forms: a comma-separated text .fdi file and an XML .afs file.
 * Load picks the reader by extension, and both readers fill Name, Description, TrackLog and
 * Classes on a fresh instance. The .fdi reader is line-based and stateful: each attribute line
 * attaches to the most recently read class, and each menu item line attaches to that class's most
 * recently read attribute. Line order therefore carries the structure. Saving always writes the
 * .afs form and optionally the .fdi form, both next to FilePath with the extension swapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using ObsaNex.Core;


namespace ObsaNex.file.fdi
{
    public class fdiDicco
    {
        /// <summary>
        /// Set by the readers and by SaveAs; the writers build both output paths from it by
        /// changing only the extension, so a dictionary at roads.fdi saves to roads.fdi and
        /// roads.afs.
        /// </summary>
        public string FilePath { get; private set; } = "";
        /// <summary>
        /// Kept in file order; the .fdi parser relies on the last entry being the class whose lines
        /// are currently being read.
        /// </summary>
        public readonly List<fdiClass> Classes = new List<fdiClass>();
        public string Description = "";
        public string Name = "";

        /// <summary>
        /// Stored as the TrackLog attribute in .afs and as the tracelog=N field of the .fdi header
        /// line.
        /// </summary>
        public int TrackLog {get; set;}

        public fdiDicco()
        {
        }

        /// <summary>
        /// Returns null only when the text reader finds a file with no lines; malformed content
        /// surfaces as an exception, not null. A path ending in .afs, in any case, is read as XML;
        /// every other path, or a false from readAFS, goes to the .fdi reader.
        /// </summary>
        static public fdiDicco Load(string filePath)
        {
            fdiDicco dico = new fdiDicco();

            //load from .afs
            if (Path.GetExtension(filePath).Equals(".afs", StringComparison.OrdinalIgnoreCase))
            {
                if (dico.readAFS(filePath))
                    return dico;
            }

            //load from .fdi
            if (dico.read(filePath))
                return dico;

            return null;
        }

        public void SaveAs(string filePath, bool saveFdi)
        {
            // FilePath is replaced before saving, so later Save calls also write to the new
            // location.
            FilePath = filePath;
            Save(saveFdi);
        }

        public void Save(bool saveFdi)
        {
            // The .fdi file, when requested, is written before the .afs file, and both writers
            // overwrite existing files.
            if (saveFdi)
                SaveFDI();

            this.SaveAFS();
        }

        public fdiClass GetClassByName(string name)
        {
            // Compares names ignoring case; the first match wins when names repeat, and null is
            // returned when none matches.
            return Classes.FirstOrDefault(cl => cl.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public fdiAttribute GetAttributeByNames(string className, string attributeName)
        {
            fdiClass cl = GetClassByName(className);
            if (cl == null)
                return null;

            // Returns null when either the class or the attribute is missing; attribute names are
            // also compared ignoring case.
            return cl.Attributes.FirstOrDefault(fattr => fattr.Name.Equals(attributeName, StringComparison.InvariantCultureIgnoreCase));
        }

        public fdiClass getRD8000Class()
        {
            // Returns the first point class named mesure, ignoring case; a line or area class with
            // that name is passed over.
            foreach (var fclass in Classes)
            {
                if ((fclass.Type == ClassType.Point) && (fclass.Name.Equals("mesure", StringComparison.InvariantCultureIgnoreCase)))
                    return fclass;
            }

            return null;
        }

        #region AFS File
        /// <summary>
        /// Même chose que le read fdi mais en format AFS. 
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool readAFS(string filePath)
        {
            // FilePath is set before parsing, so it holds the new path even if loading later
            // throws.
            FilePath = filePath;
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);

            // 1 on récupère l'entête du fichier (DictionaryS)
            Name = doc.SelectSingleNode("//afs").Attributes["name"].Value;
            // The root afs element must carry name and description attributes; a missing one makes
            // the indexer return null and the Value access throws.
            Description = doc.SelectSingleNode("//afs").Attributes["description"].Value;
            TrackLog = doc.SelectSingleNode("//afs").GetSafeAttributeAsInt("TrackLog");

            // 2 on charge les différentes class de features
            foreach (XmlNode layerNode in doc.SelectNodes("//layers/layer"))
            {
                ReadAfsLayer(layerNode);
            }


            // Reached only after every layer has parsed; a malformed layer throws out of this
            // method instead of returning false.
            return true;
        }

        /// <summary>
        /// Each layer element becomes one class, appended to Classes in document order.
        /// </summary>
        private void ReadAfsLayer(XmlNode node)
        {
            fdiClass fclass;

            // The type attribute must be point, line or area, the same words SaveAFSClasses
            // writes; anything else throws.
            string type = node.Attributes["type"].InnerText;
            switch (type)
            {
                case "point":
                    fclass = new fdiClass_Point();
                    break;
                case "line":
                    fclass = new fdiClass_Line();
                    break;
                case "area":
                    fclass = new fdiClass_Area();
                    break;
                default:
                    throw new ApplicationException("Entrée 'Classe' incorrecte.");
            }

            fclass.Name = node.Attributes["name"].InnerText;
            fclass.Description = node.Attributes["description"].InnerText;
                        
            // The color element holds R;G;B as decimal integers, so 255;128;0 gives
            // Color.FromArgb(255, 128, 0). Fewer than three parts, or a value outside 0 to 255,
            // throws.
            string strColor = node.SelectSingleNode("./color").InnerText;
            string[] strColorElemts = strColor.Split(';');
            fclass.DefaultColor = Color.FromArgb(int.Parse(strColorElemts[0]), int.Parse(strColorElemts[1]), int.Parse(strColorElemts[2]));

            // autosave is required and must be an integer; unlike buffer it has no fallback.
            fclass.AutoSave = int.Parse(node.SelectSingleNode("./autosave").InnerText);

            if (fclass.Type == ClassType.Point)
            {
                var fp = fclass as fdiClass_Point;
                // The point symbol is read from the layer node itself, mirroring the SerializeXml
                // call on save.
                fp.Symbole = GeoSymbol.DeserializeXml(node);
            }

            if (fclass.Type == ClassType.Ligne)
            {
                var fl = fclass as fdiClass_Line;
                try
                {
                    // A missing buffer element or unparsable text falls back to 0. The invariant
                    // culture matches the writer, so 1.5 is not misread under a locale that uses a
                    // decimal comma.
                    fl.Buffer = float.Parse(node.SelectSingleNode("./buffer").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    fl.Buffer = 0;
                }
            }

            if (fclass.Type == ClassType.Surface)
            {
                var fa = fclass as fdiClass_Area;
                try
                {
                    // Same fallback as for lines: any failure to read the buffer leaves 0.
                    fa.Buffer = float.Parse(node.SelectSingleNode("./buffer").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    fa.Buffer = 0;
                }
            }

            // Attributes

            foreach (XmlNode attribNode in node.SelectNodes("./attributes/attribute"))
            {
                // Attributes are appended to the class in document order, before the class itself
                // joins Classes.
                ReadAfsAttributes(fclass, attribNode);
            }

            Classes.Add(fclass);
        }

        /// <summary>
        /// Only the attribute subclass is chosen here; each subclass's LoadAFS reads its own
        /// settings from the node.
        /// </summary>
        private void ReadAfsAttributes(fdiClass aClass, XmlNode node)
        {
            fdiAttribute attrib = null;

            var type = node.Attributes["type"].InnerText;
            // Unlike the .fdi reader, this switch also accepts signature, croquis and code_barre
            // attributes.
            switch (type)
            {
                case "text":
                    attrib = new fdiAttribute_Text();
                    break;

                case "numeric":
                    attrib = new fdiAttribute_Numeric();
                    break;

                case "menu":
                    attrib = new fdiAttribute_Menu();
                    break;

                case "time":
                    attrib = new fdiAttribute_Time();
                    break;

                case "date":
                    attrib = new fdiAttribute_Date("");
                    break;

                case "filename":
                    attrib = new fdiAttribute_File();
                    break;

    			case "signature":
					attrib = new fdiAttribute_Signature();
					break;

				case "croquis":
					attrib = new fdiAttribute_Croquis();
					break;

				case "code_barre":
					attrib = new fdiAttribute_CodeBarre();
					break;

				default:
                    throw new ApplicationException("Entrée 'Attribut' incorrecte.");
            }

            if (attrib != null)
            {
                attrib.LoadAFS(node);
                aClass.Attributes.Add(attrib);
            }
        }

        private void SaveAFS()
        {
            // The .afs path is always FilePath with its extension swapped, whatever extension
            // FilePath had.
            string filePath = Path.ChangeExtension(FilePath, ".afs");

            // ISO-8859-1 is the same encoding the .fdi reader and writer use.
            using (XmlTextWriter w = new XmlTextWriter(filePath, Encoding.GetEncoding("ISO-8859-1")))
            {
                w.Formatting = Formatting.Indented;
                w.WriteStartDocument();

                w.WriteStartElement("afs");
                // Names and descriptions go through NormaliseEntry so the .afs and .fdi forms hold
                // the same cleaned text.
                w.WriteAttributeString("name", fdiUtil.NormaliseEntry(this.Name));
                w.WriteAttributeString("description", fdiUtil.NormaliseEntry(this.Description));
                w.WriteAttributeString("TrackLog", this.TrackLog.ToString());

                w.WriteStartElement("layers");

                // All layers go inside a single layers element, where readAFS finds them with
                // //layers/layer.
                SaveAFSClasses(w);

                w.WriteEndElement(); // layers
                w.WriteEndElement(); // afs                 

                w.WriteEndDocument();
            }
        }

        private void SaveAFSClasses(XmlTextWriter w)
        {
            foreach (fdiClass feature in Classes)
            {
                string typeClass = "";
                // Produces the same type words ReadAfsLayer switches on; a type outside the three
                // cases leaves an empty string.
                switch (feature.Type)
                {
                    case ClassType.Point:
                        typeClass = "point";
                        break;
                    case ClassType.Ligne:
                        typeClass = "line";
                        break;
                    case ClassType.Surface:
                        typeClass = "area";
                        break;
                }
                w.WriteStartElement("layer");
                w.WriteAttributeString("name", fdiUtil.NormaliseEntry(feature.Name));
                w.WriteAttributeString("type", typeClass);
                w.WriteAttributeString("description", fdiUtil.NormaliseEntry(feature.Description));

                // The color is written as R;G;B with no alpha, so it reads back through FromArgb
                // as fully opaque.
                w.WriteElementString("color", string.Format("{0};{1};{2}", feature.DefaultColor.R, feature.DefaultColor.G, feature.DefaultColor.B));
                w.WriteElementString("autosave", feature.AutoSave.ToString());

                if (feature.Type == ClassType.Point)
                {
                    (feature as fdiClass_Point).Symbole.SerializeXml(w);
                }

                if (feature.Type == ClassType.Ligne)
                {
                    // Written with the invariant culture so the reader's invariant parse gets the
                    // same number back.
                    w.WriteElementString("buffer", ((feature as fdiClass_Line).Buffer).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                if (feature.Type == ClassType.Surface)
                {
                    w.WriteElementString("buffer", ((feature as fdiClass_Area).Buffer).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                w.WriteStartElement("attributes");

                foreach (var attr in feature.Attributes)
                {
                    w.WriteStartElement("attribute");

                    // Each attribute writes its own content inside the attribute element opened
                    // here; ReadAfsAttributes expects a type attribute on that element.
                    attr.SaveAFS(w);

                    w.WriteEndElement(); // attribute
                }

                w.WriteEndElement(); // attributes
                w.WriteEndElement(); // layer
            }
        }
        #endregion

        #region FDI File
        /// <summary>
        /// The first line is the dictionary header; later lines are class lines, attribute lines or
        /// menu item lines. Any exception, including one from the parse helpers, is rethrown as an
        /// ApplicationException naming the file.
        /// </summary>
        private bool read(string filePath)
        {
            try
            {
                FilePath = filePath;
                // ISO-8859-1 is used on both read and write so that accented names
                // round-trip through the same code page.
                using (var sr = new StreamReader(filePath, Encoding.GetEncoding("ISO-8859-1"))) // pour les fdi on utilise ANSI, fichiers généré sous PC 
                {
                    string line;
                    int i = 0;

                    while ((line = sr.ReadLine()) != null)
                    {
                        var lineWithoutComma = "";
                        var inQuote = false;
                        // Rebuilds the line with every comma outside quotes or brackets replaced
                        // by £, so a quoted value such as "Rue, Nord" stays whole. For example
                        // "Rue, Nord", text, "x" becomes "Rue, Nord"£ text£ "x", which splits into
                        // three words.
                        for (int k = 0; k < line.Length; k++)
                        {
                            if (line[k] == '\"')
                            {
                                inQuote = !inQuote;
                                lineWithoutComma += "\"";
                                continue;
                            }

                            if (line[k] == '[' || line[k] == ']')
                            {
                                // Brackets flip the same flag as quotes, so a comma inside [a,b]
                                // is also kept.
                                inQuote = !inQuote;
                                lineWithoutComma += line[k];
                                continue;
                            }

                            if (line[k] == ',')
                            {
                                if (inQuote)
                                    lineWithoutComma += ",";
                                else
                                    lineWithoutComma += "£";
                                continue;
                            }

                            lineWithoutComma += line[k];
                        }

                        var words = lineWithoutComma.Split('£');
                        for (int j = 0; j < words.Length; j++)
                        {
                            // Trimming removes spaces and quotes but leaves brackets, which the
                            // menu test below relies on.
                            words[j] = words[j].Trim(new char[] { ' ', '\"' });
                        }

                        if (i == 0)
                        {
                            ParseDiccoDesc(words);
                        }
                        else
                        {
                            // && binds tighter than ||, so this is a menu line when there is one
                            // word, or two words whose second is default or starts with [. A blank
                            // line gives one empty word, which ParseDiccoMenu ignores; this is how
                            // the blank line SaveFDI writes after each class reads back.
                            if ((words.Length == 1) || (words.Length == 2) && (words[1] == "default") || (words.Length == 2) && (words[1].StartsWith("[")))
                                ParseDiccoMenu(words);
                            else
                            {
                                // Lines reaching here have at least two words; only these six
                                // attribute types are recognised in .fdi text.
                                switch (words[1])
                                {
                                    case "point":
                                    case "line":
                                    case "area":
                                        ParseDiccoClass(words);
                                        break;
                                    case "text":
                                    case "numeric":
                                    case "menu":
                                    case "time":
                                    case "date":
                                    case "filename":
                                        ParseDiccoAttribute(words);
                                        break;
                                    default:
                                        throw new ApplicationException("Entrée 'type' incorrecte.");
                                }
                            }

                        }
                        i++;
                    }
                    // A file with no lines yields false, which makes Load return null.
                    return (i > 0);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Impossible de lire le fichier '" + filePath + "'. " + ex.Message);
            }
        }

        /// <summary>
        /// Expects name, Dictionary and an optional description. For example, "Roads", Dictionary,
        /// "Survey", tracelog=5 sets Name to Roads, Description to Survey and TrackLog to 5.
        /// </summary>
        private void ParseDiccoDesc(string[] LineElem)
        {
            if (!LineElem[1].Equals("Dictionary", StringComparison.InvariantCultureIgnoreCase))
                throw new ApplicationException("Entrée 'Dictionary' non trouvée.");

            Name = LineElem[0];

            if (LineElem.Length > 2)
                Description = LineElem[2];

            // tracelog may sit in any element; when several match, the last one wins.
            foreach (var element in LineElem)
            {
                var r = System.Text.RegularExpressions.Regex.Match(element, @"tracelog=\s*(\d+)");
                if (r.Success)
                {
                    TrackLog = int.Parse(r.Groups[1].Value);
                }
            }
        }

        /// <summary>
        /// Creates one class and appends it; later attribute lines attach to it until the next
        /// class line.
        /// </summary>
        private void ParseDiccoClass(string[] LineElem)
        {
            fdiClass fclass;

            switch (LineElem[1])
            {
                case "point":
                    fclass = new fdiClass_Point();
                    break;
                case "line":
                    fclass = new fdiClass_Line();
                    break;
                case "area":
                    fclass = new fdiClass_Area();
                    break;
                default:
                    throw new ApplicationException("Entrée 'Classe' incorrecte.");
            }

            fclass.Name = LineElem[0];
            if (LineElem.Length > 2)
            {
                fclass.Description = LineElem[2];

                // Options from position 3 on are matched by regex in any order, and elements that
                // match none are ignored.
                for (int i = 3; i < LineElem.Length; i++)
                {
                    var r = System.Text.RegularExpressions.Regex.Match(LineElem[i], @"color:\s*(\d+);(\d+);(\d+)");
                    if (r.Success)
                    {
                        // Color.FromArgb throws for a component above 255, and read wraps that in
                        // its own exception.
                        fclass.DefaultColor = Color.FromArgb(int.Parse(r.Groups[1].Value), int.Parse(r.Groups[2].Value), int.Parse(r.Groups[3].Value));
                    }

                    r = System.Text.RegularExpressions.Regex.Match(LineElem[i], @"autosave:\s*(\d+)");
                    if (r.Success)
                    {
                        fclass.AutoSave = int.Parse(r.Groups[1].Value);
                    }

                    // autosave_summit, which SaveFDI writes for non-point classes, sets the same
                    // AutoSave field as autosave.
                    r = System.Text.RegularExpressions.Regex.Match(LineElem[i], @"autosave_summit:\s*(\d+)");
                    if (r.Success)
                    {
                        fclass.AutoSave = int.Parse(r.Groups[1].Value);
                    }
                }
            }

            Classes.Add(fclass);
        }

        private void ParseDiccoAttribute(string[] LineElem)
        {
            // A class line must come first: with no class yet, Classes[Classes.Count - 1] uses
            // index -1 and throws.
            fdiAttribute attrib = null;

            switch (LineElem[1])
            {
                case "text":
                    attrib = fdiAttribute_Text.Load(LineElem);
                    break;
                case "numeric":
                    attrib = fdiAttribute_Numeric.Load(LineElem);
                    break;
                case "menu":
                    attrib = fdiAttribute_Menu.Load(LineElem);
                    break;
                case "time":
                    attrib = fdiAttribute_Time.Load(LineElem);
                    break;
                case "date":
                    attrib = fdiAttribute_Date.Load(LineElem);
                    break;
                case "filename":
                    attrib = fdiAttribute_File.Load(LineElem);
                    break;
                default:
                    throw new ApplicationException("Entrée 'Attribut' incorrecte.");
            }

            if (attrib != null)
                Classes[Classes.Count - 1].Attributes.Add(attrib);
        }

        private fdiAttribute ImportAttributDate(string[] LineElem, fdiAttribute aAttrib)
        {
            aAttrib = new fdiAttribute_Date("");
            aAttrib.Name = LineElem[0];
            return aAttrib;
        }

        private fdiAttribute ImportAttributTime(string[] LineElem, fdiAttribute aAttrib)
        {
            aAttrib = new fdiAttribute_Time();
            aAttrib.Name = LineElem[0];
            return aAttrib;
        }

        /// <summary>
        /// A menu item adds to the last attribute of the last class, which must be a menu
        /// attribute; otherwise the cast gives null and Add throws.
        /// </summary>
        private void ParseDiccoMenu(string[] LineElem)
        {
            string val = LineElem[0].Trim();
            string code = "";

            try
            {
                // A one-word line has no LineElem[1], so the exception is swallowed and the item
                // keeps an empty code; for [B] the code is B.
                code = LineElem[1].Trim(new char[] { ' ', '[', ']' });
            }
            catch
            { }


            // Empty values, such as those from blank lines, add nothing.
            if (!string.IsNullOrEmpty(val))
            {
                var menuAttr = Classes[Classes.Count - 1].Attributes[Classes[Classes.Count - 1].Attributes.Count - 1] as fdiAttribute_Menu;
                menuAttr.Items.Add(new fdiMenuItem(val, code));
            }
        }

        /// <summary>
        /// Writes the text form that read parses: a header line, then for each class a class line,
        /// its attribute lines and a blank separator line.
        /// </summary>
        private void SaveFDI()
        {
            var filePath = Path.ChangeExtension(this.FilePath, ".fdi");

            using (StreamWriter outf = new StreamWriter(filePath, false, Encoding.GetEncoding("ISO-8859-1")))
            {
                // tracelog=N is the fourth element, where ParseDiccoDesc's regex finds it.
                outf.WriteLine("\"{0}\", {1}, \"{2}\", tracelog={3}", fdiUtil.NormaliseEntry(this.Name), fdiUtil.fdi_Dictionary, fdiUtil.NormaliseEntry(this.Description), this.TrackLog);

                foreach (fdiClass feature in this.Classes)
                {
                    string typeClass = "";
                    switch (feature.Type)
                    {
                        case ClassType.Point:
                            typeClass = "point";
                            break;
                        case ClassType.Ligne:
                            typeClass = "line";
                            break;
                        case ClassType.Surface:
                            typeClass = "area";
                            break;
                    }

                    outf.Write("\"{0}\", {1}, \"{2}\"", fdiUtil.NormaliseEntry(feature.Name), typeClass, fdiUtil.NormaliseEntry(feature.Description));
                    outf.Write(", color: {0};{1};{2}", feature.DefaultColor.R, feature.DefaultColor.G, feature.DefaultColor.B);

                    // AutoSave 0 is not written at all; points use the autosave key and the other
                    // types use autosave_summit.
                    if (feature.AutoSave != 0)
                    {
                        if (feature.Type == ClassType.Point)
                            outf.Write(", autosave: {0}", feature.AutoSave);
                        else
                            outf.Write(", autosave_summit: {0}", feature.AutoSave);
                    }

                    outf.WriteLine();

                    foreach (fdiAttribute attrib in feature.Attributes)
                    {
                        attrib.Save(outf);
                    }
                    // This blank line reads back as an empty menu item, which the reader skips.
                    outf.WriteLine();
                }
            }
        }
        #endregion
    }
}
