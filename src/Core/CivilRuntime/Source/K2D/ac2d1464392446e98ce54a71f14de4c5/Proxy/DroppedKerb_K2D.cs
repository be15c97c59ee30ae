/*
 * Forwards four parameterless calls to a SubassemblyProxy that is loaded by reflection from
 * Subassembly.CivilRuntime.dll in the host executable's folder and built from a .xaml file beside
 * this assembly. The static constructor runs once for the type, looks up the four target methods,
 * creates the proxy and records a status. Each public method invokes its target only when that
 * status is Available, and otherwise reports a severe error through the Civil corridor state. That
 * corridor state and its RecordError method are resolved from AeccDbMgd.dll on the first error and
 * then kept in static fields shared by every instance.
 */
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    public class DroppedKerb_K2D
    {
        static DroppedKerb_K2D()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            // The status starts as NotFound and is overwritten in every branch below.
            _SACRuntimeFilesStatus = SACRuntimeFilesStatus.NotFound;
            _corridorState = null;
            _recordErrorMethod = null;

            // Load Subassembly.CivilRuntime.dll
            var loadPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            var runtimePath = System.IO.Path.Combine(loadPath,
                "Subassembly.CivilRuntime.dll");
            if (System.IO.File.Exists(runtimePath))
            {
                var subassemblyRuntimeAssembly = Assembly.LoadFrom(runtimePath);

                // We should not load mismatch version of Subassembly.CivilRuntime.dll
                var subassemblyRuntimeAssemblyVersion = subassemblyRuntimeAssembly.GetName().Version;
                var loadedFirstTwoDigitVersion = new Version(subassemblyRuntimeAssemblyVersion.Major, subassemblyRuntimeAssemblyVersion.Minor);
                var proxyAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                var runtimeFirstTwoDigitVersion = new Version(proxyAssemblyVersion.Major, proxyAssemblyVersion.Minor);
                // Only Major.Minor are compared; build and revision are ignored. A runtime at 2.3
                // with this proxy at 2.1 gives 2.3 >= 2.1 and is Available, while a runtime at 1.9
                // with the proxy at 2.0 is OutDated.
                if (loadedFirstTwoDigitVersion >= runtimeFirstTwoDigitVersion)
                {
                    // Prepare SubassemblyProxy and methods to calls
                    var subassemblyProxyType = subassemblyRuntimeAssembly.GetType(
                        "Autodesk.SubassemblyComposer.CivilRuntime.SubassemblyProxy", true);
                    // The lookup is by name only, so the target methods must not be overloaded.
                    _DrawMethod = subassemblyProxyType.GetMethod("Draw");
                    _GetLogicalNamesMethod = subassemblyProxyType.GetMethod("GetLogicalNames");
                    _GetInputParametersMethod = subassemblyProxyType.GetMethod("GetInputParameters");
                    _GetOutputParametersMethod = subassemblyProxyType.GetMethod("GetOutputParameters");

                    // Create the proxy from the sac file
                    var sacFile = GetXamlFile();
                    // The xaml path is passed as the constructor's single argument. Available is
                    // set only after construction succeeds.
                    _subassemblyProxy = Activator.CreateInstance(subassemblyProxyType, sacFile);
                    _SACRuntimeFilesStatus = SACRuntimeFilesStatus.Available;
                }
                else
                {
                    _SACRuntimeFilesStatus = SACRuntimeFilesStatus.OutDated;
                }
            }
            else
            {
                _SACRuntimeFilesStatus = SACRuntimeFilesStatus.NotFound;
            }
        }

        /// <summary>
        /// Resolved against this assembly's own location, not the executable folder used for the
        /// runtime DLL.
        /// </summary>
        private static string GetXamlFile()
        {
            // Return the sac file path
            var assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return System.IO.Path.Combine(assemblyPath, "ac2d1464392446e98ce54a71f14de4c5.xaml");
        }

        private static void ReportError()
        {
            // Initialization happens once: later errors reuse the cached state and RecordError
            // method.
            if (_corridorState == null)
                InitializeCorridorState();

            // Only NotFound and OutDated record anything, so a call made while Available does
            // nothing.
            if (_SACRuntimeFilesStatus == SACRuntimeFilesStatus.NotFound)
            {
                // Arguments are positional: error code, level, message, source name, then a true
                // flag.
                _recordErrorMethod.Invoke(_corridorState, new object[] {
                    _corridorError_None, _corridorErrorLevel_Severe,
                    "Subassembly.CivilRuntime.dll is not found.", "DroppedKerb_K2D", true });
            }
            else if (_SACRuntimeFilesStatus == SACRuntimeFilesStatus.OutDated)
            {
                _recordErrorMethod.Invoke(_corridorState, new object[] {
                    _corridorError_None, _corridorErrorLevel_Severe,
                    "Subassembly.CivilRuntime.dll is out of date.", "DroppedKerb_K2D", true });
            }
        }

        /// <summary>
        /// When AeccDbMgd.dll is missing this throws, so a public call on an unavailable proxy
        /// fails with an exception instead of recording an error.
        /// </summary>
        private static void InitializeCorridorState()
        {
            // Initialize CorridorState and CorridorErrorLevel
            var exeDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            var dbManaged = System.IO.Path.Combine(exeDirectory, "C3D", "AeccDbMgd.dll");
            if (System.IO.File.Exists(dbManaged))
            {
                var aeccDbMgdAssembly = Assembly.LoadFrom(dbManaged);

                // CivilApplication.ActiveDocument.CorridorState
                var civilApplicationType = aeccDbMgdAssembly.GetType("Autodesk.Civil.ApplicationServices.CivilApplication");
                // ActiveDocument is read as a public static property declared on CivilApplication,
                // so there is no target instance.
                var activeDocument = civilApplicationType.InvokeMember(
                    "ActiveDocument",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.GetProperty,
                    null,
                    null,
                    null);
                _corridorState = activeDocument.GetType().InvokeMember(
                    "CorridorState",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.GetProperty,
                    null,
                    activeDocument,
                    null);

                // CorridorState.RecordError(...)
                _recordErrorMethod = _corridorState.GetType().GetMethod("RecordError");

                // Initialize CorridorError and CorridorErrorLevel
                var corridorErrorType = aeccDbMgdAssembly.GetType("Autodesk.Civil.Runtime.CorridorError");
                var noneField = corridorErrorType.GetField("None");
                // Unboxing the enum value to int requires the enum's underlying type to be int.
                _corridorError_None = (int)noneField.GetValue(null);

                var corridorErrorLevelType = aeccDbMgdAssembly.GetType("Autodesk.Civil.Runtime.CorridorErrorLevel");
                var severeField = corridorErrorLevelType.GetField("Severe");
                _corridorErrorLevel_Severe = (int)severeField.GetValue(null);
            }
            else
            {
                throw new System.IO.FileNotFoundException("AeccDbMgd.dll is not found.");
            }
        }

        /// <summary>
        /// The proxy call's result is discarded, and null arguments mean the target must take no
        /// parameters.
        /// </summary>
        public void GetLogicalNames() {
            if (_SACRuntimeFilesStatus == SACRuntimeFilesStatus.Available)
            {
                _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
            }
            else {
                ReportError();
            }
        }

        public void GetInputParameters() {
            if (_SACRuntimeFilesStatus == SACRuntimeFilesStatus.Available)
            {
                _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
            }
            else {
                ReportError();
            }
        }

        public void GetOutputParameters() {
            if (_SACRuntimeFilesStatus == SACRuntimeFilesStatus.Available)
            {
                _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
            }
            else {
                ReportError();
            }
        }

        public void Draw() {
            if (_SACRuntimeFilesStatus == SACRuntimeFilesStatus.Available)
            {
                _DrawMethod.Invoke(_subassemblyProxy, null);
            }
            else {
                ReportError();
            }
        }

        /// <summary>
        /// All of these are static, so every instance shares one proxy, one status and one corridor
        /// error channel.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
        private static SACRuntimeFilesStatus _SACRuntimeFilesStatus;
        private static object _corridorState;
        private static MethodInfo _recordErrorMethod;
        private static int _corridorError_None;
        private static int _corridorErrorLevel_Severe;
    }
}
