/*
 * Persists one object as indented JSON in a file, writing enums by name. Load returns null when
 * the file does not exist, and Save creates the parent directory before writing. Reset deletes the
 * file, so the next Load returns null again.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable
namespace Velvelio.App.Services
{
    public class JsonStore<T> : IStore<T> where T : class
    {
        public string? FilePath { get; set; }
        protected JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public JsonStore(string filePath)
        {
            this.FilePath = filePath;
        }

        public T? Load()
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }

            return JsonSerializer.Deserialize<T>(File.ReadAllText(FilePath!), Options);
        }

        public void Save(T data)
        {
            // Save overwrites any existing file with the whole serialized object.
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath!));
            File.WriteAllText(this.FilePath!, JsonSerializer.Serialize(data, Options));
        }

        public void Reset()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
    }
}
