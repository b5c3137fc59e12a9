// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: plug-in loading, commands and panels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
    /// <summary>
    /// Imitates Rhino's plug-in loading and panels: loading creates an assembly's first concrete
    /// PlugIn subclass, runs OnLoad, then registers its concrete Commands by English name; panels
    /// are kept under their type's GUID.
    /// </summary>
    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public abstract class PlugIn
    {
        protected internal virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>Loads a plug-in as Rhino does: creates its PlugIn class, calls OnLoad and registers its commands.</summary>
        public static bool LoadPlugIn(string path)
        {
            var assembly = Assembly.LoadFrom(path);
            var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            var plugInType = types.FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t));
            if (plugInType == null)
            {
                RhinoApp.WriteLine("No plug-in class in " + path);
                return false;
            }

            var plugIn = (PlugIn)Activator.CreateInstance(plugInType);
            string errorMessage = string.Empty;
            if (plugIn.OnLoad(ref errorMessage) != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine("Plug-in failed to load: " + errorMessage);
                return false;
            }

            foreach (var commandType in types.Where(t => typeof(Command).IsAssignableFrom(t)))
            {
                var command = (Command)Activator.CreateInstance(commandType);
                Command.Registered.RemoveAll(c => c.EnglishName == command.EnglishName);
                Command.Registered.Add(command);
            }

            return true;
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        internal static readonly List<Command> Registered = new List<Command>();

        public abstract string EnglishName { get; }

        protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }
}

namespace Rhino.UI
{
    public static class Panels
    {
        private static readonly Dictionary<Guid, Tuple<Type, string, System.Drawing.Icon>> Registered =
            new Dictionary<Guid, Tuple<Type, string, System.Drawing.Icon>>();

        public static void RegisterPanel(Rhino.PlugIns.PlugIn plugIn, Type panelType, string caption, System.Drawing.Icon icon)
        {
            Registered[panelType.GUID] = Tuple.Create(panelType, caption, icon);
        }

        /// <summary>Creates the registered panel type and shows it in a window.</summary>
        public static void OpenPanel(Guid panelId)
        {
            if (!Registered.TryGetValue(panelId, out var panel))
            {
                RhinoApp.WriteLine("No panel registered with id " + panelId);
                return;
            }

            if (Eto.Forms.Application.Instance == null)
                new Eto.Forms.Application();

            var content = (Eto.Forms.Control)Activator.CreateInstance(panel.Item1);
            // Opens a new floating window on each call, unlike Rhino, which docks the panel in its
            // own UI.
            new Eto.Forms.Form { Title = panel.Item2, Content = content }.Show();
        }
    }
}
