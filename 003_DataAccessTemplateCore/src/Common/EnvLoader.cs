namespace DataAccessTemplate.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Lector minimalista del archivo <c>.env</c>. Carga los pares <c>KEY=VALUE</c> y los expone;
    /// si una llave no esta en el archivo se recurre a las variables de entorno del sistema.
    /// </summary>
    public static class EnvLoader
    {
        private static readonly object Lock = new object();
        private static Dictionary<string, string> _values;
        private static bool _loaded;

        /// <summary>
        /// Carga el archivo <c>.env</c>. Si no se indica ruta, busca <c>.env</c> en la carpeta del
        /// proceso y, hacia arriba, en las carpetas padre (util cuando se ejecuta desde
        /// <c>bin/Debug</c>).
        /// </summary>
        public static void Load(string path = null)
        {
            // The lock together with _loaded makes loading happen once, even with concurrent
            // calls.
            lock (Lock)
            {
                if (_loaded)
                {
                    return;
                }

                // A path passed after the first load is ignored, because the method returns early.
                path = path ?? FindDefaultEnvPath();

                // Key lookup ignores case, so "db_host" and "DB_HOST" are the same key.
                _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);

                    foreach (string rawLine in lines)
                    {
                        string line = rawLine.Trim();

                        // Blank lines and lines starting with "#" are skipped; a "#" later on the
                        // line stays part of the value.
                        if (line.Length == 0 || line.StartsWith("#"))
                        {
                            continue;
                        }

                        int separator = line.IndexOf('=');
                        // A line with no "=", or one that starts with "=", has no key and is
                        // skipped.
                        if (separator <= 0)
                        {
                            continue;
                        }

                        string key = line.Substring(0, separator).Trim();
                        // Only the first "=" splits the line, so values may contain "="; example
                        // "A=b=c" gives the value "b=c".
                        string value = line.Substring(separator + 1).Trim();
                        value = StripSurroundingQuotes(value);

                        // If a key appears twice, the last line wins.
                        _values[key] = value;
                    }
                }

                _loaded = true;
            }
        }

        private static string StripSurroundingQuotes(string value)
        {
            if (value.Length >= 2)
            {
                char first = value[0];
                char last = value[value.Length - 1];

                if ((first == '"' && last == '"') || (first == '\'' && last == '\''))
                {
                    // Only one matching pair of outer quotes is removed; example "'abc'" gives
                    // abc.
                    return value.Substring(1, value.Length - 2);
                }
            }

            return value;
        }

        private static string FindDefaultEnvPath()
        {
            // Recorre desde la carpeta del proceso hacia arriba (maximo 6 niveles).
            string current = AppDomain.CurrentDomain.BaseDirectory;

            // Checks the process folder and up to five parent folders, six in all.
            for (int i = 0; i < 6 && !string.IsNullOrEmpty(current); i++)
            {
                string candidate = Path.Combine(current, ".env");
                if (File.Exists(candidate))
                {
                    return candidate;
                }

                DirectoryInfo parent = Directory.GetParent(current);
                current = parent == null ? null : parent.FullName;
            }

            // When nothing is found it still returns a path; Load then checks that the file exists
            // before reading.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".env");
        }

        /// <summary>
        /// Obtiene el valor de una llave. El valor del archivo <c>.env</c> tiene prioridad; si no
        /// existe o esta vacio se usa la variable de entorno del sistema. Devuelve
        /// <paramref name="defaultValue"/> si la llave no existe en ninguno de los dos lugares.
        /// </summary>
        public static string Get(string key, string defaultValue = null)
        {
            EnsureLoaded();

            string value;
            // An empty value in .env counts as absent, so the environment variable of the same
            // name is used instead.
            if (_values.TryGetValue(key, out value) && !string.IsNullOrEmpty(value))
            {
                return value;
            }

            string environmentValue = Environment.GetEnvironmentVariable(key);
            if (!string.IsNullOrEmpty(environmentValue))
            {
                return environmentValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Igual que <see cref="Get"/> pero lanza excepcion si la llave no esta presente.
        /// </summary>
        public static string GetRequired(string key)
        {
            string value = Get(key);
            // An empty value is treated as missing, the same as an absent key.
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(
                    "La variable de entorno requerida '" + key + "' no fue encontrada. Verifique el archivo .env.");
            }

            return value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int result;
            // Parsed with the current culture; text that is not a number returns defaultValue,
            // with no error.
            return int.TryParse(Get(key), out result) ? result : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            bool result;
            return bool.TryParse(Get(key), out result) ? result : defaultValue;
        }

        /// <summary>
        /// Recarga el .env la proxima vez que se solicite un valor (util para pruebas).
        /// </summary>
        public static void Reset()
        {
            lock (Lock)
            {
                _loaded = false;
                _values = null;
            }
        }

        /// <summary>
        /// _loaded is checked without the lock; Load checks again under the lock.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (!_loaded)
            {
                Load();
            }
        }
    }
}
