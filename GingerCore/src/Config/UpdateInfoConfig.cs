/*
 * Holds source locations, user names, passwords and a file name as string properties, and moves
 * them to and from one text line by reflection over its public properties. ToString writes
 * Name=value; for each property. Read, and the constructor that takes a string, fill only the
 * properties whose names appear in the parsed context.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GingerCore.Config
{
    public class UpdateInfoConfig
    {

        public string ConfigSource { get; set; }

        public string ConfigSourceUser { get; set; }

        public string ConfigSourcePass { get; set; }

        public string BinSource { get; set; }

        public string BinSourceUser { get; set; }

        public string BinSourcePass { get; set; }

        public string BinSourceFileName { get; set; }


        public UpdateInfoConfig()
        {
            
        }

        public UpdateInfoConfig(string settings)
        {
            Read(settings);
        }


        public override string  ToString()
        {
 	        StringBuilder sb = new StringBuilder();
            // Every pair ends with ';', including the last one, and a null value writes nothing
            // after '='.
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                sb.Append(pi.Name);
                sb.Append("=");
                sb.Append(pi.GetValue(this));
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null or empty string leaves all properties unchanged, and properties missing from the
        /// input keep their current values.
        /// </summary>
        public void Read(string val)
        {
            if (string.IsNullOrEmpty(val)) return;
            GingerContext context = new GingerContext();
            context.ReadCsvString(val, true);
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                if (context.Contains(pi.Name))
                    pi.SetValue(this, context[pi.Name]);
            }
        }

    }
}
