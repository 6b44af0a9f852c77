using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

public partial class AssemblyLoader
{
  /// <summary>
  /// Guarded by Module1.AssemblyLoaderRegistered, so repeated calls attach the handlers only once and a later call does
  /// not overwrite Module1.AssemblyLoaderInstance.
  /// </summary>
  public static void RegisterAssemblyLoader(int instance)
  {
    if (Module1.AssemblyLoaderRegistered)
      return;
    AppDomain currentDomain = AppDomain.CurrentDomain;
    currentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
    Module1.AssemblyLoaderRegistered = true;
    Module1.AssemblyLoaderInstance = (ulong) instance;
    currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
    currentDomain.DomainUnload += new EventHandler(OnDomainUnload);
  }

  public static void UnRegisterAssemblyLoader()
  {
    if (!Module1.AssemblyLoaderRegistered)
      return;
    AppDomain currentDomain = AppDomain.CurrentDomain;
    // Removing with a new delegate works because delegates to the same static method compare
    // equal. Unregistering twice is harmless, since the flag returns early.
    currentDomain.DomainUnload -= new EventHandler(OnDomainUnload);
    currentDomain.UnhandledException -= new UnhandledExceptionEventHandler(OnUnhandledException);
    currentDomain.AssemblyResolve -= new ResolveEventHandler(ResolveAssembly);
    Module1.AssemblyLoaderRegistered = false;
  }

  /// <summary>
  /// Loads an assembly the runtime did not find from the broker's own folder, by its simple name.
  /// Returns null when that folder has no such file.
  /// </summary>
  public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
  {
    string path = Path.Combine(Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location), new AssemblyName(args.Name).Name + ".dll");
    if (!File.Exists(path))
      return null;
    return Assembly.LoadFrom(path);
  }

  public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
  {
    // ExceptionObject may not be an Exception, but ToString still applies.
    if (e == null)
      return;
    Debug.Print(e.ExceptionObject.ToString());
  }

  public static void OnDomainUnload(object sender, EventArgs e)
  {
    if (e == null)
      return;
    Debug.Print("OnDomainUnload");
  }
}
