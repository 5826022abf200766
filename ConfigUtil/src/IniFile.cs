namespace ConfigUtil
{
    /// <summary>
    /// Sections of KEY=VALUE lines, e.g. ini["ADDRESS_INFO"]["PORT"]. Names ignore case; a missing section or key throws
    /// KeyNotFoundException.
    /// </summary>
    public class IniFile : Dictionary<string, Dictionary<string, string>>
    {
        public IniFile() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// A missing file throws FileNotFoundException when throwOnMissing is set, else leaves the sections empty.
        /// </summary>
        public void Load(string path, bool throwOnMissing)
        {
            if (!File.Exists(path))
            {
                if (throwOnMissing) throw new FileNotFoundException("ini file not found", path);
                return;
            }
            using (var reader = new StreamReader(path))
            {
                Load(reader, throwOnMissing);
            }
        }

        /// <summary>
        /// Lines starting with ';' or '#' are comments; keys before the first section are skipped.
        /// </summary>
        public void Load(TextReader reader, bool throwOnMissing)
        {
            Dictionary<string, string>? section = null;
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    if (!TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        this[name] = section;
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (section == null || eq < 0) continue;
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
    }
}
