/*
 * Reads and writes INI-style settings files in the title storage location, keeping every section
 * and value in one flat StringDictionary. A section is stored as its name with a null value, and
 * each entry as "section:key" with its value as text. Get and Set methods act on the current
 * section, chosen by AddSection or SetSection, and throw when none is set. Numbers are converted
 * with a fixed culture. Writing walks the sections in the dictionary's enumeration order, which
 * need not be the order they were read, and StringDictionary keys are case-insensitive and stored
 * in lowercase.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using Microsoft.Xna.Framework.Storage;
using System.Globalization;

namespace XNACommon
{
    public class XNAIni
    {
        private const char HEADER_SEPARATOR = ':';
        private string filename;
        private StringDictionary dict;
        /// <summary>
        /// Null until AddSection or SetSection runs; while parsing, each header read makes its
        /// section current, so after a read it is the last section in the file.
        /// </summary>
        private string currentsection;
        private CultureInfo ci;
        /// <summary>
        /// Reads the file at once, throwing XNAIniException if it is missing.
        /// </summary>
        public XNAIni(string filename) : this(filename, true) { }

        public XNAIni(string filename, bool readonload)
        {
            // Numbers are written and parsed with a fixed culture, so "1.5" reads the same on every
            // machine locale.
            ci = new CultureInfo("en-US");
            dict = new StringDictionary();
            this.filename = filename;
            currentsection = null;
            // Passing false gives an empty object to fill with AddSection and the setters and then
            // write out.
            if (readonload)
            {
                if (FileExists())
                {
                    ReadFromDisk();
                }
                else
                {
                    throw new XNAIniException("Ini file does not exist");
                }
            }
        }

        public void WriteToDisk()
        {
            // FileMode.Create replaces any existing file, so the written file holds only what is
            // in the dictionary.
            string filelocation = Path.Combine(StorageContainer.TitleLocation, filename);
            using (StreamWriter file = new StreamWriter(new FileStream(filelocation, FileMode.Create, FileAccess.Write)))
            {
                writeini(file);
            }
        }

        public bool FileExists()
        {
            string _file = Path.Combine(StorageContainer.TitleLocation,filename);
            return File.Exists(_file);
        }
        public void ReadFromDisk()
        {
            // Cleared first so a reread replaces all earlier contents; if parsing then fails part
            // way, what was read before the failure stays.
            dict.Clear();
            StreamReader file;

            try
            {
                string filelocation = Path.Combine(StorageContainer.TitleLocation, filename);
                file = new StreamReader(new FileStream(filelocation, FileMode.Open, FileAccess.Read));
            }
            catch (Exception ex)
            {
                // Any open failure, including a missing file, is wrapped with the file name as the
                // inner exception.
                throw new XNAIniException("ini file \"" + filename + "\" could not acccessed", ex);
            }
            try
            {
                parseini(file);
            }
            catch (Exception ex)
            {
                throw new XNAIniException("Could not read data from ini file: " + filename, ex);
            }
            finally
            {
                // Runs whether parsing succeeded or threw, so the reader is closed in both cases.
                file.Close();
            }
        }
        public void AddSection(string sectionname)
        {
            // Because parsing calls this for every header, a file that repeats a section name, in
            // any letter case, fails to load.
            if (dict.ContainsKey(sectionname))
            {
                throw new XNAIniException("Section " + sectionname + " already exists");
            }
            // The null value is what getsectioncount, getsection and writeini use to tell sections
            // from entries.
            dict.Add(sectionname, null);
            currentsection = sectionname;
        }

        public void SetSection(string sectionname)
        {
            if (!dict.ContainsKey(sectionname))
                throw new XNAIniException("Section " + sectionname + " does not exist");
            currentsection = sectionname;
        }

        public bool ContainsSection(string sectionname)
        {            
            return dict.ContainsKey(sectionname);
        }

        //Gets / Set values to current section
        public bool ContainsKey(string keyname)
        {
            if (currentsection == null)
                throw new XNAIniException("No section set");
            return dict.ContainsKey(currentsection + HEADER_SEPARATOR + keyname);
        }

        public int GetInteger(string key, int defaultvalue)
        {            
            if (currentsection == null)
                throw new XNAIniException("No section set");
            int ret;
            string keyval = currentsection + HEADER_SEPARATOR + key;
            // A missing key returns the default, but a present value that does not parse throws;
            // "12.5" is not a valid Int32 and throws.
            if (dict.ContainsKey(keyval))
            {
                try
                {
                    ret = Convert.ToInt32(dict[keyval],ci);
                }
                catch (Exception ex)
                {
                    throw new XNAIniException("Value not a valid Int32", ex);
                }
            }
            else
                return defaultvalue; 
            return ret;
        }
        public void SetInteger(string key, int value)
        {            
            if (currentsection == null)
                throw new XNAIniException("No section set");
            string keyval = currentsection + HEADER_SEPARATOR + key;            
            if (dict.ContainsKey(keyval))
                dict[keyval] = value.ToString(ci);
            else
                dict.Add(keyval, value.ToString(ci));            
        }

        public float GetFloat(string key, float defaultvalue)
        {           
            if (currentsection == null)
                throw new XNAIniException("No section set");            
            float ret;
            string keyval = currentsection + HEADER_SEPARATOR + key;
            if (dict.ContainsKey(keyval))
            {
                try
                {
                    // Parsed as a double and then narrowed, so a value beyond the float range such
                    // as "1e40" becomes infinity.
                    ret = (float)Convert.ToDouble(dict[keyval],ci);
                }
                catch (Exception ex)
                {
                    throw new XNAIniException("Value not a valid float/double", ex);
                }
            }
            else
                return defaultvalue;           
            return ret;
        }

        public void SetFloat(string key, float value)
        {            
            if (currentsection == null)
                throw new XNAIniException("No section set");
            string keyval = currentsection + HEADER_SEPARATOR + key;            
            if (dict.ContainsKey(keyval))
                dict[keyval] = value.ToString(ci);
            else
                dict.Add(keyval, value.ToString(ci));            
        }

        public double GetDouble(string key, double defaultvalue)
        {            
            if (currentsection == null)
                throw new XNAIniException("No section set");            
            double ret;
            string keyval = currentsection + HEADER_SEPARATOR + key;
            if (dict.ContainsKey(keyval))
            {
                try
                {
                    ret = Convert.ToDouble(dict[keyval],ci);
                }
                catch (Exception ex)
                {
                    throw new XNAIniException("Value not a valid float/double", ex);
                }
            }
            else
                return defaultvalue;
            
            return ret;
        }

        public void SetDouble(string key, double value)
        {           
            if (currentsection == null)
                throw new XNAIniException("No section set");
            string keyval = currentsection + HEADER_SEPARATOR + key;            
            if (dict.ContainsKey(keyval))
                dict[keyval] = value.ToString(ci);
            else
                dict.Add(keyval, value.ToString(ci));
        }

        public string GetString(string key, string defaultvalue)
        {

            if (currentsection == null)
                throw new XNAIniException("No section set");
            string ret;
            string keyval = currentsection + HEADER_SEPARATOR + key;
            if (dict.ContainsKey(keyval))
            {
                try
                {
                    ret = dict[keyval];
                }
                catch (Exception ex)
                {
                    throw new XNAIniException("Value not a valid String", ex);
                }
            }
            else
                return defaultvalue;
            
            return ret;
        }

        public void SetString(string key, string value)
        {            
            if (currentsection == null)
                throw new XNAIniException("No section set");
            string keyval = currentsection + HEADER_SEPARATOR + key;            
            if (dict.ContainsKey(keyval))
                dict[keyval] = value ?? "";
            else
                dict.Add(keyval, value ?? "");
        }

        public bool GetBoolean(string key, bool defaultvalue)
        {
            bool ret;
            if (currentsection == null)
                throw new XNAIniException("No section set");
            string keyval = currentsection + HEADER_SEPARATOR + key;
            if (dict.ContainsKey(keyval))
            {
                
                try
                {
                    // Only the exact lowercase text "true" reads as true; "True" or "1" give
                    // false, not the default.
                    ret = dict[keyval].Equals("true");
                }
                catch (Exception ex)
                {
                    throw new XNAIniException("Value not a valid boolean", ex);                    
                }
            }
            else
                return defaultvalue;
            return ret;
            
        }

        public void SetBoolean(string key, bool value)
        {
            
            if (currentsection == null)
                throw new XNAIniException("No section set");
            string keyval = currentsection + HEADER_SEPARATOR + key;
            if (dict.ContainsKey(keyval))
                if (value == true)
                    dict[keyval] = "true";
                else
                    dict[keyval] = "false";
            else
            {
                if(value==true)
                dict.Add(keyval, "true");
            else
                dict.Add(keyval, "false");
            }
        }
              
        /// <summary>
        /// Counts sections by their null-valued marker entries.
        /// </summary>
        private int getsectioncount()
        {
            int n = 0;
            foreach (System.Collections.DictionaryEntry entry in dict)
                if (entry.Value == null)
                    n++;
            return n;
        }
        /// <summary>
        /// Returns the section at the given position among the null-valued entries; writeini relies
        /// on the enumeration order staying the same between calls.
        /// </summary>
        private string getsection(int index)
        {
            int n = 0;
            foreach (System.Collections.DictionaryEntry entry in dict)
                if (entry.Value == null)
                {
                    if (n == index)
                        return (string)entry.Key;
                    else
                        n++;
                }
            throw new XNAIniException("Index exceeds number of sections");            
        }

        private void parseini(StreamReader reader)
        {
            string line;
            //regular expression for a section
            Regex sectionregex = new Regex("^\\[([^\\]]+)\\]");
            //standard value with no white space, end of line comment or hash
            Regex normalvalueregex = new Regex("^([^;#]+?)=([^;#]+)");
            //single quote, may hold white space, end of line comment or hash
            Regex singlevalueregex = new Regex("^([^;#]+?)=\\s*'([^']+)'");
            //double quote, likewise
            Regex doublevalueregex = new Regex("^([^;#]+?)=\\s*\"([^\"]+)\"");
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                // The header regex takes the text up to the first ']', so "[ Audio ]" becomes
                // "Audio" after Trim. A "[" line without a closing bracket has no match, and the
                // indexing then throws, failing the whole read.
                if (line.StartsWith("["))
                {
                    //Section header
                    MatchCollection mc = sectionregex.Matches(line);
                    GroupCollection groups = mc[0].Groups;
                    string sectionname = groups[1].Value.Trim();
                    AddSection(sectionname);
                }
                else
                {
                    //content of some kind; a quoted value is taken whole, without its quotes
                    MatchCollection mc = singlevalueregex.Matches(line);
                    if (mc.Count == 0)
                    {
                        mc = doublevalueregex.Matches(line);
                        if (mc.Count == 0)
                        {
                            mc = normalvalueregex.Matches(line);
                        }
                    }
                    if (mc.Count != 0)
                    {
                        if (currentsection == null)
                            throw new XNAIniException("Corrupt ini file: entries defined without a section");
                        GroupCollection groups = mc[0].Groups;
                        string name = groups[1].Value.Trim();
                        string value = groups[2].Value.Trim();
                        // Add throws when the same key appears twice in one section, which makes
                        // the read fail.
                        dict.Add(currentsection + HEADER_SEPARATOR + name, value);
                    }
                }
            }
            // A file with no sections and no entries, such as one holding only comments, is
            // rejected.
            if (dict.Count == 0)
                throw new XNAIniException("Ini file parsed, but no entries found");

        }

        /// <summary>
        /// Values are written bare with no quotes, and each section's entries are found by scanning
        /// the whole dictionary once per section.
        /// </summary>
        private void writeini(StreamWriter writer)
        {
            int num_sections = getsectioncount();
            for (int i = 0; i < num_sections; i++)
            {
                string section = getsection(i);
                writer.WriteLine("[{0}]", section);
                foreach (System.Collections.DictionaryEntry entry in dict)
                {
                    string k = (string)entry.Key;
                    // Matching on the name plus separator keeps entries of section "ab" out of
                    // section "a", since "ab:x" does not start with "a:".
                    if (k.StartsWith(section + HEADER_SEPARATOR))
                    {
                        // Skips the section's own null-valued marker, which also starts with its
                        // name.
                        if (entry.Value != null)
                        {
                            string[] row = k.Split(HEADER_SEPARATOR);
                            writer.WriteLine("{0}={1}", new string[2] { row[1], (string)entry.Value });                            
                        }
                    }
                }
            }
        }       


    }
}
