/*
 * Stores the public state of a subclass as JSON in a file, by default def.config under the app
 * base directory. Load overlays values from an existing file onto the current instance, and Save
 * overwrites that file.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace ZalnoLia
{
    public abstract class AppConfig
    {
       
        [JsonIgnore]
        protected virtual string ConfigSavePath {
            get {
                return AppDomain.CurrentDomain.BaseDirectory + "\\def.config";
            }
        }
        public void Load()
        {
            if (File.Exists(ConfigSavePath))
            {
                var str =File.ReadAllText(ConfigSavePath);
                JsonConvert.PopulateObject(str, this);
            }
        }
        public void Save()
        {
            File.WriteAllText(ConfigSavePath, JsonConvert.SerializeObject(this));
        }
    }
}
