/*
 * Shifts the current line sideways by a distance in metres, either moving it in place or adding a
 * number of shifted copies. OnCreateView reads the first and last vertices of the current entity
 * and computes the direction from one to the other. The click handler turns that direction by 90
 * degrees, one way or the other according to the switch, and translates every vertex by the
 * offset. With zero iterations the entity itself moves; otherwise each copy is cloned from the
 * current entity, shifted, added to the entities and made current. The project is then saved and
 * the dialog closed.
 */
using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using ThinkGeo.MapSuite;
using ThinkGeo.MapSuite.Shapes;

namespace ObsaNex.Droid.Dialogs
{
    class DuplicateLineDialogFrgt : DialogFragment
    {
        private EditText iteration;
        private EditText offsetH;
        /// <summary>
        /// Direction from the first to the last vertex in degrees, counterclockwise from east,
        /// measured once when the view is created.
        /// </summary>
        private double angle;
        private Switch orientation;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.dialog_duplicateLine, container, false);
            var valider = view.FindViewById<Button>(Resource.Id.boutonDuplicateLine);
            valider.Click += onDuplicateLineClick;

            offsetH = view.FindViewById<EditText>(Resource.Id.editTextOffsetH);
            iteration = view.FindViewById<EditText>(Resource.Id.editTextIteration);
            iteration.Text = "0";
            orientation = view.FindViewById<Switch>(Resource.Id.switchOrientation);

            var p0 = ProjectControler.CurrentAgiEntity.objGeo.getSommetAt(0);
            var p1 = ProjectControler.CurrentAgiEntity.objGeo.getSommetAt(ProjectControler.CurrentAgiEntity.objGeo.getNbSommet()-1);

            // The longitude difference is scaled by the cosine of the start latitude so that east
            // and north steps are comparable; e.g. at latitude 60, a longitude difference of 0.002
            // counts as 0.001.
            var x1 = (p1.x - p0.x) * Math.Cos(p0.y * Math.PI / 180);
            var y1 = p1.y - p0.y;
            // Atan2 returns -180 to 180; e.g. x1 = 1 and y1 = 1 give 45.
            angle = Math.Atan2(y1, x1) * 180 / Math.PI;

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            base.OnActivityCreated(savedInstanceState);
            Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_fade;
        }


        private void onDuplicateLineClick(object sender, EventArgs e)
        {
            try
            {
                int iterationsNumber;
                // Unparsable text leaves iterationsNumber at 0 through TryParse, which means the
                // line moves in place.
                int.TryParse(iteration.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out iterationsNumber);

                double offset;
                double.TryParse(offsetH.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out offset);
                // An unparsable offset also arrives here as 0 and so becomes 1 metre.
                if (offset == 0)    //cas pareil que 1
                {
                    offset = 1;
                }

                if (iterationsNumber == 0)
                {
                    foreach (var p in ProjectControler.CurrentAgiEntity.objGeo.ListeDesSommets)
                    {
                        double newAngle = 0;
                        if (orientation.Checked)
                        {
                            // Checked turns the direction clockwise, to the right of the line from
                            // first to last vertex, and unchecked turns it counterclockwise; e.g.
                            // angle 0 gives -90 (south) or 90 (north).
                            newAngle = angle - 90;
                        }
                        else
                        {
                            newAngle = angle + 90;
                        }
                        var decalageX = offset * Math.Cos(newAngle * Math.PI / 180);
                        var decalageY = offset * Math.Sin(newAngle * Math.PI / 180);

                        var p2 = new PointShape(p.x, p.y);
                        // x and y are treated as decimal degrees and the offsets as metres, e.g.
                        // offset 2 at newAngle 90 moves the point about 2 m north.
                        p2.TranslateByOffset(decalageX, decalageY, GeographyUnit.DecimalDegree, DistanceUnit.Meter);

                        p.x = p2.X;
                        p.y = p2.Y;
                    }
                }
                else
                {
                    for (var i = 0; i < iterationsNumber; i++)
                    {
                        // Cloned from CurrentAgiEntity, which each pass then sets to the new copy,
                        // so copy n lies n offsets from the original.
                        var offsetAgiEntity = ProjectControler.CurrentAgiEntity.CloneDeep();                        
                        // Each copy gets a fresh default name for its class instead of the
                        // source's name.
                        offsetAgiEntity.Attrib["Name"] = ProjectControler.GetDefaultFeatureName(offsetAgiEntity.classe);
                        foreach (var p in offsetAgiEntity.objGeo.ListeDesSommets)
                        {
                            double newAngle = 0;
                            if (orientation.Checked)
                            {
                                newAngle = angle - 90;
                            }
                            else
                            {
                                newAngle = angle + 90;
                            }
                            var decalageX = offset * Math.Cos(newAngle * Math.PI / 180);
                            var decalageY = offset * Math.Sin(newAngle * Math.PI / 180);

                            var p2 = new PointShape(p.x, p.y);
                            p2.TranslateByOffset(decalageX, decalageY, GeographyUnit.DecimalDegree, DistanceUnit.Meter);

                            p.x = p2.X;
                            p.y = p2.Y;
                        }

                        ProjectControler.Entities.Add(offsetAgiEntity);
                        ProjectControler.CurrentAgiEntity = offsetAgiEntity;
                    }
                }

                // Reached only if every step above succeeded; an exception skips the save and
                // leaves the dialog open.
                ProjectControler.CurrentAgi.Save();
                Dismiss();
            }
            catch(Exception ex)
            {
            }
            
        }

    }


}
