/*
 * Exercises the static ConexionBD data layer against the blank database that Entorno copies into a
 * temporary data folder, one per process. The constructor touches Entorno, whose static
 * constructor has already called ConexionBD.Ini once, so the Ini test checks that a second call
 * leaves the schema alone. The one database file and its connection are shared, so the second test
 * inserts under its own RFC and deletes that row at the end. Results are read back as strings
 * through GetValor, and through the log file that Entorno.Log reads.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SistemaDescargaMasiva;
using Xunit;

namespace ImportaXML.Tests
{
    public class ConexionBDTests
    {
        public ConexionBDTests()
        {
            Entorno.Preparar();
        }

        [Fact]
        public void Ini_copia_la_base_en_blanco_y_agrega_las_columnas_una_vez()
        {
            // Second Ini of the run. The log holds both calls, so each column message must still
            // appear exactly once.
            ConexionBD.Ini();
            Assert.True(File.Exists(RutasApp.BaseDatos));
            Assert.StartsWith(Path.Combine(Entorno.Raiz, "datos"), RutasApp.CarpetaDatos);
            string log = Entorno.Log;
            Assert.Contains("Base de datos copiada a " + RutasApp.BaseDatos, log);
            Assert.Single(Regex.Matches(log, "columna Descargas.UltimaVerificacion agregada").Cast<Match>());
            Assert.Single(Regex.Matches(log, "columna Descargas.FechaDescarga agregada").Cast<Match>());
            // A where clause that matches no row still returns "Correcto". This only proves the
            // two added columns exist and accept Now().
            Assert.Equal("Correcto", ConexionBD.Ejecutar("Update Descargas set UltimaVerificacion = Now(), FechaDescarga = Now() where IdDescarga = -1"));
            // The blank database ships with one Datos row, Id 1. The form tests update that row by
            // this Id.
            Assert.Equal("1", ConexionBD.GetValor("Select Id from Datos"));
        }

        [Fact]
        public void Consultas_ejecuciones_blob_ultimo_id_y_reconexion()
        {
            // The apostrophe travels as a ? parameter, so it reaches the table unchanged and does
            // not break the SQL text.
            Assert.Equal("Correcto", ConexionBD.EjecutarParametros("INSERT INTO Perfiles (Nombre, RFC, EnUso) VALUES (?, 'BDX010101AAA', false)", "O'Brien"));
            // Read right after the insert on the same connection, so it returns the new IdPerfil.
            int id = ConexionBD.GetUltimoId();
            Assert.True(id > 0);
            Assert.Equal("O'Brien", ConexionBD.GetValor("Select Nombre from [Perfiles] where RFC = 'BDX010101AAA'"));

            var filas = ConexionBD.Consulta("Select IdPerfil, Nombre from Perfiles where RFC = 'BDX010101AAA'");
            // Consulta returns rows of strings, hence the ToString comparison.
            Assert.Equal(id.ToString(), filas[0][0]);
            Assert.Equal(1, ConexionBD.AbrirTabla("Select * from Perfiles where RFC = 'BDX010101AAA'").Rows.Count);
            using (var lector = ConexionBD.AbrirReader("Select Nombre from Perfiles where RFC = 'BDX010101AAA'"))
            {
                Assert.True(lector.Read());
                Assert.Equal("O'Brien", lector.GetValue(0));
            }

            ConexionBD.EjecutarBlob("Update Perfiles set Cadena = ? where RFC = 'BDX010101AAA'", new byte[] { 1, 2, 3 });
            // A length of 3 matches the three bytes that EjecutarBlob wrote.
            Assert.Equal("3", ConexionBD.GetValor("Select length(Cadena) from Perfiles where RFC = 'BDX010101AAA'"));

            // Closing the shared connection by hand makes the next query reconnect, which the log
            // records.
            ConexionBD.Conexion.Close();
            Assert.Equal("O'Brien", ConexionBD.GetValor("Select Nombre from Perfiles where RFC = 'BDX010101AAA'"));
            Assert.Contains("reconectando", Entorno.Log);
            ConexionBD.Ejecutar("DELETE FROM Perfiles WHERE RFC = 'BDX010101AAA'");
        }

        [Fact]
        public void Una_consulta_erronea_da_su_mensaje_y_una_tabla_vacia()
        {
            // A failed statement returns the provider's error text instead of throwing, and that
            // text names the missing table.
            string mensaje = ConexionBD.Ejecutar("Update NoExiste set x = 1");
            Assert.NotEqual("Correcto", mensaje);
            Assert.Contains("NoExiste", mensaje);
            Assert.NotEqual("Correcto", ConexionBD.EjecutarParametros("Update NoExiste set x = ?", "1"));
            Assert.NotEqual("Correcto", ConexionBD.EjecutarBlob("Update NoExiste set x = ?", new byte[] { 1 }));
            // On a bad query, AbrirTabla gives an empty table and AbrirReader gives null; the
            // failed SQL is logged.
            DataTable tabla = ConexionBD.AbrirTabla("Select * from NoExiste");
            Assert.Equal(0, tabla.Rows.Count);
            Assert.Null(ConexionBD.AbrirReader("Select * from NoExiste"));
            Assert.Contains("Error AbrirTabla: Select * from NoExiste", Entorno.Log);
        }
    }
}
