// Stand-in for the VSTO runtime's add-in base (Microsoft.Office.Tools, .Tools.Excel) and for the
// host's part: AddInHost loads an add-in as VSTO does, against an Excel stand-in Application.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using ExcelApplication = Microsoft.Office.Interop.Excel.Application;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        /// <summary>
        /// Only GetRibbonFactory is kept; the real Factory also creates custom task pane
        /// collections and other host objects.
        /// </summary>
        RibbonFactory GetRibbonFactory();
    }

    public abstract class AddInBase
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
        protected virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];
        protected virtual object RequestComAddInAutomationService() => null;

        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)serviceProvider.GetService(type);

        internal void Load() { Initialize(); FinishInitialization(); }
        internal IRibbonExtension[] Ribbons() => CreateRibbonObjects();
        internal object Automation() => RequestComAddInAutomationService();
        internal void Unload() => OnShutdown();
    }

    /// <summary>
    /// Plays the host's part: constructs the add-in with its factory and service provider, runs
    /// Initialize and Startup, creates the ribbons, raises their Load, and hands the automation
    /// object to Excel's COMAddIns under the add-in's assembly name.
    /// </summary>
    public sealed class AddInHost : IServiceProvider, Microsoft.Office.Tools.Excel.ApplicationFactory
    {
        private readonly ExcelApplication application;
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        private AddInHost(ExcelApplication application) { this.application = application; }

        public AddInBase AddIn { get; private set; }
        public RibbonBase[] Ribbons => ribbonFactory.Ribbons.ToArray();

        public static AddInHost Load(Assembly addInAssembly, ExcelApplication application, bool raiseRibbonLoad = true)
        {
            var host = new AddInHost(application);
            Type type = addInAssembly.GetTypes().Single(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            host.AddIn = (AddInBase)Activator.CreateInstance(type, host, host);
            host.AddIn.Load();
            application.COMAddIns.Register(addInAssembly.GetName().Name, host.AddIn.Automation());
            host.ribbonFactory.Ribbons.AddRange(host.AddIn.Ribbons().Cast<RibbonBase>());
            if (raiseRibbonLoad)
                foreach (RibbonBase ribbon in host.Ribbons) ribbon.RaiseLoad();
            return host;
        }

        public RibbonButton Button(string name) => Ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>().FirstOrDefault(b => b.Name == name);

        public void Shutdown() => AddIn.Unload();

        RibbonFactory Factory.GetRibbonFactory() => ribbonFactory;

        object IServiceProvider.GetService(Type serviceType) => serviceType == typeof(ExcelApplication) ? application : null;
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public interface ApplicationFactory : Factory { }
}
