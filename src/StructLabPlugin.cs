/*
 * Registers the panel that the StructLab command opens by GUID, tagged with an embedded icon or a
 * stock fallback. The constructor publishes the plug-in through Instance before Rhino calls
 * OnLoad.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.PlugIns;
using Rhino.UI;

namespace StructLab
{
    [Guid("9b1c7a9e-6a9d-4c1f-9a16-7b0f54f7acb8")]
    public class StructLabPlugin : PlugIn
    {
        public StructLabPlugin()
        {
            Instance = this;
        }

        public static StructLabPlugin Instance { get; private set; }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Load an embedded icon for the panel tab.
            Icon panelIcon = null;
            // GetManifestResourceStream returns null when no resource has this exact name, so the
            // null check below is needed.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("StructLab.icon.ico"))
            {
                if (s != null)
                {
                    panelIcon = new Icon(s);
                }
            }

            // A missing icon resource falls back to the default application icon instead of
            // failing the load.
            if (panelIcon == null)
            {
                panelIcon = SystemIcons.Application;
            }

            // Register the panel type, not an Eto.Forms.Panel instance.
            Panels.RegisterPanel(
                this,
                typeof(SliderControlPanel),
                "StructLab",
                panelIcon);

            return LoadReturnCode.Success;
        }
    }
}
