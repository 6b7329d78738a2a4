using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Core.Proxy
{
    /// <summary>
    /// Settings persistence: one instance of each setting class a run, kept in an XML file beside
    /// the program.
    /// </summary>
    public static class SerializeUtils
    {
        private static readonly Dictionary<Type, object> settings = new Dictionary<Type, object>();

        /// <summary>
        /// Returns the same instance on every call: the stored one, or a new T while nothing is
        /// stored.
        /// </summary>
        public static T Get<T>() where T : new()
        {
            lock (settings)
            {
                if (!settings.TryGetValue(typeof(T), out var setting))
                {
                    var file = FileOf<T>();
                    if (File.Exists(file))
                    {
                        using (var stream = File.OpenRead(file))
                        {
                            setting = new XmlSerializer(typeof(T)).Deserialize(stream);
                        }
                    }
                    else
                    {
                        setting = new T();
                    }
                    settings[typeof(T)] = setting;
                }
                return (T)setting;
            }
        }

        /// <summary>
        /// Writes the instance that Get returns, so the next start reads it back.
        /// </summary>
        public static void Save<T>() where T : new()
        {
            var setting = Get<T>();
            using (var stream = File.Create(FileOf<T>()))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, setting);
            }
        }

        private static string FileOf<T>()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeof(T).Name + ".xml");
        }
    }
}
