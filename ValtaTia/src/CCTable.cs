/*
 * Resolves an XML path to a Word table in two steps: it finds the content control tagged with the
 * path's origin or its Word chiffre, then the table that lies inside that control's range. All
 * lookup happens in the constructor, and TableFound reports whether both steps succeeded.
 * Equality, hashing and ToString all rest on the path's current XPath, so two instances built for
 * the same path count as the same dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using RalleTra.Utils;

namespace ValtaTia
{
    public class CCTable
    {
        private Document document;
        private Table myTable;
        private ContentControl myControl;
        private bool tableFound = true;
        private XMLPathWithIndices path;

        public bool TableFound
        {
            get { return tableFound; }
        }
        public string Path
        {
            get
            {
                return path.CurrentXPath;
            }
        }

        /// <summary>
        /// With no indices the first matching control is used. Otherwise LastIndicatedNodeIndex
        /// counts from 1: an index of 3 needs at least three matches and picks tmpControls[2].
        /// </summary>
        public CCTable(Document sWordDocument, XMLPathWithIndices sPath)
        {
            document = sWordDocument;
            path = sPath.Clone();
            List<ContentControl> tmpControls = document.ContentControls.Cast<ContentControl>().Where(cc => cc.Tag == path.OriginPath || cc.Tag == WordTable.GetWordChiffre(path.OriginPath)).ToList();
            if (tmpControls.Count > 0)
            {
                if (path.IndexCount == 0)
                    myControl = tmpControls[0];
                else
                {
                    if (tmpControls.Count > path.LastIndicatedNodeIndex - 1)
                        myControl = tmpControls[path.LastIndicatedNodeIndex - 1];
                    else
                    {
                        tableFound = false;
                        return;
                    }
                }
            }
            else
            {
                tableFound = false;
                return;
            }

            // InRange keeps only tables that lie within the control's range. The first one
            // returned is used; if there is none, tableFound is false and myTable stays unset.
            List<Table> tmpList = document.Tables.Cast<Table>().Where(t => t.Range.InRange(myControl.Range)).ToList();
            if (tmpList.Count > 0)
            {
                myTable = tmpList[0];
            }
            else
            {
                tableFound = false;
            }
        }
        public override string ToString()
        {
            return Path;
        }

        public override bool Equals(object obj)
        {
            CCTable otherTable = obj as CCTable;
            if (otherTable == null)
                return false;
            else
                return otherTable.Path == Path;
        }

        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }
    }
}
