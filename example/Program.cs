// Does Civil 3D's part: creates the subassembly and calls its four macros.
namespace Example
{
    using Autodesk.SubassemblyComposer.CivilRuntime;

    public static class Program
    {
        public static void Main()
        {
            var subassembly = new DroppedKerb_K2D();
            // The tests expect the four macro lines in exactly this order.
            subassembly.GetLogicalNames();
            subassembly.GetInputParameters();
            subassembly.GetOutputParameters();
            subassembly.Draw();
        }
    }
}
