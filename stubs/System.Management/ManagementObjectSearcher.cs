// Stand-in for WMI, which only Windows has: the members of System.Management that CUFU
// calls. The searcher evaluates its WQL against the instances listed in <class>.txt, a
// tab-separated file whose first line names the properties, in the folder that the
// environment variable WMI_STUB_DATA names; no variable or no file means no instances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management {
	public class EnumerationOptions {
		public bool Rewindable { get; set; }
		public bool ReturnImmediately { get; set; }
	}

	public class ManagementObject {
		Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName] {
			get { return properties[propertyName]; }
			internal set { properties[propertyName] = value; }
		}
	}

	public class ManagementObjectCollection : List<ManagementObject> {
	}

	public class ManagementObjectSearcher : IDisposable {
		string query_text;

		/// <summary>
		/// Here scope and options are ignored. The real searcher connects to the WMI namespace that
		/// scope names and applies the options.
		/// </summary>
		public ManagementObjectSearcher(string scope, string query, EnumerationOptions options) {
			query_text = query;
		}

		public ManagementObjectCollection Get() {
			ManagementObjectCollection found = new ManagementObjectCollection();
			Match query = Regex.Match(query_text, @"^\s*select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(.*?))?\s*$", RegexOptions.IgnoreCase);
			if(!query.Success)
				throw new ArgumentException("Not a WQL query: " + query_text);
			// Each OR group is a list of terms that must all hold.
			List<List<string[]>> or_groups = new List<List<string[]>> { new List<string[]>() };
			if(query.Groups[3].Success) {
				Match term = Regex.Match(query.Groups[3].Value, @"\G\s*(\w+)\s*=\s*'([^']*)'\s*(and|or|$)", RegexOptions.IgnoreCase);
				int read_to = 0;
				for(;term.Success;term = term.NextMatch()) {
					or_groups[or_groups.Count - 1].Add(new string[] { term.Groups[1].Value, term.Groups[2].Value });
					if(term.Groups[3].Value.Equals("or", StringComparison.OrdinalIgnoreCase))
						or_groups.Add(new List<string[]>());
					read_to = term.Index + term.Length;
				}
				if(read_to != query.Groups[3].Length || or_groups[or_groups.Count - 1].Count == 0)
					throw new ArgumentException("Unsupported WHERE clause: " + query.Groups[3].Value);
			}
			string folder = Environment.GetEnvironmentVariable("WMI_STUB_DATA");
			if(string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, query.Groups[2].Value + ".txt")))
				return found;
			string[] lines = File.ReadAllLines(Path.Combine(folder, query.Groups[2].Value + ".txt"));
			string[] names = lines[0].Split('\t');
			string[] selected = Regex.Split(query.Groups[1].Value.Trim(), @"\s*,\s*");
			for(int row = 1;row < lines.Length;row++) {
				if(lines[row].Length == 0)
					continue;
				string[] values = lines[row].Split('\t');
				Dictionary<string, string> instance = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				for(int i = 0;i < names.Length && i < values.Length;i++)
					instance[names[i]] = values[i];
				if(!or_groups.Exists(group => group.TrueForAll(t => instance.ContainsKey(t[0]) && string.Equals(instance[t[0]], t[1], StringComparison.OrdinalIgnoreCase))))
					continue;
				ManagementObject result = new ManagementObject();
				foreach(KeyValuePair<string, string> property in instance) {
					if(selected[0] == "*" || Array.Exists(selected, s => s.Equals(property.Key, StringComparison.OrdinalIgnoreCase)))
						result[property.Key] = property.Value;
				}
				found.Add(result);
			}
			return found;
		}

		/// <summary>
		/// This does nothing here, while the real searcher releases its WMI resources.
		/// </summary>
		public void Dispose() {
		}
	}
}
