/*
 * Hooks the add-in into Word at startup: it stores the Word application in Settings and records
 * the full name of each document Word opens. CreateRibbonObjects gives Word one ribbon bound to
 * the same application.
 */
using System;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using ValtaTia.Utils;

namespace ValtaTia
{
    public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        /// <summary>
        /// Gesetzt, solange die Felder übertragen werden: das Öffnen-Ereignis richtet dann nichts neu ein.
        /// </summary>
        public static bool IgnoreRebuild = false;

        public ThisAddIn()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Everything that later reaches Word through Settings.Instance.App depends on this
            // assignment.
            Settings.Instance.App = this.Application;
            this.Application.DocumentOpen += Application_DocumentOpen;
        }

        public static void Application_DocumentOpen(Document doc)
        {
            if (IgnoreRebuild)
                return;
            // While IgnoreRebuild is true, CurrentFilename keeps its previous value.
            Settings.Instance.CurrentFilename = doc.FullName;
        }

        protected override IRibbonExtension[] CreateRibbonObjects()
        {
            return new IRibbonExtension[] { new RibbonBelsaviaControl() { Application = this.Application } };
        }
    }
}
