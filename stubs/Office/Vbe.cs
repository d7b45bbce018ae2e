// Stand-in for the VBA project of a workbook (Microsoft.Vbe.Interop): standard modules and their
// code, held in memory. The stand-in neither runs nor saves VBA.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Vbe.Interop
{
    public enum vbext_ComponentType { vbext_ct_StdModule = 1 }

    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponents : IEnumerable
    {
        private readonly List<VBComponent> components = new List<VBComponent>();

        public VBComponent Add(vbext_ComponentType ComponentType)
        {
            int n = 1;
            while (components.Any(c => c.Name == "Module" + n)) n++;
            var component = new VBComponent { Name = "Module" + n, Type = ComponentType };
            components.Add(component);
            return component;
        }

        public void Remove(VBComponent VBComponent) => components.Remove(VBComponent);

        public IEnumerator GetEnumerator() => components.ToList().GetEnumerator();
    }

    public class VBComponent
    {
        public string Name { get; set; }
        public vbext_ComponentType Type { get; internal set; }
        public CodeModule CodeModule { get; } = new CodeModule();
    }

    public class CodeModule
    {
        private readonly List<string> lines = new List<string>();

        public int CountOfLines => lines.Count;

        /// <summary>
        /// Appends the text at the end of the module, whereas the real AddFromString inserts it
        /// before the module's first procedure.
        /// </summary>
        public void AddFromString(string String) => lines.AddRange(String.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));

        public string Lines(int StartLine, int Count) => string.Join("\r\n", lines.Skip(StartLine - 1).Take(Count));
    }
}
