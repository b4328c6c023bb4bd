#region Using Directives
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
#endregion
namespace RalleTra.Utils {
    public class XMLPathWithIndices {
        #region Members
        string path;
        char seperator;
        int indexBase;
        XmlDocument xmlDoc;
        XmlNamespaceManager xmlManager;
        List<string> nodes;
        List<bool> indicated;
        List<int> indices;
        List<string> chiffren = null;

        #region XPath
        public char OutputSeperator;
        public int SupressedLeadingNodes;
        public string OutputPrefix;

        string namesp;
        #endregion
        #region Properties   
        public string OriginPath { get { return path; } } // Original of path as string. 
        public int IndexCount    { get { return indices.Count; } } // no. of indexed nodes
        public int NodeCount { get { return path.Split(seperator).Count(); } } // no. of nodes
        public string CurrentXPath {
            get {
                string xpath = OutputPrefix; // e.g. "/document/"
                for (int j = 0; j < NodeCount; j++) {
                    if (j >= SupressedLeadingNodes)
                        xpath += indicatedNode(j) + OutputSeperator;
                }
                // Drops the trailing OutputSeperator. If every node is suppressed, this drops the
                // last char of the prefix instead: "/document/" becomes "/document".
                return xpath.Substring(0, xpath.Length - 1); // /ns:node[index] except last OutputSeperator
            }
        }
        public string Namespace {
            get {
                // Nonempty values get a trailing colon so they can prefix node names directly.
                if (string.IsNullOrEmpty(namesp))
                    return string.Empty;
                return namesp + ":";
            }
            set { namesp = value; }
        }
        public int LastIndicatedNodeIndex {
            get {
                // 0 when no node carries a position.
                if (indices.Count == 0)
                    return 0;
                return indices[indices.Count-1];
            }
        }
        /// <summary>
        /// Positions joined by '|', e.g. "2|5". SetIndices reads this format back.
        /// </summary>
        public string CurrentIndicesChiffre {
            get {
                if (indices.Count == 0)
                    return string.Empty;
                string res = string.Empty;
                foreach (int val in indices)
                    res += val.ToString() + "|";
                return res.Substring(0, res.Length-1);
            }
        }
        public List<string> Chiffren {
            get { return chiffren; }
            // Stores a copy; null gives an empty list, not null.
            set {
                chiffren = new List<string>();
                if (value != null)
                    for (int iCounter = 0; iCounter < value.Count(); iCounter++)
                        chiffren.Add(value[iCounter]);
            }
        }
        #endregion
        #endregion
        #region Constructor
        public XMLPathWithIndices(string sPath, char sSeperator, XmlDocument XMLDoc, int sSupressedLeadingNodes = 0, int sIndexbase = 1) {
            path = sPath; // XML-path e.g. /node1[1]/node2
            seperator = sSeperator; // e.g. '/'
            OutputSeperator = '/';
            indices = new List<int>(); // indices of the indicated nodes like n[index]
            nodes = sPath.Split(sSeperator).ToList(); // list of nodenames (complete) as list
            indicated = new List<bool>();
            SupressedLeadingNodes = sSupressedLeadingNodes;
            OutputPrefix = "/document/";
            Namespace = string.Empty;
            indexBase = sIndexbase; // default 1
            xmlDoc = XMLDoc; // not cloned
            xmlManager = new XmlNamespaceManager(xmlDoc.NameTable);
            // set indicated array
            for (int i = 0; i < nodes.Count; i++) {
                // Empty brackets start at the index base.
                if (nodes[i].Contains("[]")) {                 // [] might be an subexpression when searching xpath.last()
                    nodes[i] = nodes[i].Split('[')[0] + nodes[i].Split(']')[1];
                    indicated.Add(true);
                    
                    indices.Add(sIndexbase);
                } else if (nodes[i].Contains("[")) {
                    int parseInt = 0;
                    var val = nodes[i].Split('[')[1];
                    val = val.Split(']')[0];
                    // Non-numeric bracket content also falls back to the index base.
                    if (!int.TryParse(val, out parseInt)) {
                        parseInt = sIndexbase;
                    }
                    nodes[i] = nodes[i].Split('[')[0] + nodes[i].Split(']')[1];
                    indicated.Add(true);
                    indices.Add(parseInt);
                } else
                    indicated.Add(false);
            }
        }
        public XMLPathWithIndices(string sPath, char sSeperator, XmlDocument XMLDoc, bool sIndicesToFirstNode)
            : this(sPath, sSeperator, XMLDoc) {
            if (sIndicesToFirstNode)
                indicesToFirstNode();
        }
        #endregion
        #region Methods
        #region public
        public XMLPathWithIndices Clone() {
            // Rebuilt from the original text, which resets positions to those written in it. The
            // current positions are then copied over through the chiffre. The copy works on the
            // same XmlDocument.
            XMLPathWithIndices cpy = new XMLPathWithIndices(OriginPath, seperator, xmlDoc, SupressedLeadingNodes, indexBase);
            cpy.SetIndices(this.CurrentIndicesChiffre);
            return cpy;
        }

