/*
 * Tells whether the runtime DLL was found and recent enough.
 */
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    internal enum SACRuntimeFilesStatus
    {
        Available,
        NotFound,
        OutDated
    }
}
