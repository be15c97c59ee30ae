// Stand-in for Civil 3D's Subassembly.CivilRuntime.dll: it loads the sac file and only names each macro it is asked to run.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    using System;
    using System.Xml;

    public class SubassemblyProxy
    {
        public SubassemblyProxy(string sacFile)
        {
            var document = new XmlDocument();
            document.Load(sacFile);
            _name = document.DocumentElement.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2006/xaml");
        }

        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames " + _name); }

        public void GetInputParameters() { Console.WriteLine("GetInputParameters " + _name); }

        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters " + _name); }

        public void Draw() { Console.WriteLine("Draw " + _name); }

        private readonly string _name;
    }
}
