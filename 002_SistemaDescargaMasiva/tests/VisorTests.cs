/*
 * Checks frmVisorXML, and the readers, exporters and SAT validator behind it, against one shared
 * folder of five CFDI: two facturas, a traslado, a nómina and a pago. The constructor builds that
 * folder once per Entorno.Raiz and sets up the server so each factura gets a different SAT answer.
 * The UI tests load the folder with CargarCarpeta, choose a kind in cmbTipo and read the dgvXML
 * grid by column header text. The reader and expression tests call LectorCFDI, LectorNomina,
 * ExportadorFacturaNomina and ValidadorSAT without a form, reaching ArmarExpresion through
 * reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using SistemaDescargaMasiva;
using SistemaDescargaMasiva.Models;
using SistemaDescargaMasiva.Readers;
using DataAccessTemplate.WinForms.Tests;
using Xunit;

namespace ImportaXML.Tests
{
    public class VisorTests
    {
        /// <summary>
        /// The folder lives under Entorno.Raiz and is shared by every test in this class.
        /// </summary>
        private static readonly string Carpeta = Path.Combine(Entorno.Raiz, "visor");
        private const string Uuid1 = "cccccccc-0000-4000-8000-000000000001";
        private const string Uuid2 = "cccccccc-0000-4000-8000-000000000002";
        private const string Uuid3 = "cccccccc-0000-4000-8000-000000000003";

        public VisorTests()
        {
            Entorno.Preparar();
            // Skipped when the folder already exists, so the Cancelados line is appended once
            // rather than before every test.
            if (!Directory.Exists(Carpeta))
            {
                // Two facturas (3.3 and 4.0), a traslado, a nómina and a pago; the SAT stand-in holds
                // the first factura (Vigente) and cancels the second; the traslado it never saw.
                Archivos.Cfdi(Carpeta, "f33", "3.3", "I", "VIS010101AAA", "VIS020202BBB", "2024-02-01T10:00:00", "116.50", Uuid1);
                Archivos.Cfdi(Carpeta, "f40", "4.0", "I", "VIS010101AAA", "VIS020202BBB", "2024-02-02T10:00:00", "232.00", Uuid2);
                Archivos.Cfdi(Carpeta, "t40", "4.0", "T", "VIS010101AAA", "VIS020202BBB", "2024-02-03T10:00:00", "0", Uuid3);
                Archivos.Cfdi(Carpeta, "n33", "3.3", "N", "VIS010101AAA", "VIS030303CCC", "2024-03-15T10:00:00", "5000.00", "cccccccc-0000-4000-8000-000000000004");
                Archivos.Cfdi(Carpeta, "p40", "4.0", "P", "VIS010101AAA", "VIS020202BBB", "2024-02-05T10:00:00", "0", "cccccccc-0000-4000-8000-000000000005");
                File.Copy(Path.Combine(Carpeta, "f33.xml"), Path.Combine(Entorno.CarpetaCfdi, "visor-f33.xml"), true);
                // The UUID is listed upper-cased, although the CFDI itself holds it in lower case.
                File.AppendAllText(Entorno.Cancelados, Uuid2.ToUpper() + Environment.NewLine);
            }
            Entorno.Servidor();
        }

        private static DataGridView Grid(frmVisorXML visor) => Entorno.Control<DataGridView>(visor, "dgvXML");

        private static string Estado(frmVisorXML visor, string uuid)
        {
            // Single throws unless exactly one row carries the UUID, so a duplicate or missing row
            // fails the test here.
            return Grid(visor).Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["UUID"].Value == uuid).Cells["Estado SAT"].Value.ToString();
        }

        [Fact]
        public void Ver_una_carpeta_de_cada_tipo()
        {
            Ui.En(() =>
            {
                using (var visor = new frmVisorXML())
                {
                    visor.Show();
                    visor.CargarCarpeta(Carpeta);
                    // Kind 0 lists only the two facturas, f33 before f40.
                    Assert.Equal(new[] { Uuid1, Uuid2 }, Grid(visor).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["UUID"].Value).ToArray());
                    // Total keeps the file's text, with both decimals, rather than a reformatted
                    // number.
                    Assert.Equal("116.50", Grid(visor).Rows[0].Cells["Total"].Value);
                    Assert.Equal("3.3", Grid(visor).Rows[0].Cells["Versión"].Value);

                    var tipo = Entorno.Control<ComboBox>(visor, "cmbTipo");
                    // As the assertions show, indices 1, 2 and 3 select the traslado, the nómina
                    // and the pago, each a single row.
                    tipo.SelectedIndex = 1;
                    Assert.Equal(Uuid3, Grid(visor).Rows.Cast<DataGridViewRow>().Single().Cells["UUID"].Value);
                    tipo.SelectedIndex = 2;
                    DataGridViewRow nomina = Grid(visor).Rows.Cast<DataGridViewRow>().Single();
                    Assert.Equal("XEXX010101HNEXXXA4", nomina.Cells["CURP"].Value);
                    Assert.Equal("5000.00", nomina.Cells["Total sueldos"].Value);
                    tipo.SelectedIndex = 3;
                    Assert.Equal("cccccccc-0000-4000-8000-000000000005", Grid(visor).Rows.Cast<DataGridViewRow>().Single().Cells["UUID"].Value);
                }
            });
        }

        [Fact]
        public void Validar_da_el_estado_del_SAT_y_lo_guarda_en_la_bitacora()
        {
            Ui.En(() =>
            {
                ConexionBD.Ejecutar("DELETE FROM BitacoraSAT");
                // A Windows Forms synchronization context lets continuations inside ValidarAsync
                // post back to this thread's message loop, where the grid lives.
                System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                using (var visor = new frmVisorXML())
                {
                    visor.Show();
                    visor.CargarCarpeta(Carpeta);
                    var tarea = visor.ValidarAsync();
                    // Read right after the call: the row already shows VALIDANDO before the answer
                    // arrives.
                    Assert.Equal(ValidadorSAT.VALIDANDO, Estado(visor, Uuid1));
                    Assert.True(Ui.Esperar(() => tarea.IsCompleted, 60000));
                    Assert.Equal(ValidadorSAT.VIGENTE, Estado(visor, Uuid1));
                    Assert.Equal(ValidadorSAT.CANCELADO, Estado(visor, Uuid2));

                    Entorno.Control<ComboBox>(visor, "cmbTipo").SelectedIndex = 1;
                    tarea = visor.ValidarAsync();
                    Assert.True(Ui.Esperar(() => tarea.IsCompleted, 60000));
                    // The server never received the traslado, so it comes back NO_ENCONTRADO, and
                    // that answer is still stored in the bitácora.
                    Assert.Equal(ValidadorSAT.NO_ENCONTRADO, Estado(visor, Uuid3));

                    // With the service down the answer is not kept, so it is asked again next time.
                    Entorno.Control<ComboBox>(visor, "cmbTipo").SelectedIndex = 2;
                    Entorno.Detener();
                    tarea = visor.ValidarAsync();
                    Assert.True(Ui.Esperar(() => tarea.IsCompleted, 60000));
                    // The nómina kind has one row, so Rows[0] is its status.
                    Assert.Equal(ValidadorSAT.SIN_CONEXION, Grid(visor).Rows[0].Cells["Estado SAT"].Value);
                    Entorno.Servidor();
                }
                // A fresh viewer runs no validation, so these statuses can only come from
                // BitacoraSAT.
                using (var visor = new frmVisorXML())
                {
                    visor.Show();
                    visor.CargarCarpeta(Carpeta);
                    Assert.Equal(ValidadorSAT.VIGENTE, Estado(visor, Uuid1));
                    Assert.Equal(ValidadorSAT.CANCELADO, Estado(visor, Uuid2));
                    Entorno.Control<ComboBox>(visor, "cmbTipo").SelectedIndex = 2;
                    // The SIN_CONEXION result was not stored, so the nómina starts blank.
                    Assert.Equal("", Grid(visor).Rows[0].Cells["Estado SAT"].Value);
                }
                // Three rows were stored: Uuid1, Uuid2 and Uuid3. The nómina's failed check added
                // nothing.
                Assert.Equal("3", ConexionBD.GetValor("Select Count(*) from BitacoraSAT"));
            });
        }

        [Fact]
        public void Exportar_cada_tipo_en_ambos_formatos()
        {
            Ui.En(() =>
            {
                using (var visor = new frmVisorXML())
                {
                    visor.Show();
                    visor.CargarCarpeta(Carpeta);
                    // The UUIDs each kind must export, indexed like cmbTipo and in lower case to
                    // match the lower-cased cells.
                    var tipos = new[] { new[] { Uuid1, Uuid2 }, new[] { Uuid3 }, new[] { "cccccccc-0000-4000-8000-000000000004" }, new[] { "cccccccc-0000-4000-8000-000000000005" } };
                    for (int tipo = 0; tipo < 4; tipo++)
                    {
                        Entorno.Control<ComboBox>(visor, "cmbTipo").SelectedIndex = tipo;
                        for (int formato = 0; formato < 2; formato++)
                        {
                            Entorno.Control<ComboBox>(visor, "cmbFormato").SelectedIndex = formato;
                            // Each kind and format pair gets its own folder, so Single finds
                            // exactly one workbook. The loops produce eight exports.
                            string destino = Path.Combine(Entorno.Raiz, "excel-" + tipo + "-" + formato);
                            Assert.Equal("ok", visor.Exportar(destino));
                            using (var libro = new XLWorkbook(Directory.GetFiles(destino, "*.xlsx").Single()))
                            {
                                var hoja = libro.Worksheets.First();
                                // A value in row 1, column 2 shows the sheet has a header row at
                                // least two cells wide.
                                Assert.False(hoja.Cell(1, 2).IsEmpty());
                                string[] celdas = hoja.RangeUsed().Cells().Select(c => c.GetString().ToLower()).ToArray();
                                foreach (string uuid in tipos[tipo])
                                    Assert.Contains(uuid, celdas);
                                // La factura 3.3 da su concepto como la 4.0 (su cuenta en el mínimo, su descripción en el
                                // completo), y la nómina el total de todas sus deducciones.
                                var encabezados = hoja.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
                                // Finds the data row by the kind's first UUID.
                                var fila = hoja.RowsUsed().First(r => r.CellsUsed().Any(c => c.GetString().ToLower() == tipos[tipo][0]));
                                if (tipo == 0)
                                    Assert.Equal(formato == 0 ? "1" : "Servicio", fila.Cell(encabezados.IndexOf(formato == 0 ? "N° Partida" : "Descripcion") + 1).GetString());
                                if (tipo == 2)
                                    Assert.Equal("200.00", fila.Cell(encabezados.IndexOf("Total Deducciones") + 1).GetString());
                            }
                        }
                    }
                }
            });
        }

        [Fact]
        public void El_exportador_avisa_cuando_la_carpeta_no_tiene_ese_tipo()
        {
            // No form is involved, so this test runs outside Ui.En.
            string vacia = Path.Combine(Entorno.Raiz, "solo-facturas");
            Archivos.Cfdi(vacia, "f", "4.0", "I", "VIS010101AAA", "VIS020202BBB", "2024-02-01T10:00:00", "1.00", Uuid1);
            // The arguments are the source folder, the destination and the format name; a folder
            // with only a factura yields a message for each other kind.
            Assert.Equal("No se encontraron recibos de nómina (XML tipo 'N') en la carpeta.", ExportadorFacturaNomina.GenerarNomina(vacia, vacia, "minimo"));
            Assert.Equal("No se encontraron pagos (XML tipo 'P') en la carpeta.", ExportadorFacturaNomina.GenerarPago(vacia, vacia, "completo"));
            Assert.Equal("No se encontraron traslados (XML tipo 'T') en la carpeta.", ExportadorFacturaNomina.GenerarTraslado(vacia, vacia, "minimo"));
            // Appending "-no" names a folder that does not exist.
            Assert.StartsWith("No existe la carpeta de XML", ExportadorFacturaNomina.GenerarFactura(vacia + "-no", vacia, "minimo"));
        }

        [Fact]
        public void Los_lectores_leen_3_3_y_4_0()
        {
            // f33 is read with the second argument true and f40 with its default.
            DatosCFDI f33 = LectorCFDI.LeerFactura(Path.Combine(Carpeta, "f33.xml"), true);
            DatosCFDI f40 = LectorCFDI.LeerFactura(Path.Combine(Carpeta, "f40.xml"));
            // The type letter "I" comes back as "Ingreso" and the total as its original text.
            Assert.Equal(new[] { "3.3", Uuid1, "VIS010101AAA", "VIS020202BBB", "Ingreso", "116.50" },
                new[] { f33.Version, f33.FolioFiscal, f33.RfcEmisor, f33.RfcReceptor, f33.TipoComprobante, f33.Total });
            Assert.Single(f33.Partidas);
            Assert.Equal(new[] { "4.0", Uuid2, "EMISOR VIS010101AAA", "G03" }, new[] { f40.Version, f40.FolioFiscal, f40.Emisor, f40.UsoCFDI });
            Assert.Equal(1, f40.TotalPartidas);

            DatosCFDI n33 = LectorNomina.LeerNomina(Path.Combine(Carpeta, "n33.xml"), true);
            // A 4.0 nómina is written on the spot in its own folder; Archivos.Cfdi returns its
            // path.
            string n40 = Archivos.Cfdi(Path.Combine(Entorno.Raiz, "n40"), "n40", "4.0", "N", "VIS010101AAA", "VIS030303CCC", "2024-03-15T10:00:00", "700.00", Uuid3);
            DatosCFDI nomina40 = LectorNomina.LeerNomina(n40);
            // Both versions must yield the same employee number and period start, even though the
            // receipt itself is dated March 15.
            foreach (DatosCFDI n in new[] { n33, nomina40 })
            {
                Assert.Equal("VIS010101AAA", n.RfcEmisor);
                Assert.Equal("7", n.NumEmpleado);
                Assert.Equal("2024-03-01", n.FechaInicialPago);
            }
            Assert.Equal("Sueldo", n33.Percepciones.Single().Concepto);
            Assert.Equal("700.00", nomina40.TotalSueldos);
            Assert.Equal("200.00", nomina40.TotalDeducciones);
        }

        [Fact]
        public void La_expresion_impresa_usa_el_total_de_3_2_y_los_ultimos_8_del_sello()
        {
            // A private static method, reached through reflection.
            MethodInfo armar = typeof(ValidadorSAT).GetMethod("ArmarExpresion", BindingFlags.NonPublic | BindingFlags.Static);
            var d = new DatosCFDI { Version = "3.2", RfcEmisor = "A", RfcReceptor = "B", FolioFiscal = "U", Total = "337276.81", SelloCFD = "xyz12345678" };
            // For version 3.2 the total is padded to ten integer and six decimal digits: 337276.81
            // becomes 0000337276.810000. No seal part is added.
            Assert.Equal("?re=A&rr=B&tt=0000337276.810000&id=U", armar.Invoke(null, new object[] { d }));
            d.Version = "4.0";
            // From version 4.0 the total stays as written, and fe takes the last eight characters
            // of the seal, so "xyz12345678" gives "12345678".
            Assert.Equal("?re=A&rr=B&tt=337276.81&id=U&fe=12345678", armar.Invoke(null, new object[] { d }));
            d.Total = "15";
            d.SelloCFD = "abc";
            // A whole-number total gains ".0", giving "15.0", and a seal shorter than eight
            // characters is used whole.
            Assert.Equal("?re=A&rr=B&tt=15.0&id=U&fe=abc", armar.Invoke(null, new object[] { d }));
            // A CFDI with no RFCs or total is answered DATOS_INVALIDOS; Result blocks until the
            // task finishes.
            Assert.Equal(ValidadorSAT.DATOS_INVALIDOS, ValidadorSAT.ConsultarAsync(new DatosCFDI { FolioFiscal = "U" }).Result);
        }
    }
}
