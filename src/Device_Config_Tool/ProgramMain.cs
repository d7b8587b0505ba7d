/*
 * Registers an assembly resolver before starting the WPF application, so assemblies the runtime
 * cannot find are loaded from resources embedded in this executable. The resolver looks up
 * "Name.dll", or "culture\Name.dll" for satellite assemblies, and returns null when no such
 * resource exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Globalization;
using System.Windows;

namespace Device_Config_Tool
{
    public class ProgramMain
    {
        [STAThread()]
        public static void Main()
        {
            // Hooked before App.Main so requests raised during startup are already handled.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnResolveAssembly);
            App.Main();
        }
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = new AssemblyName(args.Name);

            var path = assemblyName.Name + ".dll";
            if (assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture) == false) path = String.Format(@"{0}\{1}", assemblyName.CultureInfo, path);

            using (Stream stream = thisAssembly.GetManifestResourceStream(path))
            {
                if (stream == null) return null;
                var assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);
                return Assembly.Load(assemblyRawBytes);
            }
        }
    }
}
