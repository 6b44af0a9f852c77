// Stand-in for the add-in base class of the VSTO runtime (Microsoft.Office.Tools.AddInBase). The host
// program plays the runtime: it creates the add-in, hands it its services (the host's application
// object, the task panes), asks for the ribbon object, raises Startup, and Shutdown when it unloads it.
using System;
using System.Runtime.CompilerServices;
using Microsoft.Office.Core;

[assembly: InternalsVisibleTo("OfficeHost")]
[assembly: InternalsVisibleTo("BriroVan.Tests")]

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>
        /// The add-in's generated part takes its fields from the host's services here.
        /// </summary>
        protected virtual void Initialize(IServiceProvider host)
        {
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        internal IRibbonExtensibility Load(IServiceProvider host)
        {
            Initialize(host);
            return CreateRibbonExtensibilityObject();
        }

        internal void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        internal void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}
