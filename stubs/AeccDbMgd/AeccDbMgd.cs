// Stand-in for Civil 3D's AeccDbMgd.dll: only the corridor state that the proxy reports its errors on.
namespace Autodesk.Civil.ApplicationServices
{
    using Autodesk.Civil.Runtime;

    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument { get; } = new CivilDocument();
    }

    public class CivilDocument
    {
        public CorridorState CorridorState { get; } = new CorridorState();
    }
}

namespace Autodesk.Civil.Runtime
{
    using System;

    public enum CorridorError
    {
        None = 0
    }

    public enum CorridorErrorLevel
    {
        Severe = 3
    }

    public class CorridorState
    {
        /// <summary>
        /// Ignores showInEventViewer; only prints the error to standard output instead of recording
        /// it.
        /// </summary>
        public void RecordError(CorridorError error, CorridorErrorLevel errorLevel, string description, string source, bool showInEventViewer)
        {
            Console.WriteLine("{0} {1}: {2} ({3})", errorLevel, error, description, source);
        }
    }
}
