/*
 * Keeps one shared list of filter entries, each tying a layer name and its overlay to a visibility
 * flag and a set of fdiFilter criteria, and applies those criteria in two ways.
 * PopulateFilteredLayers brings the list in line with the layers now in the map's project and
 * background overlays. Filter then copies each entry's visibility onto its map layer, hides
 * failing features by id and redraws each affected overlay. GetFilteredEntities runs the same
 * criteria over a collection of agiEntity objects and returns the ones that pass, without touching
 * the map. In every path, filters on the same attribute are OR'ed and groups for different
 * attributes are AND'ed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaNex.file.agi;
using ObsaNex.file.fdi;
using ObsaNex.Droid.Activities;
using ObsaNex.Droid.CustomLayer;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Android;

namespace ObsaNex.Droid
{
    /// <summary>
    /// Lazily created singleton, so the filter entries and their settings last across calls until
    /// Clear empties them.
    /// </summary>
    class LayerManager
    {
        #region singleton
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static LayerManager _instance;
        /// <summary>
        /// Entries are told apart by the pair Name and LayerOverlay, so one layer name can have one
        /// entry per overlay. The getter hands out the live list, so callers change filters and
        /// visibility directly on these objects.
        /// </summary>
        public List<FilteredLayer> FilteredLayers { get; }

        /// <summary>
        /// Private so that the only way to get an instance is through Instance.
        /// </summary>
        private LayerManager()
        {
            FilteredLayers = new List<FilteredLayer>();
        }

        public static LayerManager Instance
        {
            get
            {
                // Only the first access builds the manager; every later access returns that same
                // object and its list.
                if (_instance == null)
                {
                    _instance = new LayerManager();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Retourne une liste d'entités par rapport à ce que l'on peut filtrer ou non
        /// </summary>
        public List<agiEntity> GetFilteredEntities(agiEntities agiEntities, LayerOverlay overlay)
        {
            // A null collection gives an empty list rather than null.
            var ret = new List<agiEntity>();
            
            if (agiEntities != null)
            {
                foreach (agiEntity agiEntity in agiEntities)
                {
                    // The entry is found by the entity's class name and the overlay passed in;
                    // Find returns the first match or null.
                    FilteredLayer LayerFiltered = FilteredLayers.Find(x => x.Name == agiEntity.classe && x.LayerOverlay == overlay);
                    // An entity whose class has no entry for this overlay is kept as it is, with
                    // no filtering.
                    if (LayerFiltered != null)
                    {
                        // If the entry exists but is hidden, the entity is dropped whatever its
                        // filters say, because no branch adds it.
                        if (LayerFiltered.IsVisible)
                        {
                            // A visible entry with no filters keeps every entity of its class.
                            if (LayerFiltered.AgiFilters.Count > 0)
                            {
                                bool allFilterOk = true; // flag de fin de boucle pour savoir si tous les filtres sont ok
                                // On sépare les fdiFilters selon leurs attibutes ciblés
                                var SortedFdiFilters = LayerFiltered.AgiFilters.GroupBy(x => x.fdiAttribute.Name);
                                // Groups are keyed by attribute name. Example: filters A == "x", A
                                // == "y" and B > 3 make groups {A: 2 filters} and {B: 1 filter},
                                // so an entity passes when (A is "x" or "y") and B > 3.
                                foreach (var GroupedFdiFilter in SortedFdiFilters)
                                {
                                    // Starts false and is only ever set to true, so one matching
                                    // filter is enough for its group.
                                    bool ok = false; // flag de fin de boucle pour savoir si l'entité de l'overlay est valide
                                    foreach (fdiFilter fdiFilter in GroupedFdiFilter)
                                    {
                                        // This holds for every entity that gets here, since the
                                        // entry was found by the same name.
                                        if (agiEntity.classe == LayerFiltered.Name)
                                        {
                                            // The attribute type decides how the stored string is
                                            // compared. A Comparaison value that a type does not
                                            // handle leaves ok false, so that filter never
                                            // matches.
                                            switch (fdiFilter.fdiAttribute.getType())
                                            {
                                                case AttribType.Texte:
                                                    switch (fdiFilter.Comparaison)
                                                    {
                                                        case Comparaison.Egal:              // Egal
                                                            // The attribute value is read by attribute name.
                                                            // string.Equals is ordinal and case-sensitive, so
                                                            // "Rue" does not equal "rue".
                                                            if (agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Equals(fdiFilter.MatchingText)) ok = true;
                                                            break;
                                                        case Comparaison.Different:         // Différent
                                                            // The inverse of Egal: any value other than
                                                            // MatchingText matches.
                                                            if (!agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Equals(fdiFilter.MatchingText)) ok = true;
                                                            break;
                                                        case Comparaison.Contient:          // Contient
                                                            // A substring test, also ordinal; "Rue des Lilas"
                                                            // contains "Lilas". An empty MatchingText matches
                                                            // every value.
                                                            if (agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Contains(fdiFilter.MatchingText)) ok = true;
                                                            break;
                                                        case Comparaison.NeContientPas:     // Ne contient pas
                                                            // The inverse of Contient.
                                                            if (!agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Contains(fdiFilter.MatchingText)) ok = true;
                                                            break;
                                                    }
                                                    break;
                                                case AttribType.Menu:       // Les options des menus sont stockées dans le même champ que les valeurs
                                                    // Menu values are compared with == only; the
                                                    // filter's Comparaison is ignored here.
                                                    if (agiEntity.Attrib[fdiFilter.fdiAttribute.Name] == fdiFilter.MatchingText)
                                                        ok = true;
                                                    break;
                                                case AttribType.Numerique:
                                                    // Double.TryParse without a culture uses the
                                                    // device's current culture, so the decimal separator
                                                    // follows its locale. When parsing fails, every
                                                    // numeric case below fails, Different included, so
                                                    // empty or non-numeric values never match.
                                                    bool parseOk = Double.TryParse(agiEntity.Attrib[fdiFilter.fdiAttribute.Name], out double entityValue);
                                                    switch (fdiFilter.Comparaison)
                                                    {
                                                        case Comparaison.Egal:
                                                            // Exact double equality: 2.0 matches X = 2, while
                                                            // 2.0000001 does not.
                                                            if (parseOk && entityValue == fdiFilter.X)
                                                                ok = true;
                                                            break;
                                                        case Comparaison.Different:
                                                            if (parseOk && entityValue != fdiFilter.X)
                                                                ok = true;
                                                            break;
                                                        case Comparaison.Superieur:
                                                            if (parseOk && entityValue > fdiFilter.X)
                                                                ok = true;
                                                            break;
                                                        case Comparaison.Inferieur:
                                                            if (parseOk && entityValue < fdiFilter.X)
                                                                ok = true;
                                                            break;
                                                        case Comparaison.SuperieurEgal:
                                                            if (parseOk && entityValue >= fdiFilter.X)
                                                                ok = true;
                                                            break;
                                                        case Comparaison.InferieurEgal:
                                                            if (parseOk && entityValue <= fdiFilter.X)
                                                                ok = true;
                                                            break;
                                                        // Both bounds are inclusive. With X = 10 and Y = 20,
                                                        // the values 10, 15 and 20 match and 20.1 does not;
                                                        // if X > Y, no value matches.
                                                        case Comparaison.EntreXetY:
                                                            if (parseOk && entityValue >= fdiFilter.X && entityValue <= fdiFilter.Y)
                                                                ok = true;
                                                            break;
                                                    }
                                                    break;
                                                case AttribType.Fichier:
                                                    // Checked selects empty values. Checked true matches
                                                    // entities with no file, so "" gives true == true.
                                                    // Checked false matches entities that have a value.
                                                    if (string.IsNullOrEmpty(agiEntity.Attrib[fdiFilter.fdiAttribute.Name]) == fdiFilter.Checked)
                                                        ok = true;

                                                    break;
                                                case AttribType.Date:
                                                    // The value is parsed in the attribute's own date
                                                    // format; when it cannot be read, ok stays false.
                                                    bool parseDateOk = TryParseDate(fdiFilter.fdiAttribute, agiEntity.Attrib[fdiFilter.fdiAttribute.Name], out DateTime DateEntité);
                                                    if (parseDateOk)
                                                    {
                                                        // Only strict after and strict before are handled
                                                        // for dates; an entity dated exactly on
                                                        // fdiFilter.date matches neither.
                                                        switch (fdiFilter.Comparaison)
                                                        {
                                                            case Comparaison.Superieur:
                                                                if (DateEntité > fdiFilter.date)
                                                                    ok = true;
                                                                break;
                                                            case Comparaison.Inferieur:
                                                                if (DateEntité < fdiFilter.date)
                                                                    ok = true;
                                                                break;
                                                        }
                                                    }
                                                    break;

                                                default: break;
                                            }
                                        }
                                    }
                                    // Any group with no matching filter makes the entity fail.
                                    allFilterOk &= ok;
                                }
                                // This branch always has at least one group, since the filter
                                // count was checked above.
                                if (allFilterOk)
                                    ret.Add(agiEntity);
                            }
                            else
                                ret.Add(agiEntity);
                        }
                    }
                    else
                        ret.Add(agiEntity);
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Updates the list in three passes: it removes entries whose layer is gone, then adds
        /// project classes, then adds background layers. Entries already in the list are never
        /// replaced, so calling this again keeps the visibility and filters the user has set.
        /// </summary>
        public void PopulateFilteredLayers()
        {
            // On commence par retirer toutes les entrées de FilteredLayers qui n'ont plus la couche correspondante
            var LayersToRemove = new List<FilteredLayer>();
            
            // Removal is done in a second loop because removing from a List inside its own foreach
            // throws InvalidOperationException.
            foreach (var FilteredLayer in FilteredLayers)
            {
                // An entry goes away, filters and all, once its overlay no longer has a layer
                // under its name.
                if(!FilteredLayer.LayerOverlay.Layers.GetKeys().Contains(FilteredLayer.Name))
                {
                    LayersToRemove.Add(FilteredLayer);
                }
            }
            foreach (var LayerToRemove in LayersToRemove)
            {
                FilteredLayers.Remove(LayerToRemove);
            }

            // On ajoute les couches projet
            if (ProjectControler.CurrentDico != null)
            {
                // Only classes of the current dictionary that also have a layer in ProjectOverlay
                // get an entry (see the check below).
                foreach (fdiClass currentDicoClass in ProjectControler.CurrentDico.Classes)
                {
                    // Presence is checked by name and overlay, as for the background layers below.
                    if (!FilteredLayers.Exists(x => x.Name == currentDicoClass.Name && x.LayerOverlay == MapActivity.TheMap.ProjectOverlay))
                    {
                        // A dictionary class with no layer on the map yet gets no entry; a later
                        // call adds it once the layer exists.
                        if (MapActivity.TheMap.ProjectOverlay.Layers.GetKeys().Contains(currentDicoClass.Name))
                        {
                            // The entry keeps the overlay, the in-memory layer and the class name;
                            // Filter uses the layer's agiClass to choose its project path.
                            FilteredLayers.Add(new FilteredLayer(MapActivity.TheMap.ProjectOverlay, 
                                MapActivity.TheMap.ProjectOverlay.Layers[currentDicoClass.Name] 
                                    as AgiInMemoryFeatureLayer, currentDicoClass.Name));
                        }
                    }
                }
            }

            // Puis les couches de fond de carte
            foreach (var layerKey in MapActivity.TheMap.BkgOverlay.Layers.GetKeys())
            {
                // Background layers already in the list keep their existing entry.
                if (!FilteredLayers.Exists(x => x.Name == layerKey && x.LayerOverlay == MapActivity.TheMap.BkgOverlay))
                {
                    // In-memory background layers keep their typed layer, so Filter can take the
                    // entity path for them when that layer carries an agiClass.
                    if (MapActivity.TheMap.BkgOverlay.Layers[layerKey] is AgiInMemoryFeatureLayer)
                    {
                        FilteredLayers.Add(new FilteredLayer(MapActivity.TheMap.BkgOverlay, MapActivity.TheMap.BkgOverlay.Layers[layerKey] as AgiInMemoryFeatureLayer, layerKey));
                    }
                    else
                    {
                        // Every other layer goes through an as ShapeFileFeatureLayer cast, which
                        // gives null for a layer of any other kind; such entries are handled in
                        // Filter through their Name.
                        FilteredLayers.Add(new FilteredLayer(MapActivity.TheMap.BkgOverlay, MapActivity.TheMap.BkgOverlay.Layers[layerKey] as ShapeFileFeatureLayer, layerKey));                        
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each layer's excluded feature ids from scratch on every call: it clears the
        /// set, then adds each feature that fails. Entries whose layer carries an agiClass are
        /// checked against agiEntity attributes; all others are checked against the feature's own
        /// column values.
        /// </summary>
        public void Filter()
        {
            // Collects distinct overlays so that each one is cleared and redrawn once, even when
            // it holds several filtered layers.
            var OverlaysToRefresh = new List<LayerOverlay>();

            foreach (FilteredLayer currentFilteredLayer in FilteredLayers)
            {
                // Pour les couches projets
                if (currentFilteredLayer.AgiLayer?.agiClass != null)
                {
                    // Here the layer key is agiClass.Name, not the entry's Name. If no layer has
                    // that key, the entry is skipped, but its overlay is still refreshed.
                    if (currentFilteredLayer.LayerOverlay.Layers.Contains(currentFilteredLayer.AgiLayer.agiClass.Name))
                    {
                        // On applique la visibilité
                        currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.AgiLayer.agiClass.Name].IsVisible = currentFilteredLayer.IsVisible;
                        (currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.AgiLayer.agiClass.Name] as FeatureLayer).FeatureIdsToExclude.Clear();
                        // Reads every feature of the layer with all its columns, so the cost grows
                        // with the layer size on each call.
                        foreach (var f in (currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.AgiLayer.agiClass.Name] as FeatureLayer).QueryTools.GetAllFeatures(ThinkGeo.MapSuite.Shapes.ReturningColumnsType.AllColumns))
                        {
                            // Looks the feature's entity up in the project mapping first, then in
                            // the background mapping, since in-memory background layers can also
                            // reach this path.
                            agiEntity agiEntity = MapActivity.TheMap.GetAEfromFeature(f) ?? MapActivity.TheMap.GetBkgAEfromFeature(f);

                            // On vérifie si le filtre est correct
                            // On sépare les fdiFilters selon leurs attibutes ciblés
                            bool allFilterOk = true; // flag de fin de boucle pour savoir si tous les filtres sont ok
                            // Same grouping as in GetFilteredEntities. With no filters there are
                            // no groups, allFilterOk stays true and no feature is hidden.
                            var SortedFdiFilters = currentFilteredLayer.AgiFilters.GroupBy(x => x.fdiAttribute.Name);
                            foreach (var GroupedFdiFilter in SortedFdiFilters)
                            {
                                bool ok = false; // flag de fin de boucle pour savoir si l'entité de l'overlay est valide
                                foreach (fdiFilter fdiFilter in GroupedFdiFilter)
                                {
                                    // Unlike GetFilteredEntities, the class name is not known to
                                    // match here. An entity of another class leaves every group
                                    // false, so it is hidden whenever the entry has at least one
                                    // filter.
                                    if (agiEntity.classe == currentFilteredLayer.Name)
                                    {
                                        // The per-type rules below are the same as in
                                        // GetFilteredEntities, including the culture-dependent
                                        // number parsing and the attribute-format dates.
                                        switch (fdiFilter.fdiAttribute.getType())
                                        {
                                            case AttribType.Texte:
                                                switch (fdiFilter.Comparaison)
                                                {
                                                    case Comparaison.Egal:              // Egal
                                                        if (agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Equals(fdiFilter.MatchingText)) ok = true;
                                                        break;
                                                    case Comparaison.Different:         // Différent
                                                        if (!agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Equals(fdiFilter.MatchingText)) ok = true;
                                                        break;
                                                    case Comparaison.Contient:          // Contient
                                                        if (agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Contains(fdiFilter.MatchingText)) ok = true;
                                                        break;
                                                    case Comparaison.NeContientPas:     // Ne contient pas
                                                        if (!agiEntity.Attrib[fdiFilter.fdiAttribute.Name].Contains(fdiFilter.MatchingText)) ok = true;
                                                        break;
                                                }
                                                break;
                                            // Menu filters use exact string equality and ignore
                                            // Comparaison.
                                            case AttribType.Menu:       // Les options des menus sont stockées dans le même champ que les valeurs
                                                if (agiEntity.Attrib[fdiFilter.fdiAttribute.Name] == fdiFilter.MatchingText)
                                                    ok = true;
                                                break;
                                            case AttribType.Numerique:
                                                // A value that does not parse fails every numeric
                                                // comparison, Different included.
                                                bool parseOk = Double.TryParse(agiEntity.Attrib[fdiFilter.fdiAttribute.Name], out double entityValue);
                                                switch (fdiFilter.Comparaison)
                                                {
                                                    case Comparaison.Egal:
                                                        if (parseOk && entityValue == fdiFilter.X)
                                                            ok = true;
                                                        break;
                                                    case Comparaison.Different:
                                                        if (parseOk && entityValue != fdiFilter.X)
                                                            ok = true;
                                                        break;
                                                    case Comparaison.Superieur:
                                                        if (parseOk && entityValue > fdiFilter.X)
                                                            ok = true;
                                                        break;
                                                    case Comparaison.Inferieur:
                                                        if (parseOk && entityValue < fdiFilter.X)
                                                            ok = true;
                                                        break;
                                                    case Comparaison.SuperieurEgal:
                                                        if (parseOk && entityValue >= fdiFilter.X)
                                                            ok = true;
                                                        break;
                                                    case Comparaison.InferieurEgal:
                                                        if (parseOk && entityValue <= fdiFilter.X)
                                                            ok = true;
                                                        break;
                                                    // Inclusive range: X = 0, Y = 5 matches 0 and 5.
                                                    case Comparaison.EntreXetY:
                                                        if (parseOk && entityValue >= fdiFilter.X && entityValue <= fdiFilter.Y)
                                                            ok = true;
                                                        break;
                                                }
                                                break;
                                            case AttribType.Fichier:
                                                // Checked true keeps entities whose file value is
                                                // empty; Checked false keeps those that have one.
                                                if (string.IsNullOrEmpty(agiEntity.Attrib[fdiFilter.fdiAttribute.Name]) == fdiFilter.Checked)
                                                    ok = true;

                                                break;
                                            case AttribType.Date:
                                                // Dates are read in the attribute's own format; a
                                                // value that does not fit leaves ok false.
                                                bool parseDateOk = TryParseDate(fdiFilter.fdiAttribute, agiEntity.Attrib[fdiFilter.fdiAttribute.Name], out DateTime DateEntité);
                                                if (parseDateOk)
                                                {
                                                    switch (fdiFilter.Comparaison)
                                                    {
                                                        case Comparaison.Superieur:
                                                            if (DateEntité > fdiFilter.date)
                                                                ok = true;
                                                            break;
                                                        case Comparaison.Inferieur:
                                                            if (DateEntité < fdiFilter.date)
                                                                ok = true;
                                                            break;
                                                    }
                                                }
                                                break;

                                            default: break;
                                        }
                                    }
                                }
                                // AND across attribute groups, as in GetFilteredEntities.
                                allFilterOk &= ok;
                            }
                            // Failing features are only excluded by id; the layer stays, and its
                            // visibility was already set from the entry.
                            if (!allFilterOk)
                                (currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.AgiLayer.agiClass.Name] as FeatureLayer).FeatureIdsToExclude.Add(f.Id);
                        }
                    }
                }
                else
                {
                    // Entries without an agiClass are found by their own Name.
                    if (currentFilteredLayer.LayerOverlay.Layers.Contains(currentFilteredLayer.Name))
                    {
                        // On applique la visibilité
                        currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.Name].IsVisible = currentFilteredLayer.IsVisible;
                        (currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.Name] as FeatureLayer)?.FeatureIdsToExclude.Clear();
                        // All columns are requested because the filters read values from
                        // ColumnValues by attribute name. A raster layer has no features.
                        foreach (var f in (currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.Name] as FeatureLayer)?.QueryTools.GetAllFeatures(ThinkGeo.MapSuite.Shapes.ReturningColumnsType.AllColumns) ?? new System.Collections.ObjectModel.Collection<ThinkGeo.MapSuite.Shapes.Feature>())
                        {
                            // On vérifie si le filtre est correct
                            // On sépare les fdiFilters selon leurs attibutes ciblés
                            bool allFilterOk = true; // flag de fin de boucle pour savoir si tous les filtres sont ok
                            // Same grouping and AND/OR rule. Menu and Fichier filters have no case
                            // in this path, so they fall to default and never match; a group made
                            // only of them hides every feature.
                            var SortedFdiFilters = currentFilteredLayer.AgiFilters.GroupBy(x => x.fdiAttribute.Name);
                            foreach (var GroupedFdiFilter in SortedFdiFilters)
                            {
                                bool ok = false; // flag de fin de boucle pour savoir si l'entité de l'overlay est valide
                                foreach (fdiFilter fdiFilter in GroupedFdiFilter)
                                {
                                    // Values come from the feature's ColumnValues, so the
                                    // attribute name must equal the column name exactly.
                                    switch (fdiFilter.fdiAttribute.getType())
                                    {
                                        case AttribType.Texte:
                                            switch (fdiFilter.Comparaison)
                                            {
                                                case Comparaison.Egal:              // Egal
                                                    // Ordinal, case-sensitive equality on the column
                                                    // string.
                                                    if (f.ColumnValues[fdiFilter.fdiAttribute.Name].Equals(fdiFilter.MatchingText)) ok = true;
                                                    break;
                                                case Comparaison.Different:         // Différent
                                                    if (!f.ColumnValues[fdiFilter.fdiAttribute.Name].Equals(fdiFilter.MatchingText)) ok = true;
                                                    break;
                                                case Comparaison.Contient:          // Contient
                                                    // Substring test on the column string; an empty
                                                    // MatchingText matches everything.
                                                    if (f.ColumnValues[fdiFilter.fdiAttribute.Name].Contains(fdiFilter.MatchingText)) ok = true;
                                                    break;
                                                case Comparaison.NeContientPas:     // Ne contient pas
                                                    if (!f.ColumnValues[fdiFilter.fdiAttribute.Name].Contains(fdiFilter.MatchingText)) ok = true;
                                                    break;
                                            }
                                            break;
                                        case AttribType.Numerique:
                                            // The current culture decides the decimal separator; a
                                            // column that does not parse fails every comparison.
                                            bool parseOk = Double.TryParse(f.ColumnValues[fdiFilter.fdiAttribute.Name], out double entityValue);
                                            switch (fdiFilter.Comparaison)
                                            {
                                                case Comparaison.Egal:
                                                    if (parseOk && entityValue == fdiFilter.X)
                                                        ok = true;
                                                    break;
                                                case Comparaison.Different:
                                                    if (parseOk && entityValue != fdiFilter.X)
                                                        ok = true;
                                                    break;
                                                case Comparaison.Superieur:
                                                    if (parseOk && entityValue > fdiFilter.X)
                                                        ok = true;
                                                    break;
                                                case Comparaison.Inferieur:
                                                    if (parseOk && entityValue < fdiFilter.X)
                                                        ok = true;
                                                    break;
                                                case Comparaison.SuperieurEgal:
                                                    if (parseOk && entityValue >= fdiFilter.X)
                                                        ok = true;
                                                    break;
                                                case Comparaison.InferieurEgal:
                                                    if (parseOk && entityValue <= fdiFilter.X)
                                                        ok = true;
                                                    break;
                                                case Comparaison.EntreXetY:
                                                    // Inclusive on both bounds, as in the other paths.
                                                    if (parseOk && entityValue >= fdiFilter.X && entityValue <= fdiFilter.Y)
                                                        ok = true;
                                                    break;
                                            }
                                            break;
                                        case AttribType.Date:
                                            // Unlike the project path, column dates are read with
                                            // DateTime.TryParse and the current culture, not the
                                            // attribute's format.
                                            bool parseDateOk = DateTime.TryParse(f.ColumnValues[fdiFilter.fdiAttribute.Name], out DateTime DateEntité);
                                            if (parseDateOk)
                                            {
                                                switch (fdiFilter.Comparaison)
                                                {
                                                    // Only strict after and before; equal dates never
                                                    // match.
                                                    case Comparaison.Superieur:
                                                        if (DateEntité > fdiFilter.date)
                                                            ok = true;
                                                        break;
                                                    case Comparaison.Inferieur:
                                                        if (DateEntité < fdiFilter.date)
                                                            ok = true;
                                                        break;
                                                }
                                            }
                                            break;

                                        default: break;
                                    }
                                }
                                // One group with no match is enough to exclude the feature.
                                allFilterOk &= ok;
                            }
                            // The cast is not null-checked here, but the loop only yields features
                            // when the layer is a FeatureLayer, so it is non-null whenever this
                            // runs.
                            if (!allFilterOk)
                                (currentFilteredLayer.LayerOverlay.Layers[currentFilteredLayer.Name] as FeatureLayer).FeatureIdsToExclude.Add(f.Id);
                        }
                    }
                }
                // Every processed entry adds its overlay, even when its layer was missing, but
                // each overlay appears only once.
                if (!OverlaysToRefresh.Contains(currentFilteredLayer.LayerOverlay))
                    OverlaysToRefresh.Add(currentFilteredLayer.LayerOverlay);
            }

            // Each overlay gets a cleared cache, then a redraw, so tiles drawn with the old
            // visibility or exclusions are not reused.
            foreach (LayerOverlay o in OverlaysToRefresh)
            {
                (o.TileCache as TileCache)?.ClearCache();

                // Refresh comes after the cache is cleared so that the new tiles reflect the
                // exclusion sets built above.
                o.Refresh();
            }
        }
        // An entity's date is read in its attribute's own format (fdiAttribute_Date.ParseDate); false when it does not match.
        private static bool TryParseDate(fdiAttribute attribute, string value, out DateTime date)
        {
            // The attribute must be an fdiAttribute_Date. Only FormatException is turned into
            // false; any other exception from the cast or from ParseDate reaches the caller.
            try
            {
                // The parse follows the format held by the attribute, so two date attributes can
                // read the same string differently.
                date = ((fdiAttribute_Date)attribute).ParseDate(value);
                return true;
            }
            catch (FormatException)
            {
                // The out parameter must be assigned on every path; the caller ignores it when
                // false is returned.
                date = default(DateTime);
                return false;
            }
        }

        /// <summary>
        /// Drops every entry along with its filters and visibility settings.
        /// </summary>
        public void Clear()
        {
            // Map layers are not touched, so their last visibility and excluded ids stay as they
            // are; a later Filter call finds no entries and changes none of them.
            FilteredLayers.Clear();
        }
    }
}