        public string Next() { // navigate to next xpath in specific term to xml, returns new xpath
            if (indices == null || indices.Count == 0)
                return CurrentXPath;
            // Odometer stepping: the deepest indexed node is tried first; when it runs out it goes
            // back to the index base and the next indexed node up is advanced. If every level runs
            // out, all positions end at the index base.
            foreach (int i in indicatedNodesIndicesDescending()) {
                int childCount=0;
                // XPath(i, 0, ...) covers nodes 0..i-1, so this counts the children of node i's
                // parent that carry node i's name. If the query fails or finds nothing, the count
                // is 0, which forces a rollover at this level.
                try{ childCount = xmlDoc.SelectSingleNode(XPath(i, 0, OutputPrefix), xmlManager).SelectNodes(Namespace + nodes[i], xmlManager).Count; }
                catch { childCount=0; }
                // Positions start at indexBase. With base 1 and position 3, stepping needs more
                // than 3 children.
                if (childCount > getNodeIndexValue(i)-indexBase+1) { 
                    setNodeIndexValue(i, getNodeIndexValue(i) + 1);                     
                    return CurrentXPath;
                }
                else
                    setNodeIndexValue(i, indexBase);
            }
            return CurrentXPath;
        }
        /// <summary>
        /// Unlike XPath, this joins with the input separator and suppresses no nodes.
        /// </summary>
        public string Path(int sNodes, int sBeginningNode=0, string sOutputPrefix = "") {
            string uri = sOutputPrefix;
            for (int j = sBeginningNode; j < sBeginningNode + sNodes; j++) {
                if (j >= NodeCount)
                    return uri.Substring(0, uri.Length - 1);
                uri += indicatedNode(j) + seperator;
            }
            return uri.Substring(0, uri.Length - 1);
        }
        /// <summary>
        /// The last node is left out. The matching node is written with empty brackets, which the
        /// constructor reads back as the index base.
        /// </summary>
        public string PathWithout1FixIndex(string sNode) {
            string uri = string.Empty;
            for (int i = 0; i < NodeCount-1; i++) {
                if (nodes[i]==sNode)
                    uri += nodes[i]+"[]" + seperator;
                else
                    uri += indicatedNode(i) + seperator;
            }
            return uri.Substring(0, uri.Length - 1);
        }
        public string XPath(int sNodes, int sBeginningNode=0, string sOutputPrefix = "") {
            string xpath = sOutputPrefix;
            for (int j = sBeginningNode; j < sBeginningNode + sNodes; j++) {
                if (j >= NodeCount)
                    return xpath.Substring(0, xpath.Length - 1);
                if (j >= SupressedLeadingNodes)
                    xpath += indicatedNode(j) + OutputSeperator;
            }
            return xpath.Substring(0, xpath.Length - 1);
        }
   
