using System;
using System.Collections.Generic;
using System.Linq;

namespace RalleTra.Utils {

    /// <summary>
    /// <para>Basisklasse fuer typisierte Strop-Dictionaries, die Gross- und Kleinschreibung ignorieren und 
    /// erweiterte Leistungsmerkmale wie Fallback-Wert haben</para>
    /// <para>Siehe auch:</para><seealso cref="Strop"/></summary>
    public class GeneralizedStringDict<T> {
        #region implementation
        
    	// Geh. Liste
    	protected Dictionary<string,T> items;

		// Default indexer
		public T this[string k] {
    		get {
				string k2=Strop.Normiere(k);
				T ret;
				if (items.TryGetValue(k2,out ret)) return ret;
				return default(T);
			}

            set {
              string k3=Strop.Normiere(k);
              items[k3]=value;
            }
		}

		public GeneralizedStringDict() {
    		// neues Dictionary mit case-insensetivem Stringkomperator erstellen
            items = new Dictionary<string, T>(new StringCaseInsensitiveComparer());
		}

		public bool HasKey(string key) {
			T value;
			string k2=Strop.Normiere(key);
			return items.TryGetValue(k2,out value);
		}

        public List<string> Keys {
            get {
                List<string> ret = new List<string>();
                foreach (string k in items.Keys) {
                    ret.Add(k);
                }
                return ret;
            }
        }

		public bool HasValue(string value) {
			return items.Keys.Count(x => (items[x] as string) == value) > 0;
		}

	    #endregion
	    /// <summary>
	    /// Liefert Inhalt des Dictionaries (zur einfacheren Fehlersuche!)
	    /// </summary>
	    public override string ToString() {
	        if (this != null) {
	            string result="{";
	            Keys.ForEach(x => result+="("+x+":"+items[x]+")");
	            return result+"}";
	        } else
	            return "null";
	    }
	}
}
