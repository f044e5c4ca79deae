/*
 * Builds map layers from an AGI document so that its entities can be drawn on an Android map. For
 * each class in the document, Process takes a colour and optional symbol and buffer settings from
 * the dictionary class of the same name. It then creates an in-memory layer for point, polyline or
 * polygon classes, attaches styles and labels, and adds the class's entities as features inside an
 * edit transaction. Each added feature's id is written back to its entity's featureId, and every
 * layer is committed and closed before its feature source receives the class projection. Points
 * whose y is exactly 0 or 90 are dropped everywhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Android.Graphics;
using ObsaNex.Droid.CustomLayer;
using ObsaNex.file.agi;
using ObsaNex.file.fdi;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Android;
using ThinkGeo.MapSuite.Layers;
using ThinkGeo.MapSuite.Shapes;
using ThinkGeo.MapSuite.Styles;

namespace ObsaNex.Droid.ToShare
{
    /// <summary>
    /// Static helper with no state between calls: everything it builds goes into the overlay passed
    /// to Process, or into the entities through featureId.
    /// </summary>
    [LocalizableAttribute(false)]
    public static class ImporterAGI
    {
        /// <summary>
        /// Adds one layer per point, polyline or polygon class to overlay, plus a shared buffer
        /// layer when some entity has a positive buffer width. symbolsize sets the point circle
        /// size and font glyph size, linesize sets the line pen width, and areasize sets the
        /// polygon outline width. etiquetteSize is the label font size. etiquette selects the label
        /// text: 1 gives name plus default value, 2 gives the default value only, and any other
        /// value gives no label text. transparency lowers polygon fill alpha to 75.
        /// </summary>
        public static void Process(AgiDocument agi, fdiDicco dico, LayerOverlay overlay, Proj4Projection originalProjection, bool transparency , int symbolsize, int linesize, int areasize, int etiquette, int etiquetteSize)
        {
            // Classes are handled one at a time, and each pass scans the whole entity list for
            // entities whose classe equals the class name. The work therefore grows with classes
            // times entities.
            foreach (agiClass agiC in agi.ListClass)
            {

                Proj4Projection proj = null;
                // A fresh projection is built and opened for each class, so each layer owns its
                // own instance. When originalProjection is null, proj stays null and layers get no
                // projection, so coordinates are drawn as stored.
                if (originalProjection != null)
                {
                    // Only the parameter strings are copied from originalProjection, so the
                    // original object is never opened or closed here.
                    proj = new Proj4Projection(originalProjection.InternalProjectionParametersString, originalProjection.ExternalProjectionParametersString);
                    proj.Open();
                }

                ThinkGeo.MapSuite.Drawing.GeoColor color;

                fdiClass fc = null;
                // Without a dictionary, or when the dictionary has no class with this name, a
                // random colour is drawn for the class, so the same file can show different
                // colours on each import. When found, the dictionary's DefaultColor is copied
                // channel by channel, alpha included.
                if (dico == null)
                    color = ThinkGeo.MapSuite.Drawing.GeoColor.GetRandomGeoColor(ThinkGeo.MapSuite.Drawing.RandomColorType.All);
                else
                {
                    // fc stays null when there is no dictionary or no matching class. Every later
                    // cast to fdiClass_Point, fdiClass_Line or fdiClass_Area is guarded by an fc
                    // null check. A matching class of another subtype would make those casts throw
                    // InvalidCastException.
                    fc = dico.GetClassByName(agiC.Name);
                    if (fc != null)
                        color = ThinkGeo.MapSuite.Drawing.GeoColor.FromArgb(fc.DefaultColor.A,
                                                                             fc.DefaultColor.R,
                                                                             fc.DefaultColor.G,
                                                                             fc.DefaultColor.B);
                    else
                        color = ThinkGeo.MapSuite.Drawing.GeoColor.GetRandomGeoColor(ThinkGeo.MapSuite.Drawing.RandomColorType.All);

                }
                // Classes with any other shape type are skipped, and their projection is closed
                // again.
                switch (agiC.ShapeType)
                {
                    // Point classes: each entity becomes one PointShape placed at its
                    // MoyenneDesSommets, styled by a symbol or a condition-driven value style,
                    // plus a label.
                    case Core.GsiShapeType.glpShape_point:
                        AgiInMemoryFeatureLayer layerpoint = new AgiInMemoryFeatureLayer();
                        // The layer keeps the whole document and the dictionary class, which may
                        // be null, alongside its features.
                        layerpoint.agiDocument = agi;
                        layerpoint.agiClass = fc;
                        // Layers are keyed in the overlay by the AGI class name.
                        overlay.Layers.Add(agiC.Name,layerpoint);


                        // With a condition, features are coloured per entity through the TEST
                        // column. Without one, every feature shares a single style.
                        bool condition = DiccoHelper.HasCondition(fc);
                        if (!condition)
                        {
                            PointStyle style;
                            // The default is a circle filled with the class colour and outlined in
                            // black at 1 pixel. A font symbol is used only when a point dictionary
                            // class exists and its Symbole does not ask for the default.
                            if (fc == null || ((fdiClass_Point)fc).Symbole.UseDefault)
                                style = new PointStyle()
                                {              
                                    PointType = PointType.Symbol,
                                    SymbolType = PointSymbolType.Circle,
                                    SymbolSolidBrush = new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color),
                                    SymbolPen = new ThinkGeo.MapSuite.Drawing.GeoPen(
                                        ThinkGeo.MapSuite.Drawing.GeoColor.SimpleColors.Black, 1),
                                    SymbolSize = (float)symbolsize
                                };
                            else
                            {
                                // The font path is built from the symbol's font name, and the
                                // glyph is the character code Convert.ToInt32 gives for
                                // Symbole.Symbol. A Symbol value that cannot be converted throws
                                // here.
                                string font = "Fonts/"+((fdiClass_Point)fc).Symbole.Font + ".ttf";
                                // The glyph size comes from the symbolsize parameter, as for the
                                // default circles.
                                style = new PointStyle(new ThinkGeo.MapSuite.Drawing.GeoFont(font, symbolsize)
                                                       , Convert.ToInt32(((fdiClass_Point) fc).Symbole.Symbol)
                                                       ,
                                                       new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color));
                                // Shifts the glyph left by half the symbol size. For example,
                                // symbolsize 24 gives an X offset of -12 pixels and no vertical
                                // offset.
                                style.XOffsetInPixel =-(symbolsize/2f);
                                style.YOffsetInPixel = 0;
                            }
                            // The style is set on zoom level 1 and extended to level 20, so it
                            // applies across that whole range. The label and condition styles
                            // below use the same pattern.
                            layerpoint.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                            layerpoint.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                        }
                        else
                        {
                            // The TEST column is added with its own Open and Close before any
                            // features exist. The ValueStyle reads that column to choose each
                            // feature's style.
                            layerpoint.Open();
                            layerpoint.Columns.Add(new FeatureSourceColumn("TEST"));
                            layerpoint.Close();
                            // This condition branch always draws circles and does not use any font
                            // symbol configured in the dictionary class.
                            var valueStyle = new ValueStyle() { ColumnName = "TEST" };
                            var ssymb = new PointStyle()
                            {
                                PointType = PointType.Symbol,
                                SymbolType = PointSymbolType.Circle,
                                SymbolSolidBrush = new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color),
                                SymbolPen = new ThinkGeo.MapSuite.Drawing.GeoPen(
                                    ThinkGeo.MapSuite.Drawing.GeoColor.SimpleColors.Black, 1),
                                SymbolSize = (float)symbolsize
                            };

                            // Same circle as ssymb, but filled with the dictionary's
                            // null-condition colour instead of the class colour.
                            var sssymb = new PointStyle()
                            {
                                PointType = PointType.Symbol,
                                SymbolType = PointSymbolType.Circle,
                                SymbolSolidBrush = new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(DiccoHelper.getNullConditionColor(fc)),
                                SymbolPen = new ThinkGeo.MapSuite.Drawing.GeoPen(
                                    ThinkGeo.MapSuite.Drawing.GeoColor.SimpleColors.Black, 1),
                                SymbolSize = (float)symbolsize
                            };

                            // Features with an empty TEST value use the class colour. Only
                            // entities that match the null condition get "x" and the alternate
                            // colour.
                            valueStyle.ValueItems.Add(new ValueItem("", ssymb));
                            valueStyle.ValueItems.Add(new ValueItem("x", sssymb));

                            layerpoint.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(valueStyle);
                            layerpoint.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;


                        }
                        // Labels read the Etiquette column in Arial at etiquetteSize, using the
                        // class colour. NoOverlapping suppresses labels that would collide, while
                        // repeated texts are all allowed.
                        var textStyle = new TextStyle("Etiquette", new ThinkGeo.MapSuite.Drawing.GeoFont("Arial", etiquetteSize), new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color));
                        textStyle.OverlappingRule = LabelOverlappingRule.NoOverlapping;
                        textStyle.DuplicateRule = LabelDuplicateRule.UnlimitedDuplicateLabels;
                        textStyle.PointPlacement = PointPlacement.LowerCenter;
                        // Moves the label 20 pixels from its lower-centre placement so it sits
                        // clear of the symbol.
                        textStyle.YOffsetInPixel = -20;
                        layerpoint.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(textStyle);
                        layerpoint.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

                        // The Etiquette column must exist on the open layer before the
                        // transaction, so every added feature can carry a label value.
                        layerpoint.Open();

                        layerpoint.Columns.Add(new FeatureSourceColumn("Etiquette"));

                        // All point features for this class are batched into one transaction,
                        // which is committed after the scan.
                        layerpoint.EditTools.BeginTransaction();

                        foreach (agiEntity entity in agi.entities)
                        {
                            // Entities are matched to classes by exact, case-sensitive string
                            // equality on the class name.
                            if (entity.classe == agiC.Name)
                            {

								// Entities with no geometry, or with no vertex list, are skipped
								// and keep whatever featureId they already had.
								if (entity.objGeo?.ListeDesSommets != null)
							    {
                                    agiPoint p = null;
								    // MoyenneDesSommets is read only when getNbSommet reports at
								    // least one vertex. Otherwise p stays null and the entity is
								    // skipped.
								    if (entity.objGeo.getNbSommet() > 0)
								    {
								        p = entity.objGeo.MoyenneDesSommets;
								    }
									// A point whose y is exactly 0 or 90 is rejected by isValid
									// and never added.
									if (p != null  && isValid(p))
									{
										PointShape pointShape = new PointShape();
										pointShape.X = p.x;
										pointShape.Y = p.y;
										// Z comes from z_hae, while X and Y come straight from the
										// point with no reprojection.
										pointShape.Z = p.z_hae;

                                        if (!condition)
                                        {
                                            Dictionary<string, string> att = new Dictionary<string, string>();
                                            // Example for etiquette 1: a Name of "P1" and a
                                            // default value of "12" give "P1 - 12". With no
                                            // default value the label is just "P1".
                                            if (etiquette == 1)
                                            {
                                                // An entity without a "Name" attribute gets no name
                                                // in its label.
                                                entity.Attrib.TryGetValue("Name", out var name);
                                                // The default value comes from the same
                                                // ProjectControler helper used for list views, so
                                                // labels match the text shown in lists.
                                                var defaultValue  = ProjectControler.GetFeatureDefaultVal4ListViews(entity);
                                                att["Etiquette"] = name + (!string.IsNullOrEmpty(defaultValue)
                                                    ? " - " + defaultValue
                                                    : "");
                                            }
                                            else if (etiquette == 2)

                                            {
                                                // An empty or null default value is stored as an
                                                // empty label.
                                                var defaultValue = ProjectControler.GetFeatureDefaultVal4ListViews(entity);
                                                att["Etiquette"] = string.IsNullOrEmpty(defaultValue) ? "" : defaultValue;
                                            }
                                            // The id returned by EditTools.Add is stored on the
                                            // entity, which links the entity to its map feature.
                                            entity.featureId =
                                                layerpoint.EditTools.Add(pointShape,

                                                    att

                                                );
                                        }
                                        else
                                        {
                                            Dictionary<string, string> att = new Dictionary<string, string>();
                                            // Only entities that DiccoHelper says match the null
                                            // condition get TEST = "x" and the alternate colour.
                                            if (DiccoHelper.MatchNullCondition(fc, entity))
                                            {
                                                att["TEST"] = "x";
                                            }
                                            if (etiquette == 1)
                                            {
                                                entity.Attrib.TryGetValue("Name", out var name);
                                                var defaultValue  = ProjectControler.GetFeatureDefaultVal4ListViews(entity);
                                                att["Etiquette"] = name + (!string.IsNullOrEmpty(defaultValue  )
                                                    ? " - " + defaultValue

                                                    : "");
                                            }
                                            else if (etiquette == 2)
                                            {
                                                var defaultValue  = ProjectControler.GetFeatureDefaultVal4ListViews(entity);
                                                att["Etiquette"] = string.IsNullOrEmpty(defaultValue )
                                                    ? ""
                                                    : defaultValue;
                                            }

                                            // Same write-back as the unconditioned path; the
                                            // attribute dictionary here may also carry TEST.
                                            entity.featureId =
                                                layerpoint.EditTools.Add(pointShape,
                                                    att
                                                );
                                        }
									}

							    }
                            }
                        }

                        // Commit must come before Close so the batched features are kept. The
                        // projection is set only after the layer is closed.
                        layerpoint.EditTools.CommitTransaction();
                        layerpoint.Close();
                        // Assigning the class projection here means the features, added in file
                        // coordinates, are reprojected when the layer is drawn. When proj is null,
                        // none is applied.
                        layerpoint.FeatureSource.Projection = proj;
                        break;
                    // Polyline classes: each entity becomes a LineShape from its valid vertices,
                    // with an optional translucent buffer polygon in a separate layer.
                    case Core.GsiShapeType.glpShape_polyline:
                        AgiInMemoryFeatureLayer layerline = new AgiInMemoryFeatureLayer();
                        // The buffer layer is built up front but joins the overlay only when some
                        // entity has a positive buffer width.
                        InMemoryFeatureLayer layerbuffer = new InMemoryFeatureLayer();



                        layerline.agiDocument = agi;
                        layerline.agiClass = fc;
                        layerline.IsVisible = true;
                        overlay.Layers.Add(agiC.Name,layerline);

                        // With a condition, a ValueStyle on TEST switches between the class colour
                        // and the null-condition colour. Both pens use linesize.
                        var condition1 = DiccoHelper.HasCondition(fc);
                        if (!condition1)
                        {
                            var style = new LineStyle();
                            style.OuterPen = new ThinkGeo.MapSuite.Drawing.GeoPen(color, linesize);

                            layerline.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                            layerline.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                        }
                        else
                        {
                            layerline.Open();
                            layerline.Columns.Add(new FeatureSourceColumn("TEST"));
                            layerline.Close();

                            var valueStyle = new ValueStyle() { ColumnName = "TEST" };
                            var style = new LineStyle();
                            style.OuterPen = new ThinkGeo.MapSuite.Drawing.GeoPen(color, linesize);


                            var sstyle = new LineStyle();
                            sstyle.OuterPen =
                                new ThinkGeo.MapSuite.Drawing.GeoPen(DiccoHelper.getNullConditionColor(fc), linesize);


                            valueStyle.ValueItems.Add(new ValueItem("", style));
                            valueStyle.ValueItems.Add(new ValueItem("x", sstyle));

                            layerline.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(valueStyle);
                            layerline.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                        }


                        // Buffer polygons are filled with the class colour at alpha 100, so the
                        // line stays visible through them.
                        var solidColor = ThinkGeo.MapSuite.Drawing.GeoColor.FromArgb(100, color);
                        layerbuffer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(
                            AreaStyles.CreateSimpleAreaStyle(solidColor));
                        layerbuffer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

                        // Same label setup as for points, reading the Etiquette column.
                        var textStyle1 = new TextStyle("Etiquette", new ThinkGeo.MapSuite.Drawing.GeoFont("Arial", etiquetteSize), new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color));
                        textStyle1.OverlappingRule = LabelOverlappingRule.NoOverlapping;
                        textStyle1.DuplicateRule = LabelDuplicateRule.UnlimitedDuplicateLabels;
                        textStyle1.PointPlacement = PointPlacement.LowerCenter;
                        textStyle1.YOffsetInPixel = -20;
                        layerline.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(textStyle1);
                        layerline.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;


                        // Etiquette is added after TEST, which was added in the condition branch,
                        // and before the transaction starts.
                        layerline.Open();
                        layerline.Columns.Add(new FeatureSourceColumn("Etiquette"));

                        layerline.EditTools.BeginTransaction();


                        // Both layers have open transactions during the scan, so line and buffer
                        // features are committed together after it.
                        layerbuffer.Open();
                        layerbuffer.EditTools.BeginTransaction();
                        foreach (agiEntity entity in agi.entities)
                        {
                            if (entity.classe == agiC.Name)
                            {

                                if (entity.objGeo?.ListeDesSommets != null)
                                {
                                    // Vertices failing isValid are skipped one by one, so a line
                                    // can lose interior points and still be drawn.
                                    LineShape lineshape = new LineShape();

                                    foreach (agiPoint p in entity.objGeo.ListeDesSommets)
                                    {
                                        if (isValid(p))
                                        {
                                            lineshape.Vertices.Add(new Vertex(p.x, p.y));
                                        }
                                    }
                                    // A line with no valid vertex is not added, and its entity's
                                    // featureId is left untouched.
                                    if (lineshape.Vertices.Count > 0)
                                    {
                                        var att = new Dictionary<string, string>();
                                        // The TEST value is set only for conditioned classes,
                                        // because only they have the TEST column and value style.
                                        if (condition1)
                                        {
                                           
                                            if (DiccoHelper.MatchNullCondition(fc, entity)){
                                                att["TEST"] = "x";
                                            }
                                            
                                        }
                                        // Label text follows the same etiquette rules as for
                                        // points.
                                        if (etiquette == 1)
                                        {
                                            entity.Attrib.TryGetValue("Name", out var name);
                                            var defaultValue = ProjectControler.GetFeatureDefaultVal4ListViews(entity);
                                            att["Etiquette"] = name + (!string.IsNullOrEmpty(defaultValue)
                                             ? " - " + defaultValue

                                             : "");
                                           
                                        }
                                        else if (etiquette == 2)
                                        {
                                           var defaultValue =  ProjectControler.GetFeatureDefaultVal4ListViews(entity);
                                                att["Etiquette"] = string.IsNullOrEmpty(defaultValue )
                                                ? ""
                                                : defaultValue;
                                                
                                           
                                        }
                                        // Buffers need a line dictionary class. Without fc, no
                                        // buffer is built for the entity.
                                        if (fc != null)
                                        {
                                            // The line buffer value is a full corridor width in
                                            // metres. It is halved below, so Buffer 10 gives 5
                                            // metres on each side.
                                            var bufferWidth = ((fdiClass_Line) fc).Buffer;
                                            if (bufferWidth > 0)
                                            {
                                                // The buffer layer is added at most once, after the
                                                // class layer, on the first entity that needs it.
                                                if (!overlay.Layers.Contains(layerbuffer))
                                                {
                                                    overlay.Layers.Add(layerbuffer);
                                                }
                                                // The UTM zone is chosen from the line's own
                                                // position, which treats the line coordinates as
                                                // WGS84 longitude and latitude.
                                                var utmProjString = Proj4Projection.GetLocalUtmZoneParametersString(lineshape, "+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs");

                                                var utmProjection = new Proj4Projection("+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs", utmProjString);


                                                // A separate UTM projection is opened per buffered
                                                // entity and closed once the buffer is back in
                                                // longitude and latitude. The buffer itself uses 8
                                                // segments per quarter circle and round caps.
                                                utmProjection.Open();



                                                //projection
                                                var utmshape = utmProjection.ConvertToExternalProjection(lineshape);
                                                //and buffer
                                                utmshape = utmshape.Buffer(bufferWidth / 2, 8, BufferCapType.Round, GeographyUnit.Meter, DistanceUnit.Meter);

                                                //Once the polygon is calculated we need to convert it back to in the projection of the line shapefile
                                                var conv = utmProjection.ConvertToInternalProjection(utmshape);
                                                // Closing here keeps projections from accumulating
                                                // across entities.
                                                utmProjection.Close();


                                                // Buffer features get no attributes, so they carry
                                                // no label or TEST value.
                                                layerbuffer.EditTools.Add(conv);
                                            }
                                        }
                                        // The line is added after its buffer is computed, so
                                        // featureId refers to the line feature, not the buffer.
                                        entity.featureId = layerline.EditTools.Add(lineshape, att
                                        );
                                    }

                                }
                            }
                        }

                        // The line layer is committed and closed, and then receives the class
                        // projection.
                        layerline.EditTools.CommitTransaction();
                        layerline.Close();
                        layerline.FeatureSource.Projection = proj;


                        // The buffer layer is committed even when it was never added to the
                        // overlay or holds no features.
                        layerbuffer.EditTools.CommitTransaction();
                        layerbuffer.Close();
                        // The buffer layer gets the same projection as the line layer, matching
                        // the longitude and latitude coordinates it was converted back to.
                        layerbuffer.FeatureSource.Projection = proj;

                        break;
                    // Polygon classes: each entity becomes a polygon whose outer ring is built
                    // from its valid vertices and then closed, with an optional buffer in a second
                    // layer.
                    case Core.GsiShapeType.glpShape_polygon:


                        AgiInMemoryFeatureLayer polygon = new AgiInMemoryFeatureLayer() { IsVisible = true };
                        // polygon_buffer collects the buffers for this polygon class and joins the
                        // overlay only when needed.
                        InMemoryFeatureLayer polygon_buffer = new InMemoryFeatureLayer();



                        polygon.agiDocument = agi;
                        polygon.agiClass = fc;
                        overlay.Layers.Add(agiC.Name,polygon);

                  
                        var condition2 = DiccoHelper.HasCondition(fc);
                        if (!condition2)
                        {
                            var style = new AreaStyle();
                            // Transparency rewrites color itself to alpha 75, so the label brush
                            // below also becomes translucent. The buffer fill then overrides the
                            // alpha with 100.
                            if (transparency)
                                color = new ThinkGeo.MapSuite.Drawing.GeoColor(75, color);
                            style.FillSolidBrush = new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color);
                            style.OutlinePen =
                                new ThinkGeo.MapSuite.Drawing.GeoPen(ThinkGeo.MapSuite.Drawing.GeoColor.SimpleColors.Black,
                                 areasize);
                            polygon.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                            polygon.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                        }
                        else
                        {
                            // As for the other types, the TEST column is created on its own before
                            // the value style is attached.
                            polygon.Open();
                            polygon.Columns.Add(new FeatureSourceColumn("TEST"));
                            polygon.Close();

                            var valueStyle = new ValueStyle() { ColumnName = "TEST" };
                            // The class colour is set to alpha 75 before both the style and the
                            // later label and buffer colours are built from it.
                            if (transparency)
                                color = new ThinkGeo.MapSuite.Drawing.GeoColor(75, color);
                            var style = new AreaStyle()
                            {
                                FillSolidBrush = new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color),
                                OutlinePen = new ThinkGeo.MapSuite.Drawing.GeoPen(ThinkGeo.MapSuite.Drawing.GeoColor.SimpleColors.Black, areasize)
                            };
                            // The alternate colour fills only the areas the null condition marks; the
                            // buffer fill and the label brush below keep the class colour.
                            var nullColor = DiccoHelper.getNullConditionColor(fc);
                            // The null-condition colour receives the same alpha 75 so both fills
                            // match in opacity.
                            if (transparency)
                                nullColor = new ThinkGeo.MapSuite.Drawing.GeoColor(75, nullColor);

                            var sstyle = new AreaStyle()
                            {
                                FillSolidBrush = new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(nullColor),
                                OutlinePen = new ThinkGeo.MapSuite.Drawing.GeoPen(ThinkGeo.MapSuite.Drawing.GeoColor.SimpleColors.Black, areasize)
                            };


                            valueStyle.ValueItems.Add(new ValueItem("", style));
                            valueStyle.ValueItems.Add(new ValueItem("x", sstyle));

                            polygon.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(valueStyle);
                            polygon.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
                        }

                        // The buffer fill takes the class colour at alpha 100, whatever alpha it
                        // had before.
                        var solidColor1 = ThinkGeo.MapSuite.Drawing.GeoColor.FromArgb(100, color);
                        polygon_buffer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(
                            AreaStyles.CreateSimpleAreaStyle(solidColor1));
                        polygon_buffer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

                        // Labels use the current color, which is already translucent when
                        // transparency is on.
                        var textStyle2 = new TextStyle("Etiquette", new ThinkGeo.MapSuite.Drawing.GeoFont("Arial", etiquetteSize), new ThinkGeo.MapSuite.Drawing.GeoSolidBrush(color));
                        textStyle2.OverlappingRule = LabelOverlappingRule.NoOverlapping;
                        textStyle2.DuplicateRule = LabelDuplicateRule.UnlimitedDuplicateLabels;
                        textStyle2.PointPlacement = PointPlacement.LowerCenter;
                        textStyle2.YOffsetInPixel = -20;
                        polygon.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(textStyle2);
                        polygon.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;


                        // Etiquette is added after any TEST column, with the layer left open for
                        // the transaction.
                        polygon.Open();
                        polygon.Columns.Add(new FeatureSourceColumn("Etiquette"));


                        polygon.EditTools.BeginTransaction();

                        // The buffer layer is opened and its transaction begun alongside the
                        // polygon layer, and both are committed after the scan.
                        polygon_buffer.Open();
                        polygon_buffer.EditTools.BeginTransaction();
                        foreach (agiEntity entity in agi.entities)
                        {
                            if (entity.classe == agiC.Name)
                            {

                                if (entity.objGeo?.ListeDesSommets != null)
                                {
                                    // Only an outer ring is built; the entity's vertices form a
                                    // single ring with no holes.
                                    ThinkGeo.MapSuite.Shapes.PolygonShape polyshape = new ThinkGeo.MapSuite.Shapes.PolygonShape();
                                    foreach (agiPoint p in entity.objGeo.ListeDesSommets)
                                    {
                                        if (isValid(p))

                                        {
                                            polyshape.OuterRing.Vertices.Add(new Vertex(p.x, p.y));
                                        }
                                    }
                                    // A polygon with no valid vertex is skipped, and its entity
                                    // keeps its previous featureId.
                                    if (polyshape.OuterRing.Vertices.Count > 0)
                                    {
                                        // Repeats the first vertex at the end to close the ring.
                                        // For example, valid vertices A, B and C become A, B, C,
                                        // A.
                                        polyshape.OuterRing.Vertices.Add(polyshape.OuterRing.Vertices[0]);
                                        var att = new Dictionary<string, string>();
                                        // HasCondition is checked first, so MatchNullCondition
                                        // runs only for conditioned classes.
                                        if (condition2 && DiccoHelper.MatchNullCondition(fc, entity))
                                        {
                                            att["TEST"] = "x";
                                        }
                                        if (etiquette == 1)
                                        {
                                            entity.Attrib.TryGetValue("Name", out var name);
                                            var defaultValue  = ProjectControler.GetFeatureDefaultVal4ListViews(entity);

                                            att["Etiquette"] = name
                                            + (!string.IsNullOrEmpty(defaultValue)
                                             ? " - " + defaultValue
                                             : "");

                                        }
                                        else if (etiquette == 2)
                                        {
                                              var defaultValue  = ProjectControler.GetFeatureDefaultVal4ListViews(entity);

                                           att["Etiquette"] = string.IsNullOrEmpty(defaultValue )
                                            ? ""
                                            : defaultValue  ;

                                        }
                                        // Buffers need an area dictionary class. Without fc, the
                                        // polygon is added with no buffer.
                                        if (fc != null)
                                        {
                                            // Unlike lines, the area buffer is applied at its full
                                            // value around the polygon, not halved.
                                            var bufferWidth = ((fdiClass_Area) fc).Buffer;
                                            if (bufferWidth > 0)
                                            {
                                                // The buffer layer joins the overlay once, on the
                                                // first entity with a positive buffer width.
                                                if (!overlay.Layers.Contains(polygon_buffer))
                                                {
                                                    overlay.Layers.Add(polygon_buffer);
                                                }
                                                // With a projection, the polygon feature is
                                                // converted to proj's external projection and
                                                // buffered in metres. Without one, it is buffered
                                                // as-is with decimal-degree map units. In both cases
                                                // the distance is Buffer metres, using 8 segments
                                                // per quarter circle and round caps.
                                                var feature = (proj == null ? polyshape.GetFeature() : proj.ConvertToExternalProjection(polyshape.GetFeature())).Buffer(bufferWidth, 8, BufferCapType.Round, proj == null ? GeographyUnit.DecimalDegree : GeographyUnit.Meter, DistanceUnit.Meter);
                                                // The buffer result is read as a MultipolygonShape
                                                // and stored with the same attributes as the
                                                // polygon, label and TEST value included.
                                                var multiPolygonShape = feature.GetShape() as ThinkGeo.MapSuite.Shapes.MultipolygonShape;
                                                polygon_buffer.EditTools.Add(multiPolygonShape,att);
                                            }
                                        }
                                        // The id of the polygon feature, not of its buffer, is
                                        // stored on the entity.
                                        entity.featureId = polygon.EditTools.Add(polyshape,att 
                                        );
                                    }

                                }
                            }
                        }

                        // Commit and Close come before the projection is assigned, as for the
                        // other layer types.
                        polygon.EditTools.CommitTransaction();
                        polygon.Close();
                        polygon.FeatureSource.Projection = proj;


                        // The polygon buffer layer is committed and closed here, and its feature
                        // source is given no projection.
                        polygon_buffer.EditTools.CommitTransaction();
                        polygon_buffer.Close();
                        break;
                    // Any other shape type adds no layer; only the opened projection is released.
                    default:
                        proj?.Close();
                        break;
                }
            }
        }

        /// <summary>
        /// Point filter shared by every shape type: it decides which vertices and points reach the
        /// map.
        /// </summary>
        private static bool isValid(agiPoint p)
        {
            // Exact comparisons: y of 0 or 90 is rejected, while values such as 0.0001 or 89.9999
            // pass. The x value is never checked.
            return p.y != 0 && p.y != 90;
        }
    }
}