        /// <summary>
        /// Only the last segment of a given path is used as the node name.
        /// </summary>
        public string Next(string sNode) { // navigate to next xpath by indicated element
            if (sNode.Contains(seperator))
                sNode = sNode.Split(seperator).ToList().Last();
            setNodeIndexValue(sNode, getNodeIndexValue(sNode) + 1);
            return CurrentXPath;
        }
        public string Next(int sNodeIndex) { // navigate to next xpath by indicated element
            setNodeIndexValue(sNodeIndex, getNodeIndexValue(sNodeIndex) + 1);
            return CurrentXPath;
        }
        public string Previous(string sNode) {
            if (sNode.Contains(seperator))
                sNode = sNode.Split(seperator).ToList().Last();
            setNodeIndexValue(sNode, getNodeIndexValue(sNode) - 1);
            return CurrentXPath;
        }
        public string Previous(int sNodeIndex) {
            setNodeIndexValue(sNodeIndex, getNodeIndexValue(sNodeIndex) - 1);
            return CurrentXPath;
        }
        /// <summary>
        /// Entries fill indices in order. Parsing stops at the first unparsable entry, or once
        /// there are more entries than indices; entries already set are kept.
        /// </summary>
        public void SetIndices(string sChiffre) {
            if (string.IsNullOrEmpty(sChiffre))
                return;
            List<string> chiffren = sChiffre.Split('|').ToList();
            int i = 0;
            foreach (string chiffer in chiffren) {
                int val = 0;
                try {
                    val = int.Parse(chiffer);
                    indices[i] = val;
                }
                catch { return; }
                i++;
            }    
        }
        #endregion
        #region private
        #region helper
        /// <summary>
        /// Steps with Next until the path matches something in the document. It stops once the
        /// stepping comes back round to the starting path, or, after it has wrapped to the index
        /// base, back round to that, so it cannot loop forever.
        /// </summary>
        void indicesToFirstNode() { // in case if indices not valid set them to first (e.g. after changing origin)
            if (indices == null || indices.Count == 0)
                return;
            string first = CurrentXPath;
            while (xmlDoc.SelectNodes(CurrentXPath, xmlManager).Count == 0) { // to smth not indicated in xdoc
                Next();
                if (CurrentXPath == first) // we iterate over complete xpath with everything indicted=0 recalling
                    return;
                if (indices.All(index => index == indexBase)) // every cycle of Next passes the base
                    first = CurrentXPath;
            }
        }
        IEnumerable indicatedNodesIndicesDescending() {
            for (int j = this.nodes.Count-1; j >= 0; j--) { // only iterate the indicated nodes
                if (indicated[j])
                    yield return j; 
            }
        }
        #region getter setter
        int getNodeIndexValue(string sNode) { // /nord1[2] --> sNode=node1 return=2
            return getNodeIndexValue(this.nodeIndex(sNode));
        }
        /// <summary>
        /// Maps a position among all nodes to a slot in the indices list. For nodes "a", "b[2]",
        /// "c", "d[5]", node 3 is the second indexed node, so this returns indices[1] = 5.
        /// </summary>
        int getNodeIndexValue(int sNodeIndex) {
            int indicatedCount = -1; // n-th indicated/indexed node
            for (int i = 0; i < this.NodeCount; i++) {
                if (nodeIsIndicated(i))
                    indicatedCount++;
                if (sNodeIndex == i) // n indicates node in all nodes (Attention: indicatedCount might differ from Count)
                    return nodeIsIndicated(i) ? indices[indicatedCount] : 0; // i != indicatedCount
            }
            return 0;
        }
        /// <summary>
        /// Uses the same mapping as the getter: a position among all nodes becomes a slot among
        /// indexed nodes only.
        /// </summary>
        void setNodeIndexValue(int sNodeIndex, int sValue) {
            int indicatedCount = -1; // n-th indicated/indexed node
            for (int i = 0; i < this.NodeCount; i++) {
                if (nodeIsIndicated(i))
                    indicatedCount++;
                if (sNodeIndex == i) { // sNode indicates node in all nodes (Attention: indicatedCount might differ from Count)
                    if (nodeIsIndicated(i)) // a node without index has no position to set
                        indices[indicatedCount] = sValue; // i != indicatedCount
                    return;
                }
            }
        }
        void setNodeIndexValue(string sNode, int sValue) { // /nord1[2] --> sNode=node1 return=2
            setNodeIndexValue(this.nodeIndex(sNode), sValue);
        }

        bool nodeIsIndicated(string sNode) { // /nord1[2] --> true, /node1 --> false
            return nodeIsIndicated(this.nodeIndex(sNode));
        }
        bool nodeIsIndicated(int sNodeIndex) {
            return indicated[sNodeIndex];
        }
        /// <summary>
        /// A name that is not found maps to node 0.
        /// </summary>
        int nodeIndex(string sNode) { // the n-th node on the whole xpath (no only indexed)
            for (int n = 0; n < this.nodes.Count; n++) {
                if (nodes[n] == sNode)
                    return n;
            }
            return 0; // should not occur and is equal to the head-node indicating 
        }
        string indicatedNode(int sNodeIndex) { // e.g.: return ns:node1[9] for sNodeIndex=1
            if (nodeIsIndicated(sNodeIndex)) // either vergabe[2] or vergabe[]
                return Namespace+nodes[sNodeIndex] + "[" + this.getNodeIndexValue(sNodeIndex) + "]";
            else
                return Namespace+nodes[sNodeIndex];
        }
        #endregion
        #endregion
        #region Override std functions
        public override string ToString() {
            return OriginPath;
        }
        /// <summary>
        /// Equality and hash follow the current positions, so both change whenever the object is
        /// stepped. A stepped instance no longer matches a hash key stored earlier.
        /// </summary>
        public override bool Equals(object obj) {
            XMLPathWithIndices compare = obj as XMLPathWithIndices;
            if (compare == null)
                return false;
            else 
                return compare.CurrentXPath==this.CurrentXPath;
        }
        public override int GetHashCode() {
            return CurrentXPath.GetHashCode();
        }
        #endregion
        #endregion
        #endregion
    }
}
