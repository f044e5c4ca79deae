#pragma warning disable 1591

namespace ObsaNex.file.fdi
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal partial class MultiLang {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal MultiLang() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObsaNex.file.fdi.MultiLang", typeof(MultiLang).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Données supplémentaires.
		/// </summary>
		internal static string _1 {
			get {
				return ResourceManager.GetString("_1", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Observations issues des récepteurs.
		/// </summary>
		internal static string _10 {
			get {
				return ResourceManager.GetString("_10", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Antennes du récepteur.
		/// </summary>
		internal static string _11 {
			get {
				return ResourceManager.GetString("_11", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to FDI2AFS - version  : .
		/// </summary>
		internal static string _12 {
			get {
				return ResourceManager.GetString("_12", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Visible.
		/// </summary>
		internal static string _13 {
			get {
				return ResourceManager.GetString("_13", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Epaisseur.
		/// </summary>
		internal static string _14 {
			get {
				return ResourceManager.GetString("_14", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Type de ligne.
		/// </summary>
		internal static string _15 {
			get {
				return ResourceManager.GetString("_15", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Type de remplissage.
		/// </summary>
		internal static string _16 {
			get {
				return ResourceManager.GetString("_16", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Buffer.
		/// </summary>
		internal static string _17 {
			get {
				return ResourceManager.GetString("_17", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Caractère.
		/// </summary>
		internal static string _18 {
			get {
				return ResourceManager.GetString("_18", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aide en ligne.
		/// </summary>
		internal static string _19 {
			get {
				return ResourceManager.GetString("_19", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Longueur.
		/// </summary>
		internal static string _2 {
			get {
				return ResourceManager.GetString("_2", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Périmètre.
		/// </summary>
		internal static string _20 {
			get {
				return ResourceManager.GetString("_20", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Surface.
		/// </summary>
		internal static string _21 {
			get {
				return ResourceManager.GetString("_21", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to LSE.
		/// </summary>
		internal static string _22 {
			get {
				return ResourceManager.GetString("_22", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Un fichier d&apos;aide a été installé respectant les specifications des arpenteurs géomètres. Il est possible de personnaliser l&apos;aide en suivant la documentation fournie..
		/// </summary>
		internal static string _23 {
			get {
				return ResourceManager.GetString("_23", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Bluetooth.
		/// </summary>
		internal static string _24 {
			get {
				return ResourceManager.GetString("_24", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Imprécision Verticale.
		/// </summary>
		internal static string _25 {
			get {
				return ResourceManager.GetString("_25", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Imprécision Horizontale.
		/// </summary>
		internal static string _26 {
			get {
				return ResourceManager.GetString("_26", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Nb de Satellites.
		/// </summary>
		internal static string _27 {
			get {
				return ResourceManager.GetString("_27", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Type de Position.
		/// </summary>
		internal static string _28 {
			get {
				return ResourceManager.GetString("_28", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Feature.
		/// </summary>
		internal static string _29 {
			get {
				return ResourceManager.GetString("_29", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Noeud.
		/// </summary>
		internal static string _3 {
			get {
				return ResourceManager.GetString("_3", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Point.
		/// </summary>
		internal static string _30 {
			get {
				return ResourceManager.GetString("_30", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Ligne.
		/// </summary>
		internal static string _31 {
			get {
				return ResourceManager.GetString("_31", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Surface.
		/// </summary>
		internal static string _32 {
			get {
				return ResourceManager.GetString("_32", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Couleur du render.
		/// </summary>
		internal static string _33 {
			get {
				return ResourceManager.GetString("_33", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Texte.
		/// </summary>
		internal static string _34 {
			get {
				return ResourceManager.GetString("_34", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Nombre.
		/// </summary>
		internal static string _35 {
			get {
				return ResourceManager.GetString("_35", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Date.
		/// </summary>
		internal static string _36 {
			get {
				return ResourceManager.GetString("_36", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Heure.
		/// </summary>
		internal static string _37 {
			get {
				return ResourceManager.GetString("_37", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Menu.
		/// </summary>
		internal static string _38 {
			get {
				return ResourceManager.GetString("_38", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Fichier.
		/// </summary>
		internal static string _39 {
			get {
				return ResourceManager.GetString("_39", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Edition.
		/// </summary>
		internal static string _4 {
			get {
				return ResourceManager.GetString("_4", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Signature.
		/// </summary>
		internal static string _40 {
			get {
				return ResourceManager.GetString("_40", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Croquis.
		/// </summary>
		internal static string _41 {
			get {
				return ResourceManager.GetString("_41", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Pas de Point sélectionné.
		/// </summary>
		internal static string _42 {
			get {
				return ResourceManager.GetString("_42", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Pas de Point sélectionnable sur cette couche.
		/// </summary>
		internal static string _43 {
			get {
				return ResourceManager.GetString("_43", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aucun point voisin à cette position.
		/// </summary>
		internal static string _44 {
			get {
				return ResourceManager.GetString("_44", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Pas de Polyligne sélectionée.
		/// </summary>
		internal static string _45 {
			get {
				return ResourceManager.GetString("_45", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Pas de Polyligne sélectionnable sur cette couche.
		/// </summary>
		internal static string _46 {
			get {
				return ResourceManager.GetString("_46", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aucunes polylignes voisines à cette position.
		/// </summary>
		internal static string _47 {
			get {
				return ResourceManager.GetString("_47", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Pas de Polygone sélectionné.
		/// </summary>
		internal static string _48 {
			get {
				return ResourceManager.GetString("_48", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Pas de Polygone sélectionnable sur cette couche.
		/// </summary>
		internal static string _49 {
			get {
				return ResourceManager.GetString("_49", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Export.
		/// </summary>
		internal static string _5 {
			get {
				return ResourceManager.GetString("_5", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aucuns polygones voisins à cette position.
		/// </summary>
		internal static string _50 {
			get {
				return ResourceManager.GetString("_50", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Annuler une suppression.
		/// </summary>
		internal static string _51 {
			get {
				return ResourceManager.GetString("_51", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Renommer.
		/// </summary>
		internal static string _52 {
			get {
				return ResourceManager.GetString("_52", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aucune couche ouverte.
		/// </summary>
		internal static string _53 {
			get {
				return ResourceManager.GetString("_53", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Des origines sont nécessaires sur chaque couche.
		/// </summary>
		internal static string _54 {
			get {
				return ResourceManager.GetString("_54", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Suppression.
		/// </summary>
		internal static string _55 {
			get {
				return ResourceManager.GetString("_55", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Etes vous sur de vouloir supprimer la feature.
		/// </summary>
		internal static string _56 {
			get {
				return ResourceManager.GetString("_56", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aucun feature n&apos;a été selectionné.
		/// </summary>
		internal static string _57 {
			get {
				return ResourceManager.GetString("_57", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Aucune vue ouverte.
		/// </summary>
		internal static string _58 {
			get {
				return ResourceManager.GetString("_58", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Compensation Altimétrique.
		/// </summary>
		internal static string _59 {
			get {
				return ResourceManager.GetString("_59", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Excentrement.
		/// </summary>
		internal static string _6 {
			get {
				return ResourceManager.GetString("_6", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to (Fermé).
		/// </summary>
		internal static string _7 {
			get {
				return ResourceManager.GetString("_7", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to NON.
		/// </summary>
		internal static string _8 {
			get {
				return ResourceManager.GetString("_8", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Observations issues des traitements.
		/// </summary>
		internal static string _9 {
			get {
				return ResourceManager.GetString("_9", resourceCulture);
			}
		}
	}
}
#pragma warning restore 1591
