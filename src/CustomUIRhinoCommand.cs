using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace StructLab
{
    /// <summary>
    /// Opens the persistent StructLab panel.
    /// </summary>
    public class CustomUIRhinoCommand : Command
    {
        /// <summary>
        /// Users type this name at the Rhino command line to run the command.
        /// </summary>
        public override string EnglishName => "StructLab";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Ensure Rhino panel is open
            Panels.OpenPanel(typeof(SliderControlPanel).GUID);
            // Success is returned every time this runs.
            return Result.Success;
        }
    }
}
