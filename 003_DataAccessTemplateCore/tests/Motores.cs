/*
 * Test helpers that set the process-wide database environment keys, call EnvLoader.Reset, and
 * build an IDbAccess from those keys. Crear holds Lock from setting the keys to creating the
 * access, so two callers that both take Lock cannot mix their keys.
 */
using System;
using System.Collections.Generic;
using DataAccessTemplate.Core.Common;
using DataAccessTemplate.Core.Data;
using DataAccessTemplate.Core.Data.Interfaces;

namespace DataAccessTemplate.Core.Tests
{
    /// <summary>
    /// Points the .env keys at the MariaDB and PostgreSQL that .ci/servicios.sh starts on loopback.
    /// </summary>
    internal static class Motores
    {
        public static readonly object Lock = new object();

        public static void Claves(Dictionary<string, string> claves)
        {
            // Any listed key missing from the dictionary is removed from the environment, so keys
            // from an earlier call never linger.
            foreach (string llave in new[] { "DB_ENGINE", "DB_CONNECTION_STRING", "DB_HOST", "DB_PORT", "DB_NAME", "DB_USER", "DB_PASSWORD" })
                Environment.SetEnvironmentVariable(llave, claves.ContainsKey(llave) ? claves[llave] : null);
            EnvLoader.Reset();
        }

        public static IDbAccess Crear(string motor)
        {
            lock (Lock)
            {
                // MySql gets port 13306; any other engine name gets 15432.
                Claves(new Dictionary<string, string>
                {
                    { "DB_ENGINE", motor }, { "DB_HOST", "127.0.0.1" },
                    { "DB_PORT", motor == "MySql" ? "13306" : "15432" },
                    { "DB_NAME", "prueba" }, { "DB_USER", "prueba" }, { "DB_PASSWORD", "prueba" }
                });
                return DbAccessFactory.CreateFromEnv();
            }
        }

        public static string Identidad(string motor)
        {
            return motor == "MySql" ? "id INT AUTO_INCREMENT PRIMARY KEY" : "id SERIAL PRIMARY KEY";
        }
    }
}
