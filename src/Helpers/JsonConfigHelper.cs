using System;
using System.IO;
using Newtonsoft.Json;

namespace ElmeZa.UI.Helpers
{
    public class JsonConfigHelper
    {
        public JsonConfigHelper() { }

        /// <summary>
        /// Creates any missing directory, then writes indented JSON. Errors are logged and never
        /// thrown.
        /// </summary>
        public void Save<T>(string filePath, T data)
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);

                // Serialized before the file is created and truncated, so a failure during
                // serialization leaves the previous file as it was.
                string jsonStr = JsonConvert.SerializeObject(data, Formatting.Indented);
                using (FileStream fs = File.Create(filePath)) { fs.Close(); }

                File.WriteAllText(filePath, jsonStr);
            }
            catch (UnauthorizedAccessException e)
            {
                // Access-denied is logged with a true flag, unlike other failures.
                LogHelper.Warning("Access denied writing to: " + filePath + "\n" + e.Message, true);
            }
            catch (Exception e)
            {
                // Log but do not re-throw: a failure to persist a preference won't prevent the app from working.
                LogHelper.Warning("Error writing to: " + filePath + "\n" + e.Message, false);
            }
        }

        /// <summary>
        /// Never throws and never returns null; a missing file is created with a default instance.
        /// </summary>
        public T Load<T>(string filePath) where T : new()
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    T defaultValue = new T();
                    Save(filePath, defaultValue);
                    return defaultValue;
                }

                string jsonStr = File.ReadAllText(filePath);

                // Empty file: return a default instance rather than null so callers get a
                // usable object.
                if (string.IsNullOrWhiteSpace(jsonStr))
                    return new T();

                T result = JsonConvert.DeserializeObject<T>(jsonStr);

                // Defensive: DeserializeObject returns null for "null" JSON.
                if (result == null)
                    return new T();

                return result;
            }
            catch (Exception ex)
            {
                // Log but do not re-throw: a corrupt or unreadable file must not prevent the
                // app from starting. The caller receives a fresh default instance.
                LogHelper.Error(
                    $"Load<{typeof(T).Name}> failed. path={filePath}, ex={ex}",
                    false);
                return new T();
            }
        }
    }
}
