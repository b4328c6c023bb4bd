// Stand-in for the VSTO runtime (Microsoft.Office.Tools): the ribbon designer types and the add-in base class by
// which the Word host loads an add-in. No VSTO exists on this machine; only what the add-in and the host call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    public interface IRibbonExtension { }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; private set; }
    }

    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() { return new RibbonTab(); }
        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
    }

    public abstract class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout = true) { }
        public void PerformLayout() { }
    }

    public abstract class RibbonControl : RibbonComponent { }

    public class RibbonTab : RibbonComponent { public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>(); }

    public class RibbonGroup : RibbonComponent { public List<RibbonControl> Items { get; } = new List<RibbonControl>(); }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }
        public System.Drawing.Image Image { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;
        /// <summary>What Word does when the user clicks the button.</summary>
        public void PerformClick() { if (Click != null) Click(this, new RibbonControlEventArgs(this)); }
    }

    public class RibbonBase : Component, IRibbonExtension
    {
        protected RibbonBase() { Factory = new RibbonFactory(); }
        public RibbonFactory Factory { get; private set; }
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public string Name { get; set; }
        public string RibbonType { get; set; }
    }

    public abstract class RibbonCollectionBase
    {
        protected T GetRibbon<T>() where T : RibbonBase { return AddInBase.LoadedRibbons.OfType<T>().FirstOrDefault(); }
    }
}

namespace Microsoft.Office.Tools
{
    using Microsoft.Office.Tools.Ribbon;

    /// <summary>The add-in base as VSTO has it: the host sets Application, starts the add-in and asks it for ribbons.</summary>
    public abstract class AddInBase
    {
        internal static readonly List<IRibbonExtension> LoadedRibbons = new List<IRibbonExtension>();

        public Microsoft.Office.Interop.Word.Application Application { get; private set; }
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual IRibbonExtension[] CreateRibbonObjects() { return new IRibbonExtension[0]; }

        /// <summary>Called by the host: hands over Word, raises Startup and returns the add-in's ribbons.</summary>
        public IRibbonExtension[] Load(Microsoft.Office.Interop.Word.Application application)
        {
            Application = application;
            if (Startup != null) Startup(this, EventArgs.Empty);
            var ribbons = CreateRibbonObjects();
            LoadedRibbons.AddRange(ribbons);
            return ribbons;
        }

        public void Unload() { if (Shutdown != null) Shutdown(this, EventArgs.Empty); }
    }
}
