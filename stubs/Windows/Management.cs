// Stand-in for WMI (System.Management): answers the Win32_Processor query from this machine's
// /proc/cpuinfo. Only the members the built code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly IDictionary<string, object> _properties;

        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A property that is not present gives null in this stub, where the System.Management
        /// indexer throws a ManagementException.
        /// </summary>
        public object this[string propertyName] => _properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObjectSearcher : IDisposable
    {
        // the processor features in the order of their bits in the processor signature's feature word
        private static readonly string[] FeatureBits =
        {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", "", "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", "", "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe"
        };

        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public IEnumerable<ManagementBaseObject> Get()
        {
            // Only a query ending in From Win32_Processor is answered here, and its select list is
            // ignored, where WMI runs any WQL query.
            if (!_queryString.TrimEnd().EndsWith("From Win32_Processor", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only the processor query is answered: " + _queryString);
            var processors = File.Exists("/proc/cpuinfo") ? File.ReadAllText("/proc/cpuinfo").Split("\n\n", StringSplitOptions.RemoveEmptyEntries) : new string[0];
            // At most one object is returned here, from the first /proc/cpuinfo block that has a
            // cpu family, where WMI gives one object per processor.
            return processors.Select(Parse).Where(p => p.ContainsKey("family")).Select(p => new ManagementBaseObject(new Dictionary<string, object>
            {
                ["ProcessorID"] = ProcessorId(p),
                ["Name"] = p.TryGetValue("model name", out var name) ? name : null
            })).Take(1).ToList();
        }

        private static Dictionary<string, string> Parse(string block)
        {
            var fields = block.Split('\n').Where(l => l.Contains(':')).Select(l => l.Split(':', 2)).GroupBy(f => f[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
            if (fields.TryGetValue("cpu family", out var family)) fields["family"] = family;
            return fields;
        }

        private static string ProcessorId(Dictionary<string, string> cpu)
        {
            int Field(string name) => cpu.TryGetValue(name, out var v) && int.TryParse(v, out var n) ? n : 0;
            var family = Field("cpu family");
            var model = Field("model");
            var signature = (Field("stepping") & 0xF) | ((model & 0xF) << 4) | (Math.Min(family, 0xF) << 8) | ((model >> 4) << 16) | (Math.Max(family - 0xF, 0) << 20);
            var flags = cpu.TryGetValue("flags", out var f) ? f.Split(' ') : new string[0];
            var features = 0u;
            for (var bit = 0; bit < FeatureBits.Length; bit++)
                if (FeatureBits[bit].Length > 0 && flags.Contains(FeatureBits[bit])) features |= 1u << bit;
            return features.ToString("X8") + signature.ToString("X8");
        }

        public void Dispose()
        {
        }
    }
}
