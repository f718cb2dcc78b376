/*
 * Keeps string values under string keys in one JSON file in the local application data folder.
 * Each call reads the whole file, and each change rewrites the whole file. Get_Value, Save_Value
 * and Delete_Value each hold one static lock around their read or read-modify-write, so calls from
 * any instance in this process don't interleave. The work is done synchronously, and each method
 * returns a task that has already finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CALDAZA.UI.Mobile.Utility
{
    /// <summary>
    /// The app's small key/value store (remembered user name, page visits, update-later choice),
    /// kept in a file in the user's local application data so it survives a restart.
    /// </summary>
    public class DataStorageService
    {
        private static readonly object fileLock = new object();

        private static string StorageFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CALDAZA.UI.Mobile", "storage.json");

        public Task<string> Get_Value(string key)
        {
            lock (fileLock)
            {
                // A key that isn't in the file gives a null value, and so does a missing file,
                // because TryGetValue leaves value at its default.
                this.Read().TryGetValue(key, out string value);
                return Task.FromResult(value);
            }
        }

        public Task Save_Value(string key, string value)
        {
            lock (fileLock)
            {
                var values = this.Read();
                values[key] = value;
                this.Write(values);
            }
            return Task.CompletedTask;
        }

        public Task Delete_Value(string key)
        {
            lock (fileLock)
            {
                var values = this.Read();
                // Removing a key that isn't there skips the write, so a delete on its own never
                // creates the file.
                if (values.Remove(key))
                {
                    this.Write(values);
                }
            }
            return Task.CompletedTask;
        }

        private Dictionary<string, string> Read()
        {
            string file = StorageFile;
            // A file that holds the JSON literal null deserializes to null, and the ?? turns that
            // into an empty dictionary.
            return File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private void Write(Dictionary<string, string> values)
        {
            string file = StorageFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }
    }
}
