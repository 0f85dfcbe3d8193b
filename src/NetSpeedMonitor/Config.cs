/*
 * Loads a settings file of "key:value" lines into a string dictionary when the object is built,
 * and Save writes the current entries back to the same path in that format.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NetSpeedMonitor
{
    class Config
    {
        private string configPath;
        public Dictionary<string, string> Items { get { return dict; } }
        private Dictionary<string, string> dict = new Dictionary<string, string>();
        public Config(string path)
        {
            configPath = path;
            using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
            {
                string line="";
                while((line=sr.ReadLine()) != null)
                {
                    // The split stops at the first colon, so a value may itself contain colons; a
                    // line without a colon, or a repeated key, throws here.
                    string[] kvp = line.Split(new char[] { ':' }, 2);
                    dict.Add(kvp[0], kvp[1]);
                }
            }
        }
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kvp in dict)
            {
                sb.AppendLine(kvp.Key+":"+kvp.Value);
            }
            System.IO.File.WriteAllText(configPath, sb.ToString());
        }
    }
}
