/*
 * Runs the same steps on MySQL or PostgreSQL. DB_ENGINE changes only the identity column syntax in
 * CREATE TABLE, and every other call goes through IDbAccess unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataAccessTemplate.Core.Common;
using DataAccessTemplate.Core.Conversions;
using DataAccessTemplate.Core.Data;
using DataAccessTemplate.Core.Data.Interfaces;

namespace Ejemplo.Core
{
    /// <summary>
    /// Crea el IDbAccess desde .env (o el entorno), crea una tabla, inserta dos filas en una
    /// transacción (una devuelve su id) y las imprime.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            using (IDbAccess db = DbAccessFactory.CreateFromEnv())
            {
                bool postgres = EnvLoader.Get("DB_ENGINE").Equals("PostgreSql", StringComparison.OrdinalIgnoreCase);
                db.ExecuteNonQuery("DROP TABLE IF EXISTS ejemplo_facturas");
                db.ExecuteNonQuery("CREATE TABLE ejemplo_facturas (id " + (postgres ? "SERIAL" : "INT AUTO_INCREMENT") +
                    " PRIMARY KEY, cliente VARCHAR(50), total DECIMAL(12,2), fecha TIMESTAMP)");

                // Both inserts run inside one transaction. The lambda returns the key of the
                // first, requested by naming the "id" column, and ExecuteInTransaction hands that
                // value back.
                object id = db.ExecuteInTransaction(d =>
                {
                    object nuevo = d.Insert("ejemplo_facturas", new Dictionary<string, object>
                        { { "cliente", "Cliente Uno" }, { "total", 1234.5m }, { "fecha", new DateTime(2024, 3, 5, 14, 7, 0) } }, "id");
                    // DBNull leaves fecha null, so GetNullableDateTime returns null when this row
                    // is printed.
                    d.Insert("ejemplo_facturas", new Dictionary<string, object>
                        { { "cliente", "Cliente Dos" }, { "total", 99m }, { "fecha", DBNull.Value } });
                    return nuevo;
                });
                Console.WriteLine("Id nuevo: " + id);

                // ORDER BY id prints the rows in insertion order.
                foreach (DataRow fila in db.Select("SELECT id, cliente, total, fecha FROM ejemplo_facturas ORDER BY id").Rows)
                    Console.WriteLine(fila.GetInt("id") + " | " + fila.GetString("cliente") + " | " + FormatHelper.Moneda(fila.GetDecimal("total"))
                        + " | " + FormatHelper.FechaVisible(fila.GetNullableDateTime("fecha")));
            }
        }
    }
}
