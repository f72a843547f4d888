/*
 * Runs each IDbAccess behaviour against both MySQL and PostgreSQL through Motores, dropping and
 * recreating a table per test so earlier runs leave no rows. The assertions set the contract.
 * Parameter names bind with or without a leading @, and Insert returns a key only when a key
 * column is named. Update and Delete refuse a blank where, a caller's parameters survive the names
 * Update gives its SET values, and uncommitted work is discarded. Classes in the "env" collection
 * are not run in parallel with each other by xUnit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataAccessTemplate.Core.Data.Interfaces;
using Xunit;

namespace DataAccessTemplate.Core.Tests
{
    [Collection("env")]
    public class DbAccessTests
    {
        private static IDbAccess Tabla(string motor, string nombre)
        {
            IDbAccess db = Motores.Crear(motor);
            db.ExecuteNonQuery("DROP TABLE IF EXISTS " + nombre);
            // Motores.Identidad supplies the engine's auto-increment key definition for the id
            // column.
            db.ExecuteNonQuery("CREATE TABLE " + nombre + " (" + Motores.Identidad(motor) + ", nombre VARCHAR(50), monto DECIMAL(10,2))");
            return db;
        }

        [Theory]
        [InlineData("MySql")]
        [InlineData("PostgreSql")]
        public void Consulta_y_ejecuta_con_parametros_con_y_sin_arroba(string motor)
        {
            using (IDbAccess db = Tabla(motor, "t_consulta"))
            {
                // The keys "n" and "@m" must both bind, and one affected row is returned.
                Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO t_consulta (nombre, monto) VALUES (@n, @m)",
                    new Dictionary<string, object> { { "n", "uno" }, { "@m", 1.5m } }));
                db.ExecuteNonQuery("INSERT INTO t_consulta (nombre, monto) VALUES ('dos', NULL)");

                DataTable tabla = db.Select("SELECT nombre FROM t_consulta WHERE nombre = @n", new Dictionary<string, object> { { "@n", "uno" } });
                Assert.Single(tabla.Rows);
                // Two statements in one call come back as two tables.
                DataSet ds = db.SelectMultiple("SELECT nombre FROM t_consulta; SELECT monto FROM t_consulta");
                Assert.Equal(2, ds.Tables.Count);
                // COUNT's result type differs by engine, hence Convert.ToInt64; the generic
                // overload converts to int itself.
                Assert.Equal(2L, Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM t_consulta")));
                Assert.Equal(2, db.ExecuteScalar<int>("SELECT COUNT(*) FROM t_consulta"));
                // monto is NULL for 'dos', so the default -1 is returned.
                Assert.Equal(-1, db.ExecuteScalar("SELECT monto FROM t_consulta WHERE nombre = 'dos'", null, -1));
            }
        }

        [Theory]
        [InlineData("MySql")]
        [InlineData("PostgreSql")]
        public void Insert_devuelve_el_id_y_Update_Delete_piden_where(string motor)
        {
            using (IDbAccess db = Tabla(motor, "t_insert"))
            {
                object id1 = db.Insert("t_insert", new Dictionary<string, object> { { "nombre", "a" } }, "id");
                object id2 = db.Insert("t_insert", new Dictionary<string, object> { { "nombre", "b" } }, "id");
                Assert.Equal(Convert.ToInt64(id1) + 1, Convert.ToInt64(id2));
                // With no key column named, Insert returns null.
                Assert.Null(db.Insert("t_insert", new Dictionary<string, object> { { "nombre", "c" } }));

                Assert.Equal(1, db.Update("t_insert", new Dictionary<string, object> { { "nombre", "z" } }, "id = @id",
                    new Dictionary<string, object> { { "id", id1 } }));
                Assert.Equal(1, db.Delete("t_insert", "nombre = @n", new Dictionary<string, object> { { "n", "b" } }));
                // A whitespace or empty where throws ArgumentException. Of the three rows, b was
                // deleted, so two remain.
                Assert.Throws<ArgumentException>(() => db.Update("t_insert", new Dictionary<string, object> { { "nombre", "x" } }, " ", null));
                Assert.Throws<ArgumentException>(() => db.Delete("t_insert", "", null));
                Assert.Equal(2, db.ExecuteScalar<int>("SELECT COUNT(*) FROM t_insert"));
            }
        }

        [Theory]
        [InlineData("MySql")]
        [InlineData("PostgreSql")]
        public void Update_con_where_que_choca_con_el_SET_usa_el_valor_del_where(string motor)
        {
            using (IDbAccess db = Tabla(motor, "t_choque"))
            {
                object id1 = db.Insert("t_choque", new Dictionary<string, object> { { "nombre", "a" } }, "id");
                object id2 = db.Insert("t_choque", new Dictionary<string, object> { { "nombre", "b" } }, "id");

                // SET uses s0 for the id of the first row; the where key s0 holds the second row's id.
                db.Update("t_choque", new Dictionary<string, object> { { "nombre", "cambiado" } }, "id = @s0 AND nombre <> @s1",
                    new Dictionary<string, object> { { "s0", id2 }, { "s1", "cambiado" } });

                Assert.Equal("a", db.ExecuteScalar<string>("SELECT nombre FROM t_choque WHERE id = @id",
                    new Dictionary<string, object> { { "id", id1 } }));
                Assert.Equal("cambiado", db.ExecuteScalar<string>("SELECT nombre FROM t_choque WHERE id = @id",
                    new Dictionary<string, object> { { "id", id2 } }));
            }
        }

        [Theory]
        [InlineData("MySql")]
        [InlineData("PostgreSql")]
        public void Transacciones_confirman_revierten_y_no_se_anidan(string motor)
        {
            using (IDbAccess db = Tabla(motor, "t_trans"))
            {
                db.ExecuteInTransaction(d => d.Insert("t_trans", new Dictionary<string, object> { { "nombre", "confirmada" } }));
                Assert.Throws<InvalidOperationException>(() => db.ExecuteInTransaction(d =>
                {
                    d.Insert("t_trans", new Dictionary<string, object> { { "nombre", "revertida" } });
                    throw new InvalidOperationException("falla");
                }));
                // The failed lambda's exception propagates, its insert is rolled back, and no
                // transaction is left open.
                Assert.False(db.InTransaction);

                db.BeginTransaction();
                // Neither a second BeginTransaction nor ExecuteInTransaction may start inside an
                // open transaction.
                Assert.Throws<InvalidOperationException>(() => db.BeginTransaction());
                Assert.Throws<InvalidOperationException>(() => db.ExecuteInTransaction(d => 1));
                db.Insert("t_trans", new Dictionary<string, object> { { "nombre", "sin cerrar" } });
                // Closing with the transaction still open discards "sin cerrar", which never
                // appears in the rows read below.
                db.Close();
                Assert.False(db.InTransaction);

                db.BeginTransaction();
                db.Insert("t_trans", new Dictionary<string, object> { { "nombre", "manual" } });
                db.CommitTransaction();
                // A commit with no open transaction throws.
                Assert.Throws<InvalidOperationException>(() => db.CommitTransaction());

                DataTable filas = db.Select("SELECT nombre FROM t_trans ORDER BY id");
                Assert.Equal(new[] { "confirmada", "manual" }, new[] { filas.Rows[0][0], filas.Rows[1][0] });
                Assert.Equal(2, filas.Rows.Count);
            }

            using (IDbAccess db = Motores.Crear(motor))
            {
                // Disposing with an open transaction keeps nothing, so the count read by the next
                // connection stays at 2.
                db.BeginTransaction();
                db.Insert("t_trans", new Dictionary<string, object> { { "nombre", "al desechar" } });
            }
            using (IDbAccess db = Motores.Crear(motor))
                Assert.Equal(2, db.ExecuteScalar<int>("SELECT COUNT(*) FROM t_trans"));
        }

        [Fact]
        public void ExecuteScalar_con_tipo_anulable_convierte_el_valor()
        {
            using (IDbAccess db = Motores.Crear("PostgreSql"))
            {
                // Nullable targets convert a value and map SQL NULL to null.
                Assert.Equal(7, db.ExecuteScalar<int?>("SELECT 7"));
                Assert.Null(db.ExecuteScalar<int?>("SELECT NULL"));
                // Text that cannot become an int yields the given default, 5.
                Assert.Equal(5, db.ExecuteScalar("SELECT 'abc'", null, 5));
            }
        }
    }
}
