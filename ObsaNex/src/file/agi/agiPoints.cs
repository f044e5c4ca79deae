/*
 * A typed list of agiPoint items, built on CollectionBase and tagged with a feature id and GUID.
 * It can average its points into one point, and it has a shallow copy and a per-point deep copy.
 */
using System;
using System.Collections;

namespace ObsaNex.file.agi
{
       //Cette classe permet de manipuler une collection d'objet agiPoint
	   public class agiPoints : System.Collections.CollectionBase, ICloneable
       {
		public int             featureId= 0;
		public string          featureGUID = "";
		                       
		                       
		//Accès aux propriétés   
        	public agiPoint this[int index]
        	{  
				get { return ((agiPoint) List[index]); }
				set { List[index] = value; }
        	}
		
		//Méthodes génériques
		public object Clone() {
			// MemberwiseClone copies the collection's fields by reference, so the clone shares the
			// same underlying list as this one. Use CloneDeep when the copy needs its own points.
			return base.MemberwiseClone();
		}
		
		//Méthodes
		public void Add(agiPoint value)
		{
			base.List.Add(value);
		}
        // Typed enumeration, so foreach (var p in points) gives agiPoint items.
        public new System.Collections.Generic.IEnumerator<agiPoint> GetEnumerator() { foreach (agiPoint p in List) yield return p; }
        public void Insert(int index, agiPoint value) 
        {
		    List.Insert(index, value);
        }
        /// <summary>
        /// An empty list returns null, and a single point is returned as the same stored instance.
        /// Otherwise the points are summed and divided by Count.
        /// </summary>
        public agiPoint CalcMoyenne() //Calcul l'objet moyen des différents 
        {
			if (this.Count == 0)
				return null;
			else if (this.Count == 1)
				return this[0];
			
			// This clone of the first point carries every field that is not averaged below.
			agiPoint tmpPoint = (agiPoint)this[0].Clone();
			
			double meanX=0, meanY=0;
			
			float meanZ=0, meanM=0;
			float meanPDOP=0;
			int meanDGPS = 0;
			int meanSat = 0;
			
			float meanSpeed=0;
			float meanPrecisionH=0;
			float meanPrecisionV=0;
			//--------------------
			meanX = 0;
			meanY = 0;
			
			meanZ = 0;
			meanM = 0;
			meanPDOP = 0;
			meanDGPS = 0;
			meanSat = 0;
				
			meanSpeed = 0;
			meanPrecisionH = 0;
			meanPrecisionV = 0;
			//----------
			for(int i=0; i< this.Count; i++){
				meanX += this[i].x;
				meanY += this[i].y;
				
				meanZ += this[i].z_hae;
				
				meanPDOP += this[i].pdop;				
				meanDGPS += this[i].dgps;
				meanSat += this[i].Sat;
				
				meanSpeed +=  this[i].Speed;
				meanPrecisionH +=  this[i].PrecisionH;
				meanPrecisionV +=  this[i].PrecisionV;
			}
			
			   meanX /= this.Count;
			   meanY /= this.Count;
			   
			   meanZ /= this.Count;
			   meanM /= this.Count;
			   meanPDOP /= this.Count;
			   // The dgps and Sat sums are integers, so this division truncates. For example, Sat
			   // values 7 and 8 sum to 15, and 15 / 2 gives 7.
			   meanDGPS /= this.Count;
			   meanSat /= this.Count;
			   
			   meanSpeed /= this.Count;
			   meanPrecisionH /= this.Count;
			   meanPrecisionV /= this.Count;
			
			   tmpPoint.x = meanX;
			   tmpPoint.y = meanY;
			
			   tmpPoint.z_hae = meanZ;
			   
			   tmpPoint.pdop = meanPDOP;			   
			   tmpPoint.dgps = meanDGPS;
			   tmpPoint.Sat = meanSat;
			   
			   tmpPoint.Speed = meanSpeed;
			   tmpPoint.PrecisionH =  meanPrecisionH;
			   tmpPoint.PrecisionV =  meanPrecisionV;
			   
			   return tmpPoint;
		}
		//
		public override string ToString() { 
				return "" + featureId; 
		}
        /// <summary>
        /// Each point is cloned into a new collection, but featureId and featureGUID are not
        /// copied. They keep their defaults of 0 and "".
        /// </summary>
        internal agiPoints CloneDeep() {
            agiPoints tmp = new agiPoints();
            foreach (agiPoint item in this.List) {
                tmp.Add(item.Clone() as agiPoint);
            }
            return tmp;
        }
    }
}
