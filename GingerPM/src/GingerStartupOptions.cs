/*
 * Reads and writes the startup options as plain Name=Value lines in an ini file, matching each key
 * to a public writable property of this class by reflection. LoadOptions parses the file into a
 * case-insensitive dictionary and then copies matching values into properties, converting to bool
 * or Int32 where the property needs it. SaveOptions goes the other way, writing one line per
 * public property. Any value that is missing or can't be parsed leaves the property at its current
 * value.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace GingerPM
{
    public class GingerStartupOptions
    {
        #region ini file
        /// <summary>
        /// Name only; the folder comes from the caller.
        /// </summary>
        public static string FILE_NAME = "gingerpmstart.ini";

        public bool UseApplicationVisualStyles { get; set; } = true;
        public bool UseVariouseAccounts { get; set; }


        /// <summary>
        /// If the file doesn't exist, nothing changes and every property keeps its initializer
        /// value.
        /// </summary>
        public void LoadOptions(string fileName)
        {
            if (File.Exists(fileName) == true)
            {
                string[] lines = System.IO.File.ReadAllLines(fileName);

                // split to key value in a dictionary
                Dictionary<string, string> dicOptions = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (string line in lines)
                {
                    // Splitting on '=' with empty entries removed keeps only lines of the exact
                    // form key=value. For example, "UseVariouseAccounts=true" gives 2 parts;
                    // "a=b=c" gives 3 parts and "key=" gives 1 part, so both are skipped. Keys are
                    // not trimmed.
                    string[] parts = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        // A key that appears more than once takes the value from its last line.
                        if (dicOptions.ContainsKey(parts[0]) == true)
                        {
                            dicOptions[parts[0]] = parts[1];
                        }
                        else
                        {
                            dicOptions.Add(parts[0], parts[1]);
                        }
                    }
                }

                // set our properties base on the INI file values
                PropertyInfo[] piProperties = this.GetType().GetProperties();
                foreach (PropertyInfo piProperty in piProperties)
                {
                    if (piProperty.CanWrite == true &&
                        dicOptions.ContainsKey(piProperty.Name) == true)
                    {
                        string v = dicOptions[piProperty.Name];
                        if (piProperty.PropertyType.Equals(typeof(bool)))
                        {
                            // set bool because setting string was not working - XML file issue with boolean 
                            bool bValue;
                            // A value that won't parse, such as "yes", is ignored rather than
                            // raising an error.
                            if (bool.TryParse(v, out bValue) == true)
                            {
                                piProperty.SetValue(this, bValue);
                            }
                        }
                        else if (piProperty.PropertyType.Equals(typeof(Int32)))
                        {
                            Int32 iValue;
                            if (Int32.TryParse(v, out iValue) == true)
                            {
                                piProperty.SetValue(this, iValue);
                            }
                        }
                        else
                        {
                            try
                            {
                                // A property of any other type gets the raw string, and a type
                                // mismatch is swallowed.
                                piProperty.SetValue(this, v);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the same values the property initializers give.
        /// </summary>
        void ResetPropertiesToDefault()
        {
            UseApplicationVisualStyles = true;
            UseVariouseAccounts = false;
        }

        public void SaveOptions(string fileName)
        {
            List<string> values = new List<string>();

            // Only properties are written; the static FILE_NAME field is not part of the output.
            PropertyInfo[] properties = this.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(property.Name);
                sb.Append('=');
                // A bool is written as "True" or "False", which bool.TryParse accepts on the next
                // load.
                sb.Append(property.GetValue(this));
                values.Add(sb.ToString());
            }
            try
            {
                // The old file is deleted before writing, and any IO error in this block is
                // swallowed, so a failed save leaves no error behind.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                File.WriteAllLines(fileName, values.ToArray());
            }
            catch
            {
            }
        }
        #endregion ini file

    }
}
