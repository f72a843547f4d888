using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ClosedXML.Excel;

namespace SistemaDescargaMasiva
{
    //Exportador de Factura, Traslado, Nomina y Pago a Excel (formatos minimo y completo).
    public static class ExportadorFacturaNomina
    {
        public static string GenerarFactura(string carpetaXml, string carpetaDestino, string formato)
        {
            // The try covers reading every file and building the workbook, so a failure on one
            // file ends the whole export with a message instead of skipping that file.
            try
            {
                // The check runs before any file listing, because Directory.GetFiles would throw
                // for a missing folder.
                if (!Directory.Exists(carpetaXml)) return "No existe la carpeta de XML: " + carpetaXml;

                // Only the top level of carpetaXml is listed; XML files in subfolders are not
                // read.
                List<string> xmls = Directory.GetFiles(carpetaXml, "*.xml").ToList();
                var lista = new List<Dictionary<string, object>>();
                // The type comes from BuscarValor, which returns "" for a file it cannot load or
                // parse, so such a file simply fails the "I" test and is skipped. LeerFactura gets
                // the same formato that picks the writer below, which keeps Partidas a list in the
                // complete layout and a count in the minimal one.
                foreach (string xml in xmls)
                    if (BuscarValor(xml, "cfdi:Comprobante", "TipoDeComprobante") == "I")
                        lista.Add(LeerFactura(xml, formato));

                // With no matching files the method returns before the destination folder is
                // created, so nothing is written to disk.
                if (lista.Count == 0)
                    return "No se encontraron facturas (XML tipo 'I') en la carpeta.";

                // CreateDirectory does nothing when the folder exists; it has to run before
                // GuardarLibro lists and deletes older exports in it.
                Directory.CreateDirectory(carpetaDestino);
                string nombreHoja = "Factura";

                // The suffix sets the file name and also which earlier exports GuardarLibro
                // removes, so a Factura_Res export replaces only earlier Factura_Res files and
                // leaves Factura_All ones.
                return formato == "minimo"
                    ? MakeExcelFacturaMinimo(lista, carpetaDestino, nombreHoja, "Factura_Res")
                    : MakeExcelFacturaCompleto(lista, carpetaDestino, nombreHoja, "Factura_All");
            }
            catch (Exception ex)
            {
                // Exceptions thrown while reading entries or writing cells land here with the
                // Error: prefix; a failure inside GuardarLibro is caught there and returned
                // without this prefix.
                return "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Same flow as GenerarFactura, keeping type T files instead; they go through LeerFactura
        /// and the invoice writers, so transfers get exactly the invoice columns and only the sheet
        /// name and suffixes differ.
        /// </summary>
        public static string GenerarTraslado(string carpetaXml, string carpetaDestino, string formato)
        {
            try
            {
                if (!Directory.Exists(carpetaXml)) return "No existe la carpeta de XML: " + carpetaXml;

                // Files are processed in the order Directory.GetFiles returns them, which also
                // sets the N° Archivo numbering in the sheet.
                List<string> xmls = Directory.GetFiles(carpetaXml, "*.xml").ToList();
                var lista = new List<Dictionary<string, object>>();
                foreach (string xml in xmls)
                    if (BuscarValor(xml, "cfdi:Comprobante", "TipoDeComprobante") == "T")
                        lista.Add(LeerFactura(xml, formato));

                if (lista.Count == 0)
                    return "No se encontraron traslados (XML tipo 'T') en la carpeta.";

                Directory.CreateDirectory(carpetaDestino);
                string nombreHoja = "Traslado";

                // Traslado_Res and Traslado_All differ from the invoice suffixes, so a transfer
                // export in the same folder never deletes an invoice workbook.
                return formato == "minimo"
                    ? MakeExcelFacturaMinimo(lista, carpetaDestino, nombreHoja, "Traslado_Res")
                    : MakeExcelFacturaCompleto(lista, carpetaDestino, nombreHoja, "Traslado_All");
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Type N files are read by LeerNomina; the formato passed to it decides whether
        /// Percepciones and Deducciones are lists or counts, and it must be the same value that
        /// picks the writer below, since MakeExcelNominaCompleto casts both to lists.
        /// </summary>
        public static string GenerarNomina(string carpetaXml, string carpetaDestino, string formato)
        {
            try
            {
                // Same missing-folder message as the other exports, returned before anything is
                // read.
                if (!Directory.Exists(carpetaXml)) return "No existe la carpeta de XML: " + carpetaXml;

                List<string> xmls = Directory.GetFiles(carpetaXml, "*.xml").ToList();
                var lista = new List<Dictionary<string, object>>();
                foreach (string xml in xmls)
                    if (BuscarValor(xml, "cfdi:Comprobante", "TipoDeComprobante") == "N")
                        lista.Add(LeerNomina(xml, formato));

                if (lista.Count == 0)
                    return "No se encontraron recibos de nómina (XML tipo 'N') en la carpeta.";

                Directory.CreateDirectory(carpetaDestino);
                // Each writer saves under its own suffix, Nomina_Res or Nomina_All, so each
                // replaces only its own earlier exports.
                return formato == "minimo"
                    ? MakeExcelNominaMinimo(lista, carpetaDestino)
                    : MakeExcelNominaCompleto(lista, carpetaDestino);
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Type P files are read with LeerPago, which takes no formato, so the formato argument has
        /// no effect on the payment export.
        /// </summary>
        public static string GenerarPago(string carpetaXml, string carpetaDestino, string formato)
        {
            try
            {
                if (!Directory.Exists(carpetaXml)) return "No existe la carpeta de XML: " + carpetaXml;

                // Like the other exports, only top-level *.xml files are considered and unreadable
                // ones drop out at the type test.
                List<string> xmls = Directory.GetFiles(carpetaXml, "*.xml").ToList();
                var lista = new List<Dictionary<string, object>>();
                foreach (string xml in xmls)
                    if (BuscarValor(xml, "cfdi:Comprobante", "TipoDeComprobante") == "P")
                        lista.Add(LeerPago(xml));

                // An empty result returns this message before the destination folder is touched.
                if (lista.Count == 0)
                    return "No se encontraron pagos (XML tipo 'P') en la carpeta.";

                Directory.CreateDirectory(carpetaDestino);
                // Los pagos siempre se exportan en formato completo.
                return MakeExcelPagoCompleto(lista, carpetaDestino);
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Collects one invoice or transfer as text values plus Partidas. Each BuscarValor call
        /// loads and searches the whole file again, so one file is parsed once per field read here;
        /// values absent from the XML come back as empty strings.
        /// </summary>
        private static Dictionary<string, object> LeerFactura(string ruta, string formato)
        {
            // The subtotal is kept as the raw attribute text; no number parsing happens anywhere
            // in this reader.
            string subtotal = BuscarValor(ruta, "cfdi:Comprobante", "SubTotal");
            string descuento = BuscarValor(ruta, "cfdi:Comprobante", "Descuento");
            // Only the discount gets a default: an absent or empty Descuento shows as 0.0, while
            // other absent amounts such as Total_Retencion stay empty.
            if (string.IsNullOrEmpty(descuento)) descuento = "0.0";

            // Fecha_Emision and Fecha_Emision2 both read the comprobante's Fecha attribute and
            // feed two separate columns. Total_Traslado and Total_Retencion match the first
            // Impuestos element that carries those attributes, so concept-level Impuestos nodes
            // without them are passed over. Partidas is a list of line dictionaries for the
            // complete layout and an int count for the minimal one.
            return new Dictionary<string, object>
            {
                ["Emisor"]              = BuscarValor(ruta, "cfdi:Emisor", "Nombre"),
                ["Factura"]             = BuscarValor(ruta, "cfdi:Comprobante", "Folio"),
                ["Folio_Fiscal"]        = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "UUID"),
                ["RFC_Emisor"]          = BuscarValor(ruta, "cfdi:Emisor", "Rfc"),
                ["Fecha_Certificacion"] = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "FechaTimbrado"),
                ["Fecha_Emision"]       = BuscarValor(ruta, "cfdi:Comprobante", "Fecha"),
                ["Lugar_Expedicion"]    = BuscarValor(ruta, "cfdi:Comprobante", "LugarExpedicion"),
                ["Receptor"]            = BuscarValor(ruta, "cfdi:Receptor", "Nombre"),
                ["RFC_Receptor"]        = BuscarValor(ruta, "cfdi:Receptor", "Rfc"),
                ["Forma_Pago"]          = FormaPago(BuscarValor(ruta, "cfdi:Comprobante", "FormaPago")),
                ["Moneda"]              = BuscarValor(ruta, "cfdi:Comprobante", "Moneda"),
                ["Fecha_Emision2"]      = BuscarValor(ruta, "cfdi:Comprobante", "Fecha"),
                ["Regimen_Fiscal"]      = BuscarValor(ruta, "cfdi:Emisor", "RegimenFiscal"),
                ["Uso_CFDI"]            = BuscarValor(ruta, "cfdi:Receptor", "UsoCFDI"),
                ["Domicilio_Receptor"]  = BuscarValor(ruta, "cfdi:Receptor", "DomicilioFiscalReceptor"),
                ["Tipo_Comprobante"]    = BuscarValor(ruta, "cfdi:Comprobante", "TipoDeComprobante"),
                ["Partidas"]            = formato != "minimo" ? (object)GetPartidas(ruta) : GetTotalPartidas(ruta),
                ["Subtotal"]            = subtotal,
                ["Descuentos"]          = descuento,
                ["Total_Traslado"]      = BuscarValor(ruta, "cfdi:Impuestos", "TotalImpuestosTrasladados"),
                ["Total_Retencion"]     = BuscarValor(ruta, "cfdi:Impuestos", "TotalImpuestosRetenidos"),
                ["Total"]               = BuscarValor(ruta, "cfdi:Comprobante", "Total"),
                ["CSD_Emisor"]          = BuscarValor(ruta, "cfdi:Comprobante", "NoCertificado"),
                ["CSD_SAT"]             = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "NoCertificadoSAT"),
                ["RFC_Prov_Certif"]     = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "RfcProvCertif"),
                ["Metodo_Pago"]         = BuscarValor(ruta, "cfdi:Comprobante", "MetodoPago"),
                ["PNR"]                 = BuscarPNR(ruta),
            };
        }

        /// <summary>
        /// Builds one dictionary per cfdi:Concepto in document order, each with the concept's
        /// fields and five tax columns filled from that concept's own tax nodes.
        /// </summary>
        private static List<Dictionary<string, string>> GetPartidas(string ruta)
        {
            var partidas = new List<Dictionary<string, string>>();
            var doc      = new XmlDocument();
            doc.Load(ruta);
            var ns     = CrearNamespaceManager(doc);
            // A file with no concepts yields an empty list; MakeExcelFacturaCompleto still gives
            // that file one row.
            var nodos  = doc.SelectNodes("//cfdi:Conceptos/cfdi:Concepto", ns);

            if (nodos == null) return partidas;

            foreach (XmlNode nodo in nodos)
            {
                // Every tax column starts at 0.0, so a concept without a given tax still fills its
                // cell with 0.0 rather than leaving it blank.
                string trasladoIVA = "0.0", trasladoIEPS = "0.0";
                string retIsr = "0.0", retIva = "0.0", retIeps = "0.0";

                // The .// path is relative to this concept, so only its own taxes are read, never
                // the comprobante-level totals.
                var traslados = nodo.SelectNodes(".//cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", ns);
                if (traslados != null)
                    foreach (XmlNode t in traslados)
                    {
                        // A missing Impuesto attribute becomes "", which matches no code below and
                        // is ignored.
                        string imp = t.Attributes?["Impuesto"]?.Value ?? "";
                        string val = t.Attributes?["Importe"]?.Value  ?? "0.0";
                        // Code 002 fills the IVA column and 003 the IEPS column; other codes are
                        // ignored. If two transfers share a code, the later one overwrites the
                        // earlier amount instead of being added, and a transfer without Importe
                        // sets its column to 0.0.
                        if      (imp == "002") trasladoIVA  = val;
                        else if (imp == "003") trasladoIEPS = val;
                    }

                var retenciones = nodo.SelectNodes(".//cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", ns);
                if (retenciones != null)
                    foreach (XmlNode r in retenciones)
                    {
                        string imp = r.Attributes?["Impuesto"]?.Value ?? "";
                        string val = r.Attributes?["Importe"]?.Value  ?? "0.0";
                        // Withholdings map 001 to ISR, 002 to IVA and 003 to IEPS, with the same
                        // rule that a repeated code keeps only the last amount.
                        if      (imp == "001") retIsr  = val;
                        else if (imp == "002") retIva  = val;
                        else if (imp == "003") retIeps = val;
                    }

                // Unidad joins ClaveUnidad and the optional Unidad text with a space and trims, so
                // a concept with only ClaveUnidad shows the key alone with no trailing space, and
                // one with neither shows an empty cell.
                partidas.Add(new Dictionary<string, string>
                {
                    ["Cantidad"]      = Attr(nodo, "Cantidad"),
                    ["Unidad"]        = (Attr(nodo, "ClaveUnidad") + " " + Attr(nodo, "Unidad")).Trim(),
                    ["Clave"]         = Attr(nodo, "ClaveProdServ"),
                    ["Descripcion"]   = Attr(nodo, "Descripcion"),
                    ["Precio"]        = Attr(nodo, "ValorUnitario"),
                    ["Importe"]       = Attr(nodo, "Importe"),
                    ["Traslado_IVA"]  = trasladoIVA,
                    ["Traslado_IEPS"] = trasladoIEPS,
                    ["Retencion_ISR"] = retIsr,
                    ["Retencion_IVA"] = retIva,
                    ["Retencion_IEPS"] = retIeps,
                });
            }
            return partidas;
        }

        /// <summary>
        /// Supplies the N° Partida count for the minimal layout by loading the file once more and
        /// counting the same concept nodes GetPartidas walks.
        /// </summary>
        private static int GetTotalPartidas(string ruta)
        {
            var doc = new XmlDocument();
            doc.Load(ruta);
            var ns = CrearNamespaceManager(doc);
            var nodos = doc.SelectNodes("//cfdi:Conceptos/cfdi:Concepto", ns);
            // A file without concepts gives 0.
            return nodos?.Count ?? 0;
        }

        // El PNR no es parte del CFDI sino de su addenda. Se busca por nombre local
        // en cualquier nivel dentro de cfdi:Addenda.
        private static string BuscarPNR(string ruta)
        {
            // Any failure to load or query the file is swallowed and falls through to the SIN INFO
            // default.
            try
            {
                var doc = new XmlDocument();
                doc.Load(ruta);
                var ns     = CrearNamespaceManager(doc);
                // The cfdi prefix binds to the file's version, so a 3.3 addenda is found too.
                XmlNode pnr = doc.SelectSingleNode("//cfdi:Addenda//*[local-name()='PNR']", ns);
                // Only the first PNR in document order is used; an empty or whitespace-only
                // element also yields SIN INFO, and a found value is trimmed.
                if (pnr != null && !string.IsNullOrWhiteSpace(pnr.InnerText))
                    return pnr.InnerText.Trim();
            }
            catch { }
            // SIN INFO marks a file with no usable PNR, whether the addenda or element is missing
            // or the file could not be read.
            return "SIN INFO";
        }

        // ===================== NOMINA =====================

        private static Dictionary<string, object> LeerNomina(string ruta, string formato)
        {
            // Mixes comprobante, stamp and nomina12 fields. Receptor fields are told apart by the
            // attribute asked for: Curp, Puesto or NumEmpleado reach the first Receptor element
            // carrying them, and Rfc or Nombre likewise. Fecha comes from the stamp's
            // FechaTimbrado, TotalPercepciones reads TotalSueldos from nomina12:Percepciones, and
            // OtrosPagos is always a list because both payroll writers expand it into rows, while
            // Percepciones and Deducciones follow formato.
            return new Dictionary<string, object>
            {
                ["Emisor"]                  = BuscarValor(ruta, "cfdi:Emisor", "Nombre"),
                ["RFC_Emisor"]              = BuscarValor(ruta, "cfdi:Emisor", "Rfc"),
                ["Lugar_Expedicion"]        = BuscarValor(ruta, "cfdi:Comprobante", "LugarExpedicion"),
                ["Registro_Patronal"]       = BuscarValor(ruta, "nomina12:Emisor", "RegistroPatronal"),
                ["Tipo_de_Jornada"]         = BuscarValor(ruta, "nomina12:Receptor", "TipoJornada"),
                ["Fecha_Inicial_Pago"]      = BuscarValor(ruta, "nomina12:Nomina",   "FechaInicialPago"),
                ["Fecha_Final_Pago"]        = BuscarValor(ruta, "nomina12:Nomina",   "FechaFinalPago"),
                ["Fecha_Pago"]              = BuscarValor(ruta, "nomina12:Nomina",   "FechaPago"),
                ["Serie"]                   = BuscarValor(ruta, "cfdi:Comprobante", "Serie"),
                ["Folio"]                   = BuscarValor(ruta, "cfdi:Comprobante", "Folio"),
                ["Fecha"]                   = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "FechaTimbrado"),
                ["N_Certificado"]           = BuscarValor(ruta, "cfdi:Comprobante", "NoCertificado"),
                ["UUID"]                    = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "UUID"),
                ["N_Certificado_SAT"]       = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "NoCertificadoSAT"),
                ["N_Empleado"]              = BuscarValor(ruta, "nomina12:Receptor", "NumEmpleado"),
                ["Nombre"]                  = BuscarValor(ruta, "cfdi:Receptor", "Nombre"),
                ["Domicilio_Receptor"]      = BuscarValor(ruta, "cfdi:Receptor", "DomicilioFiscalReceptor"),
                ["Curp"]                    = BuscarValor(ruta, "nomina12:Receptor", "Curp"),
                ["Puesto"]                  = BuscarValor(ruta, "nomina12:Receptor", "Puesto"),
                ["RFC"]                     = BuscarValor(ruta, "cfdi:Receptor", "Rfc"),
                ["N_Seguro_Social"]         = BuscarValor(ruta, "nomina12:Receptor", "NumSeguridadSocial"),
                ["Salario_Base_Cot_Apor"]   = BuscarValor(ruta, "nomina12:Receptor", "SalarioBaseCotApor"),
                ["Fecha_Inicio_Rel_Laboral"] = BuscarValor(ruta, "nomina12:Receptor", "FechaInicioRelLaboral"),
                ["Salario_Diario_Integrado"] = BuscarValor(ruta, "nomina12:Receptor", "SalarioDiarioIntegrado"),
                ["Percepciones"]            = formato != "minimo" ? (object)GetPercepciones(ruta) : GetTotalPercepciones(ruta),
                ["TotalPercepciones"]       = BuscarValor(ruta, "nomina12:Percepciones", "TotalSueldos"),
                ["Deducciones"]             = formato != "minimo" ? (object)GetDeducciones(ruta) : GetTotalDeducciones(ruta),
                ["TotalDeducciones"]        = BuscarValor(ruta, "nomina12:Nomina",      "TotalDeducciones"),
                ["OtrosPagos"]              = GetOtrosPagos(ruta),
                ["Descuento_Total"]         = BuscarValor(ruta, "cfdi:Comprobante", "Descuento"),
                ["Total"]                   = BuscarValor(ruta, "cfdi:Comprobante", "Total"),
                ["Sello_CFD"]               = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "SelloCFD"),
                ["RFC_Prov_Certif"]         = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "RfcProvCertif"),
            };
        }

        /// <summary>
        /// One dictionary per nomina12:Percepcion in document order; the type code is replaced by
        /// its description through TipoPercepcion, which gives empty text for codes it does not
        /// list.
        /// </summary>
        private static List<Dictionary<string, string>> GetPercepciones(string ruta)
        {
            var lista = new List<Dictionary<string, string>>();
            var doc   = new XmlDocument();
            doc.Load(ruta);
            var ns    = CrearNamespaceManager(doc);
            // The nomina12 prefix maps to a fixed namespace URI, so a payroll complement in any
            // other namespace yields an empty list and no percepción rows.
            var nodos = doc.SelectNodes("//nomina12:Percepciones/nomina12:Percepcion", ns);
            if (nodos == null) return lista;

            // The counter is pre-incremented inside the initializer, so the first item is numbered
            // "1".
            int n = 0;
            foreach (XmlNode nodo in nodos)
                lista.Add(new Dictionary<string, string>
                {
                    ["N_percepcion"]    = (++n).ToString(),
                    ["Tipo_percepcion"] = TipoPercepcion(Attr(nodo, "TipoPercepcion")),
                    ["Concepto"]        = Attr(nodo, "Concepto"),
                    ["Importe_Gravado"] = Attr(nodo, "ImporteGravado"),
                    ["Importe_Exento"]  = Attr(nodo, "ImporteExento"),
                });
            // An empty list here leaves the percepción block blank in the complete layout.
            return lista;
        }

        /// <summary>
        /// Count used by the minimal layout in place of the percepción list; 0 when there are none.
        /// </summary>
        private static int GetTotalPercepciones(string ruta)
        {
            var doc = new XmlDocument();
            doc.Load(ruta);
            var ns    = CrearNamespaceManager(doc);
            var nodos = doc.SelectNodes("//nomina12:Percepciones/nomina12:Percepcion", ns);
            // Counts the same nodes GetPercepciones expands, so the minimal count and the complete
            // row count agree for the same file.
            return nodos?.Count ?? 0;
        }

        /// <summary>
        /// Same pattern as GetPercepciones for deductions, translating the type code through
        /// TipoDeduccion and keeping a single Importe per deduction.
        /// </summary>
        private static List<Dictionary<string, string>> GetDeducciones(string ruta)
        {
            var lista = new List<Dictionary<string, string>>();
            var doc   = new XmlDocument();
            doc.Load(ruta);
            var ns    = CrearNamespaceManager(doc);
            var nodos = doc.SelectNodes("//nomina12:Deducciones/nomina12:Deduccion", ns);
            if (nodos == null) return lista;

            int n = 0;
            foreach (XmlNode nodo in nodos)
                lista.Add(new Dictionary<string, string>
                {
                    ["N_deduccion"]    = (++n).ToString(),
                    ["Tipo_deduccion"] = TipoDeduccion(Attr(nodo, "TipoDeduccion")),
                    ["Concepto"]       = Attr(nodo, "Concepto"),
                    ["Importe"]        = Attr(nodo, "Importe"),
                });
            // Numbering starts at 1 for each receipt, independent of percepciones.
            return lista;
        }

        /// <summary>
        /// Count for the minimal layout's N° Deducciones column.
        /// </summary>
        private static int GetTotalDeducciones(string ruta)
        {
            var doc = new XmlDocument();
            doc.Load(ruta);
            var ns    = CrearNamespaceManager(doc);
            var nodos = doc.SelectNodes("//nomina12:Deducciones/nomina12:Deduccion", ns);
            return nodos?.Count ?? 0;
        }

        /// <summary>
        /// Read in both formats; an empty list still gives a receipt one row because the writers
        /// always take at least one row.
        /// </summary>
        private static List<Dictionary<string, string>> GetOtrosPagos(string ruta)
        {
            var lista = new List<Dictionary<string, string>>();
            var doc   = new XmlDocument();
            doc.Load(ruta);
            var ns    = CrearNamespaceManager(doc);
            var nodos = doc.SelectNodes("//nomina12:OtrosPagos/nomina12:OtroPago", ns);
            if (nodos == null) return lista;

            int n = 0;
            foreach (XmlNode nodo in nodos)
                lista.Add(new Dictionary<string, string>
                {
                    ["N_otroPago"]     = (++n).ToString(),
                    ["Tipo_otroPago"]  = TipoOtroPago(Attr(nodo, "TipoOtroPago")),
                    ["Concepto"]       = Attr(nodo, "Concepto"),
                    ["Importe"]        = Attr(nodo, "Importe"),
                });
            // Each other payment keeps its own number, type description from TipoOtroPago, concept
            // and amount as text.
            return lista;
        }

        // ===================== PAGO =====================

        private static Dictionary<string, object> LeerPago(string ruta)
        {
            // Reads the comprobante, emitter, receiver and stamp fields that fill the file-level
            // columns; everything about the payments themselves sits under Pagos as built by
            // GetPagos.
            return new Dictionary<string, object>
            {
                ["Emisor"]              = BuscarValor(ruta, "cfdi:Emisor", "Nombre"),
                ["RFC_Emisor"]          = BuscarValor(ruta, "cfdi:Emisor", "Rfc"),
                ["Receptor"]            = BuscarValor(ruta, "cfdi:Receptor", "Nombre"),
                ["RFC_Receptor"]        = BuscarValor(ruta, "cfdi:Receptor", "Rfc"),
                ["Lugar_Expedicion"]    = BuscarValor(ruta, "cfdi:Comprobante", "LugarExpedicion"),
                ["Serie"]               = BuscarValor(ruta, "cfdi:Comprobante", "Serie"),
                ["Folio"]               = BuscarValor(ruta, "cfdi:Comprobante", "Folio"),
                ["Fecha_Emision"]       = BuscarValor(ruta, "cfdi:Comprobante", "Fecha"),
                ["Folio_Fiscal"]        = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "UUID"),
                ["Fecha_Certificacion"] = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "FechaTimbrado"),
                ["CSD_Emisor"]          = BuscarValor(ruta, "cfdi:Comprobante", "NoCertificado"),
                ["CSD_SAT"]             = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "NoCertificadoSAT"),
                ["RFC_Prov_Certif"]     = BuscarValor(ruta, "tfd:TimbreFiscalDigital", "RfcProvCertif"),
                ["Pagos"]               = GetPagos(ruta),
            };
        }

        // Cada cfdi:Pago representa un movimiento (una fecha/forma/moneda de pago),
        // que a su vez puede tener varios documentos relacionados. Se conserva esa
        // estructura en la lista: Pagos[i]["Documentos"] es la lista de documentos
        // relacionados de ese pago concreto.
        private static List<Dictionary<string, object>> GetPagos(string ruta)
        {
            // No namespace manager is created here, because every path below selects by local
            // name.
            var lista = new List<Dictionary<string, object>>();
            var doc = new XmlDocument();
            doc.Load(ruta);

            // Se usa local-name() en lugar de un prefijo fijo, para no depender del
            // prefijo que declare cada archivo.
            XmlNodeList pagoNodes = doc.SelectNodes("//*[local-name()='Pagos']/*[local-name()='Pago']");
            if (pagoNodes == null) return lista;

            // numPago counts payments within this file, starting at 1, and is written as N_Pago.
            int numPago = 0;
            foreach (XmlNode pagoNode in pagoNodes)
            {
                numPago++;

                // All five tax amounts start at 0.0 and stay so when the payment has no
                // ImpuestosP.
                string traslIVA = "0.0", traslIEPS = "0.0";
                string retIsr   = "0.0", retIva   = "0.0", retIeps = "0.0";

                // Only an ImpuestosP that is a direct child of this Pago is read.
                XmlNode ip = pagoNode.SelectSingleNode("*[local-name()='ImpuestosP']");
                if (ip != null)
                {
                    // The descendant search reaches TrasladoP through its wrapper; code 002 sets
                    // IVA and 003 IEPS, a repeated code overwrites the earlier amount, and a
                    // missing ImporteP gives 0.0.
                    XmlNodeList trasladosP = ip.SelectNodes(".//*[local-name()='TrasladoP']");
                    if (trasladosP != null)
                        foreach (XmlNode t in trasladosP)
                        {
                            string imp = t.Attributes?["ImpuestoP"]?.Value ?? "";
                            string val = t.Attributes?["ImporteP"]?.Value  ?? "0.0";
                            if      (imp == "002") traslIVA  = val;
                            else if (imp == "003") traslIEPS = val;
                        }

                    // Retentions map 001 to ISR, 002 to IVA and 003 to IEPS, again keeping only
                    // the last amount per code.
                    XmlNodeList retencionesP = ip.SelectNodes(".//*[local-name()='RetencionP']");
                    if (retencionesP != null)
                        foreach (XmlNode r in retencionesP)
                        {
                            string imp = r.Attributes?["ImpuestoP"]?.Value ?? "";
                            string val = r.Attributes?["ImporteP"]?.Value  ?? "0.0";
                            if      (imp == "001") retIsr  = val;
                            else if (imp == "002") retIva  = val;
                            else if (imp == "003") retIeps = val;
                        }
                }

                // Forma_Pago goes through FormaPago, so an absent FormaDePagoP shows as Por
                // definir; Documentos holds only the related documents found under this payment.
                lista.Add(new Dictionary<string, object>
                {
                    ["N_Pago"]             = numPago.ToString(),
                    ["Fecha_Pago"]         = Attr(pagoNode, "FechaPago"),
                    ["Forma_Pago"]         = FormaPago(Attr(pagoNode, "FormaDePagoP")),
                    ["Moneda_Pago"]        = Attr(pagoNode, "MonedaP"),
                    ["Tipo_Cambio_Pago"]   = Attr(pagoNode, "TipoCambioP"),
                    ["Monto_Pago"]         = Attr(pagoNode, "Monto"),
                    ["Num_Operacion"]      = Attr(pagoNode, "NumOperacion"),
                    ["Pago_Traslado_IVA"]  = traslIVA,
                    ["Pago_Traslado_IEPS"] = traslIEPS,
                    ["Pago_Retencion_ISR"] = retIsr,
                    ["Pago_Retencion_IVA"] = retIva,
                    ["Pago_Retencion_IEPS"]= retIeps,
                    ["Documentos"]         = GetDocumentosRelacionados(pagoNode),
                });
            }

            // An empty list is possible and is handled by MakeExcelPagoCompleto with a single
            // file-only row.
            return lista;
        }

        /// <summary>
        /// Searches descendants of the given Pago node only, so documents never come from a sibling
        /// payment, and numbering restarts at 1 for each payment; absent attributes become "".
        /// </summary>
        private static List<Dictionary<string, string>> GetDocumentosRelacionados(XmlNode pagoNode)
        {
            var lista = new List<Dictionary<string, string>>();
            XmlNodeList docNodes = pagoNode.SelectNodes(".//*[local-name()='DoctoRelacionado']");
            if (docNodes == null) return lista;

            int n = 0;
            foreach (XmlNode docNode in docNodes)
                lista.Add(new Dictionary<string, string>
                {
                    ["N_Documento"]        = (++n).ToString(),
                    ["Serie_DR"]           = Attr(docNode, "Serie"),
                    ["Folio_DR"]           = Attr(docNode, "Folio"),
                    ["UUID_DR"]            = Attr(docNode, "IdDocumento"),
                    ["Moneda_DR"]          = Attr(docNode, "MonedaDR"),
                    ["Metodo_Pago_DR"]     = Attr(docNode, "MetodoDePagoDR"),
                    ["Num_Parcialidad"]    = Attr(docNode, "NumParcialidad"),
                    ["Imp_Saldo_Ant"]      = Attr(docNode, "ImpSaldoAnt"),
                    ["Imp_Pagado"]         = Attr(docNode, "ImpPagado"),
                    ["Imp_Saldo_Insoluto"] = Attr(docNode, "ImpSaldoInsoluto"),
                    ["Objeto_Imp_DR"]      = Attr(docNode, "ObjetoImpDR"),
                });
            // Each entry keeps identifiers and balances as text exactly as they appear in the
            // attributes.
            return lista;
        }

        // ===================== ESCRITURA EXCEL (FACTURA) =====================

        private static string MakeExcelFacturaMinimo(List<Dictionary<string, object>> filas, string carpetaDestino,
                                                     string nombreHoja = "Factura", string sufijoArchivo = "Factura_Res")
        {
            // Writes exactly one row per file; here Partidas is the concept count from
            // GetTotalPartidas and fills the N° Partida column.
            using (var wb = new XLWorkbook())
            {
                // The worksheet name comes from the caller, Factura or Traslado.
                var hoja = wb.Worksheets.Add(nombreHoja);
                EscribirEncabezado(hoja, HeaderFacturaMin);

                // Data starts at row 2 because EscribirEncabezado fills row 1; indice numbers
                // files from 1.
                int fila = 2, indice = 1;
                foreach (var f in filas)
                {
                    int col = 1;
                    // EscribirIndice fills column 1, so col is bumped by hand and data cells start
                    // at column 2.
                    EscribirIndice(hoja, fila, indice++);
                    col++;

                    EscribirCelda(hoja, fila, col++, f["Emisor"]);
                    EscribirCelda(hoja, fila, col++, f["Factura"]);
                    EscribirCelda(hoja, fila, col++, f["Folio_Fiscal"]);
                    EscribirCelda(hoja, fila, col++, f["RFC_Emisor"]);
                    EscribirCelda(hoja, fila, col++, f["Fecha_Certificacion"]);
                    EscribirCelda(hoja, fila, col++, f["Fecha_Emision"]);
                    EscribirCelda(hoja, fila, col++, f["Lugar_Expedicion"]);
                    EscribirCelda(hoja, fila, col++, f["Receptor"]);
                    EscribirCelda(hoja, fila, col++, f["RFC_Receptor"]);
                    EscribirCelda(hoja, fila, col++, f["Forma_Pago"]);
                    EscribirCelda(hoja, fila, col++, f["Tipo_Comprobante"]);
                    EscribirCelda(hoja, fila, col++, f["Moneda"]);
                    EscribirCelda(hoja, fila, col++, f["Fecha_Emision2"]);
                    EscribirCelda(hoja, fila, col++, f["Regimen_Fiscal"]);
                    EscribirCelda(hoja, fila, col++, f["Uso_CFDI"]);
                    EscribirCelda(hoja, fila, col++, f["Domicilio_Receptor"]);
                    // In this layout Partidas is an int and is written as text by EscribirCelda.
                    EscribirCelda(hoja, fila, col++, f["Partidas"]);
                    EscribirCelda(hoja, fila, col++, f["Subtotal"]);
                    EscribirCelda(hoja, fila, col++, f["Descuentos"]);
                    EscribirCelda(hoja, fila, col++, f["Total_Traslado"]);
                    EscribirCelda(hoja, fila, col++, f["Total_Retencion"]);
                    EscribirCelda(hoja, fila, col++, f["Total"]);
                    EscribirCelda(hoja, fila, col++, f["CSD_Emisor"]);
                    EscribirCelda(hoja, fila, col++, f["CSD_SAT"]);
                    EscribirCelda(hoja, fila, col++, f["RFC_Prov_Certif"]);
                    EscribirCelda(hoja, fila, col++, f["Metodo_Pago"]);
                    EscribirCelda(hoja, fila, col++, f["PNR"]);

                    // col has moved one past the last written cell, so col - 1 is column 28, the
                    // width of HeaderFacturaMin.
                    AplicarBordeFila(hoja, fila, col - 1);
                    fila++;
                }

                // fila was advanced after the last row, so fila - 1 is the last data row; the
                // outer border and autofilter span the header and all rows.
                AplicarEstiloTabla(hoja, fila - 1, HeaderFacturaMin.Length);
                // The save happens inside the using block, before the workbook is disposed.
                return GuardarLibro(wb, carpetaDestino, sufijoArchivo);
            }
        }

        private static string MakeExcelFacturaCompleto(List<Dictionary<string, object>> filas, string carpetaDestino,
                                                       string nombreHoja = "Factura", string sufijoArchivo = "Factura_All")
        {
            // Writes one row per concept line and a single row for a file with no concepts.
            using (var wb = new XLWorkbook())
            {
                var hoja = wb.Worksheets.Add(nombreHoja);
                EscribirEncabezado(hoja, HeaderFacturaAll);

                int fila = 2, indice = 1;
                foreach (var f in filas)
                {
                    // The cast needs Partidas to be a list, which holds because GenerarFactura and
                    // GenerarTraslado pass the same formato to LeerFactura. Math.Max gives a
                    // concept-less file one row; for example 3 concepts give three rows with N°
                    // Partida 1, 2 and 3, all with the same N° Archivo and file fields only on the
                    // first.
                    var partidas = (List<Dictionary<string, string>>)f["Partidas"];
                    int numPart  = Math.Max(partidas.Count, 1);

                    for (int p = 0; p < numPart; p++)
                    {
                        // primera decides whether file-level cells get values or "" on this row.
                        bool primera = p == 0;
                        int col = 1;

                        // indice is not advanced per row, so every row of a file repeats its
                        // number; it moves once after the file's last row.
                        EscribirIndice(hoja, fila, indice);
                        col++;

                        EscribirCelda(hoja, fila, col++, primera ? f["Emisor"]               : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Factura"]              : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Folio_Fiscal"]         : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["RFC_Emisor"]           : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Fecha_Certificacion"]  : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Fecha_Emision"]        : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Lugar_Expedicion"]     : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Receptor"]             : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["RFC_Receptor"]         : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Forma_Pago"]           : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Tipo_Comprobante"]     : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Moneda"]               : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Fecha_Emision2"]       : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Regimen_Fiscal"]       : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Uso_CFDI"]             : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Domicilio_Receptor"]   : "");

                        // N° Partida is p + 1 even on the single row of a concept-less file, where
                        // it shows 1 beside empty concept cells.
                        EscribirCelda(hoja, fila, col++, p + 1);

                        // When this row has no concept, the else branch skips the eleven concept
                        // columns so the totals stay under their headers.
                        if (p < partidas.Count)
                        {
                            var pt = partidas[p];
                            EscribirCelda(hoja, fila, col++, pt["Cantidad"]);
                            EscribirCelda(hoja, fila, col++, pt["Unidad"]);
                            EscribirCelda(hoja, fila, col++, pt["Clave"]);
                            EscribirCelda(hoja, fila, col++, pt["Descripcion"]);
                            EscribirCelda(hoja, fila, col++, pt["Precio"]);
                            EscribirCelda(hoja, fila, col++, pt["Importe"]);
                            EscribirCelda(hoja, fila, col++, pt["Traslado_IVA"]);
                            EscribirCelda(hoja, fila, col++, pt["Traslado_IEPS"]);
                            EscribirCelda(hoja, fila, col++, pt["Retencion_ISR"]);
                            EscribirCelda(hoja, fila, col++, pt["Retencion_IVA"]);
                            EscribirCelda(hoja, fila, col++, pt["Retencion_IEPS"]);
                        }
                        else col += 11;

                        // Totals appear only on the first row, so each file's amounts occur once
                        // in their column however many concepts it has.
                        EscribirCelda(hoja, fila, col++, primera ? f["Subtotal"]      : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Descuentos"]    : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Total_Traslado"]: "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Total_Retencion"]: "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Total"]         : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["CSD_Emisor"]    : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["CSD_SAT"]       : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["RFC_Prov_Certif"] : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Metodo_Pago"]   : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["PNR"]           : "");

                        // col - 1 is column 39 here, matching HeaderFacturaAll.
                        AplicarBordeFila(hoja, fila, col - 1);
                        fila++;
                    }
                    // One increment per file, after all its concept rows.
                    indice++;
                }

                AplicarEstiloTabla(hoja, fila - 1, HeaderFacturaAll.Length);
                return GuardarLibro(wb, carpetaDestino, sufijoArchivo);
            }
        }

        // ===================== ESCRITURA EXCEL (NOMINA) =====================

        private static void EscribirComunesNomina(IXLWorksheet hoja, int fila, ref int col, Dictionary<string, object> f)
        {
            // Writes the 24 per-receipt fields into columns 2 through 25 and leaves col at 26; col
            // is passed by ref so the caller continues from there. EscribirComunesNominaBlanco
            // must advance by the same count.
            EscribirCelda(hoja, fila, col++, f["Emisor"]);
            EscribirCelda(hoja, fila, col++, f["RFC_Emisor"]);
            EscribirCelda(hoja, fila, col++, f["Lugar_Expedicion"]);
            EscribirCelda(hoja, fila, col++, f["Registro_Patronal"]);
            EscribirCelda(hoja, fila, col++, f["Tipo_de_Jornada"]);
            EscribirCelda(hoja, fila, col++, f["Fecha_Inicial_Pago"]);
            EscribirCelda(hoja, fila, col++, f["Fecha_Final_Pago"]);
            EscribirCelda(hoja, fila, col++, f["Fecha_Pago"]);
            EscribirCelda(hoja, fila, col++, f["Serie"]);
            EscribirCelda(hoja, fila, col++, f["Folio"]);
            EscribirCelda(hoja, fila, col++, f["Fecha"]);
            EscribirCelda(hoja, fila, col++, f["N_Certificado"]);
            EscribirCelda(hoja, fila, col++, f["UUID"]);
            EscribirCelda(hoja, fila, col++, f["N_Certificado_SAT"]);
            EscribirCelda(hoja, fila, col++, f["N_Empleado"]);
            EscribirCelda(hoja, fila, col++, f["Nombre"]);
            EscribirCelda(hoja, fila, col++, f["Domicilio_Receptor"]);
            EscribirCelda(hoja, fila, col++, f["Curp"]);
            EscribirCelda(hoja, fila, col++, f["Puesto"]);
            EscribirCelda(hoja, fila, col++, f["RFC"]);
            EscribirCelda(hoja, fila, col++, f["N_Seguro_Social"]);
            EscribirCelda(hoja, fila, col++, f["Salario_Base_Cot_Apor"]);
            EscribirCelda(hoja, fila, col++, f["Fecha_Inicio_Rel_Laboral"]);
            EscribirCelda(hoja, fila, col++, f["Salario_Diario_Integrado"]);
        }

        /// <summary>
        /// Leaves the 24 common columns empty on continuation rows by moving col only; the count
        /// must equal the cells written by EscribirComunesNomina, or every later column shifts.
        /// </summary>
        private static void EscribirComunesNominaBlanco(IXLWorksheet hoja, ref int col)
        {
            for (int i = 0; i < 24; i++) col++;
        }

        /// <summary>
        /// Minimal payroll layout: percepciones and deducciones appear only as counts, while other
        /// payments are still expanded one per row.
        /// </summary>
        private static string MakeExcelNominaMinimo(List<Dictionary<string, object>> filas, string carpetaDestino)
        {
            using (var wb = new XLWorkbook())
            {
                // The sheet is always named Nomina in both payroll layouts.
                var hoja = wb.Worksheets.Add("Nomina");
                EscribirEncabezado(hoja, HeaderNominaMin);

                int fila = 2, indice = 1;
                foreach (var f in filas)
                {
                    // Example: a receipt with 3 OtroPago entries fills 3 rows; the first carries
                    // the common fields, counts and totals, the other two only N° Archivo and
                    // their own otro pago cells. With none, one row is written with the otro pago
                    // cells empty.
                    var otrosPagos = (List<Dictionary<string, string>>)f["OtrosPagos"];
                    int numFilas   = Math.Max(otrosPagos.Count, 1);

                    for (int i = 0; i < numFilas; i++)
                    {
                        bool primera = i == 0;
                        int col = 1;
                        // Every row of a receipt repeats the same file number in column 1.
                        EscribirIndice(hoja, fila, indice);
                        col++;

                        if (primera) EscribirComunesNomina(hoja, fila, ref col, f);
                        else         EscribirComunesNominaBlanco(hoja, ref col);

                        // Here Percepciones and Deducciones are the int counts from
                        // GetTotalPercepciones and GetTotalDeducciones, written as text.
                        EscribirCelda(hoja, fila, col++, primera ? f["Percepciones"]     : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["TotalPercepciones"]: "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Deducciones"]      : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["TotalDeducciones"] : "");

                        // When this row has no other payment the four otro pago columns are
                        // skipped, keeping Descuento Total in column 34.
                        if (i < otrosPagos.Count)
                        {
                            var op = otrosPagos[i];
                            EscribirCelda(hoja, fila, col++, op["N_otroPago"]);
                            EscribirCelda(hoja, fila, col++, op["Tipo_otroPago"]);
                            EscribirCelda(hoja, fila, col++, op["Concepto"]);
                            EscribirCelda(hoja, fila, col++, op["Importe"]);
                        }
                        else col += 4;

                        EscribirCelda(hoja, fila, col++, primera ? f["Descuento_Total"] : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Total"]           : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Sello_CFD"]       : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["RFC_Prov_Certif"] : "");

                        // col - 1 is column 37, matching HeaderNominaMin.
                        AplicarBordeFila(hoja, fila, col - 1);
                        fila++;
                    }
                    // indice advances once per receipt, after all its rows.
                    indice++;
                }

                AplicarEstiloTabla(hoja, fila - 1, HeaderNominaMin.Length);
                return GuardarLibro(wb, carpetaDestino, "Nomina_Res");
            }
        }

        /// <summary>
        /// Lays percepciones, deducciones and other payments side by side, each list filling its
        /// own column block from the receipt's first row down.
        /// </summary>
        private static string MakeExcelNominaCompleto(List<Dictionary<string, object>> filas, string carpetaDestino)
        {
            using (var wb = new XLWorkbook())
            {
                var hoja = wb.Worksheets.Add("Nomina");
                EscribirEncabezado(hoja, HeaderNominaAll);

                int fila = 2, indice = 1;
                foreach (var f in filas)
                {
                    var percepciones = (List<Dictionary<string, string>>)f["Percepciones"];
                    var deducciones  = (List<Dictionary<string, string>>)f["Deducciones"];
                    var otrosPagos   = (List<Dictionary<string, string>>)f["OtrosPagos"];
                    // Row count is the longest of the three lists; for example 4 percepciones, 2
                    // deducciones and no other payments give 4 rows, with the deducción block
                    // blank on rows 3 and 4 and the otro pago block blank throughout. The 1 gives
                    // a receipt with all lists empty one row.
                    int numFilas     = Enumerable.Max(new[] { percepciones.Count, deducciones.Count, otrosPagos.Count, 1 });

                    // Row i holds item i of each list, so items of different kinds on the same row
                    // are unrelated apart from sharing a position.
                    for (int i = 0; i < numFilas; i++)
                    {
                        bool primera = i == 0;
                        int col = 1;
                        EscribirIndice(hoja, fila, indice);
                        col++;

                        if (primera) EscribirComunesNomina(hoja, fila, ref col, f);
                        else         EscribirComunesNominaBlanco(hoja, ref col);

                        // Percepcion
                        if (i < percepciones.Count)
                        {
                            var p = percepciones[i];
                            EscribirCelda(hoja, fila, col++, p["N_percepcion"]);
                            EscribirCelda(hoja, fila, col++, p["Tipo_percepcion"]);
                            EscribirCelda(hoja, fila, col++, p["Concepto"]);
                            EscribirCelda(hoja, fila, col++, p["Importe_Gravado"]);
                            EscribirCelda(hoja, fila, col++, p["Importe_Exento"]);
                        }
                        else col += 5;
                        // Total Sueldos follows the percepción block and is written only on the
                        // first row; skipping five columns above keeps it in column 31 when no
                        // percepción is left.
                        EscribirCelda(hoja, fila, col++, primera ? f["TotalPercepciones"] : "");

                        // Deduccion
                        if (i < deducciones.Count)
                        {
                            var d = deducciones[i];
                            EscribirCelda(hoja, fila, col++, d["N_deduccion"]);
                            EscribirCelda(hoja, fila, col++, d["Tipo_deduccion"]);
                            EscribirCelda(hoja, fila, col++, d["Concepto"]);
                            EscribirCelda(hoja, fila, col++, d["Importe"]);
                        }
                        else col += 4;
                        // Total Deducciones lands in column 36 whether or not this row has a
                        // deduction.
                        EscribirCelda(hoja, fila, col++, primera ? f["TotalDeducciones"] : "");

                        // Otro pago
                        if (i < otrosPagos.Count)
                        {
                            var o = otrosPagos[i];
                            EscribirCelda(hoja, fila, col++, o["N_otroPago"]);
                            EscribirCelda(hoja, fila, col++, o["Tipo_otroPago"]);
                            EscribirCelda(hoja, fila, col++, o["Concepto"]);
                            EscribirCelda(hoja, fila, col++, o["Importe"]);
                        }
                        else col += 4;

                        EscribirCelda(hoja, fila, col++, primera ? f["Descuento_Total"] : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Total"]           : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["Sello_CFD"]       : "");
                        EscribirCelda(hoja, fila, col++, primera ? f["RFC_Prov_Certif"] : "");

                        // col - 1 is column 44, matching HeaderNominaAll.
                        AplicarBordeFila(hoja, fila, col - 1);
                        fila++;
                    }
                    indice++;
                }

                AplicarEstiloTabla(hoja, fila - 1, HeaderNominaAll.Length);
                return GuardarLibro(wb, carpetaDestino, "Nomina_All");
            }
        }

        // ===================== ESCRITURA EXCEL (PAGO) =====================

        private static string MakeExcelPagoCompleto(List<Dictionary<string, object>> filas, string carpetaDestino)
        {
            // Rows come from three levels: the file, each payment in it, and each related document
            // of that payment.
            using (var wb = new XLWorkbook())
            {
                var hoja = wb.Worksheets.Add("Pago");
                EscribirEncabezado(hoja, HeaderPago);

                int fila = 2, indice = 1;
                foreach (var f in filas)
                {
                    var pagos = (List<Dictionary<string, object>>)f["Pagos"];
                    // A file with no payments still gets one row with its file fields and blank
                    // payment and document columns; the loop below then writes nothing for it.
                    if (pagos.Count == 0)
                    {
                        EscribirFilaPago(hoja, fila, indice, f, true, null, true, null);
                        fila++;
                    }

                    // primeraArchivo is true only until the file's first row is written, so file
                    // fields appear once even across several payments, while primeraPago restarts
                    // per payment. Example: payments with 3 and 0 documents give 4 rows: file,
                    // payment 1 and document 1; two rows with only documents; then payment 2 with
                    // empty document cells.
                    bool primeraArchivo = true;
                    foreach (var pago in pagos)
                    {
                        var documentos = (List<Dictionary<string, string>>)pago["Documentos"];
                        // Every payment gets at least one row, even with no related documents.
                        int numFilas   = Math.Max(documentos.Count, 1);

                        for (int j = 0; j < numFilas; j++)
                        {
                            bool primeraPago = j == 0;
                            // docto is null on the single row of a payment without documents.
                            var docto = j < documentos.Count ? documentos[j] : null;
                            EscribirFilaPago(hoja, fila, indice, f, primeraArchivo, pago, primeraPago, docto);
                            primeraArchivo = false;
                            fila++;
                        }
                    }
                    // indice advances once per file, after all its payment and document rows.
                    indice++;
                }

                // fila - 1 is the last data row written for the last file.
                AplicarEstiloTabla(hoja, fila - 1, HeaderPago.Length);
                return GuardarLibro(wb, carpetaDestino, "Pago_All");
            }
        }

        /// <summary>
        /// Writes one payment-sheet row: 13 file fields shown only when esPrimeraArchivo, 12
        /// payment fields shown when pagoDict is present and esPrimeraPago, and 11 document fields
        /// when docto is present. A null pagoDict or docto only advances col, so every row ends at
        /// column 37, matching HeaderPago.
        /// </summary>
        private static void EscribirFilaPago(IXLWorksheet hoja, int fila, int indiceArchivo, Dictionary<string, object> f,
                                             bool esPrimeraArchivo, Dictionary<string, object> pagoDict, bool esPrimeraPago,
                                             Dictionary<string, string> docto)
        {
            int col = 1;
            EscribirIndice(hoja, fila, indiceArchivo);
            col++;

            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Emisor"]              : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["RFC_Emisor"]          : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Receptor"]            : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["RFC_Receptor"]        : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Lugar_Expedicion"]    : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Serie"]               : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Folio"]               : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Fecha_Emision"]       : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Folio_Fiscal"]        : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["Fecha_Certificacion"] : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["CSD_Emisor"]          : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["CSD_SAT"]             : "");
            EscribirCelda(hoja, fila, col++, esPrimeraArchivo ? f["RFC_Prov_Certif"]     : "");

            if (pagoDict != null)
            {
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["N_Pago"]             : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Fecha_Pago"]         : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Forma_Pago"]         : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Moneda_Pago"]        : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Tipo_Cambio_Pago"]   : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Monto_Pago"]         : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Num_Operacion"]      : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Pago_Traslado_IVA"]  : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Pago_Traslado_IEPS"] : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Pago_Retencion_ISR"] : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Pago_Retencion_IVA"] : "");
                EscribirCelda(hoja, fila, col++, esPrimeraPago ? pagoDict["Pago_Retencion_IEPS"]: "");
            }
            else col += 12;

            if (docto != null)
            {
                EscribirCelda(hoja, fila, col++, docto["N_Documento"]);
                EscribirCelda(hoja, fila, col++, docto["Serie_DR"]);
                EscribirCelda(hoja, fila, col++, docto["Folio_DR"]);
                EscribirCelda(hoja, fila, col++, docto["UUID_DR"]);
                EscribirCelda(hoja, fila, col++, docto["Moneda_DR"]);
                EscribirCelda(hoja, fila, col++, docto["Metodo_Pago_DR"]);
                EscribirCelda(hoja, fila, col++, docto["Num_Parcialidad"]);
                EscribirCelda(hoja, fila, col++, docto["Imp_Saldo_Ant"]);
                EscribirCelda(hoja, fila, col++, docto["Imp_Pagado"]);
                EscribirCelda(hoja, fila, col++, docto["Imp_Saldo_Insoluto"]);
                EscribirCelda(hoja, fila, col++, docto["Objeto_Imp_DR"]);
            }
            else col += 11;

            // The border covers the full 37 columns even when blocks were skipped.
            AplicarBordeFila(hoja, fila, col - 1);
        }

        // ===================== ESTILO =====================

        private static void EscribirEncabezado(IXLWorksheet hoja, string[] header)
        {
            // Header text goes in row 1, one column per entry, which is why every writer starts
            // its data at row 2.
            for (int i = 0; i < header.Length; i++)
                hoja.Cell(1, i + 1).Value = header[i];

            // The style applies only to the header row's width, header.Length columns.
            var rangoHeader = hoja.Range(1, 1, 1, header.Length);
            rangoHeader.Style.Font.Bold      = true;
            rangoHeader.Style.Font.FontColor = XLColor.FromHtml("#F4F6FB");
            rangoHeader.Style.Font.FontSize  = 12;
            rangoHeader.Style.Fill.BackgroundColor = XLColor.FromHtml("#1A2537");
            rangoHeader.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
            rangoHeader.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            // All header columns get width 18, and row 1 is frozen so the header stays visible
            // while scrolling.
            for (int i = 1; i <= header.Length; i++) hoja.Column(i).Width = 18;
            hoja.SheetView.FreezeRows(1);
        }

        /// <summary>
        /// Writes the file number into column 1 as a number, unlike EscribirCelda, which stores
        /// text; the cell is bold, red and centred.
        /// </summary>
        private static void EscribirIndice(IXLWorksheet hoja, int fila, int indice)
        {
            var celda = hoja.Cell(fila, 1);
            celda.Value = indice;
            celda.Style.Font.FontSize    = 12;
            celda.Style.Font.FontColor   = XLColor.Red;
            celda.Style.Font.Bold        = true;
            celda.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            celda.Style.Alignment.Vertical   = XLAlignmentVerticalValues.Center;
        }

        /// <summary>
        /// Every value goes through ToString and is stored as text, so counts such as Partidas or p
        /// + 1 and amounts such as Total become text cells; null becomes an empty string, the same
        /// value the writers pass for blanked fields on continuation rows.
        /// </summary>
        private static void EscribirCelda(IXLWorksheet hoja, int fila, int col, object valor) =>
            hoja.Cell(fila, col).SetValue((valor ?? "").ToString());

        /// <summary>
        /// Thin borders on all four sides of every cell from column 1 to ultimaColumna in one row;
        /// callers pass col - 1, so skipped blocks are bordered too.
        /// </summary>
        private static void AplicarBordeFila(IXLWorksheet hoja, int fila, int ultimaColumna)
        {
            var rango = hoja.Range(fila, 1, fila, ultimaColumna);
            rango.Style.Border.TopBorder      = XLBorderStyleValues.Thin;
            rango.Style.Border.BottomBorder   = XLBorderStyleValues.Thin;
            rango.Style.Border.LeftBorder     = XLBorderStyleValues.Thin;
            rango.Style.Border.RightBorder    = XLBorderStyleValues.Thin;
        }

        /// <summary>
        /// Puts a medium outside border around the header and data and turns on an autofilter over
        /// that range; returns without styling when ultimaFila is below 1.
        /// </summary>
        private static void AplicarEstiloTabla(IXLWorksheet hoja, int ultimaFila, int numColumnas)
        {
            if (ultimaFila < 1) return;
            var rango = hoja.Range(1, 1, ultimaFila, numColumnas);
            rango.Style.Border.OutsideBorder = XLBorderStyleValues.Medium;
            // The autofilter range starts at row 1, so the header row provides the filter buttons.
            rango.SetAutoFilter();
        }

        /// <summary>
        /// Returns "ok" after saving, or the exception message without a prefix, which the Generar
        /// methods return unchanged.
        /// </summary>
        private static string GuardarLibro(XLWorkbook wb, string carpetaDestino, string sufijo)
        {
            try
            {
                // Se borran los excel que un export anterior haya dejado con el mismo
                // sufijo antes de guardar el nuevo.
                foreach (string viejo in Directory.GetFiles(carpetaDestino, "*_" + sufijo + ".xlsx"))
                {
                    // A file that cannot be deleted, for example one locked by another process,
                    // stays in place and the save still proceeds.
                    try { File.Delete(viejo); } catch { }
                }

                // The name is the current local time to the second, then an underscore and the
                // suffix, so it matches the *_suffix.xlsx pattern above and is removed by the next
                // export with the same suffix.
                string baseNombre = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + "_" + sufijo + ".xlsx";
                string destino    = Path.Combine(carpetaDestino, baseNombre);
                wb.SaveAs(destino);
                // "ok" is the only success value any export returns.
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        // ---- Namespaces y utilidades ----

        private static XmlNamespaceManager CrearNamespaceManager(XmlDocument doc)
        {
            // The manager is built on the document's own NameTable for XPath on that document; a
            // document with no root element or with a root in any namespace other than cfd/3 gets
            // the cfd/4 binding below.
            var ns = new XmlNamespaceManager(doc.NameTable);
            // The cfdi prefix binds to the file's own version, 3.3 or 4, so the same XPath reads
            // both.
            ns.AddNamespace("cfdi",     doc.DocumentElement?.NamespaceURI == "http://www.sat.gob.mx/cfd/3"
                ? "http://www.sat.gob.mx/cfd/3" : "http://www.sat.gob.mx/cfd/4");
            // cfdi3, tfd, nomina12 and pago20 are bound to fixed URIs whatever the file's version.
            ns.AddNamespace("cfdi3",    "http://www.sat.gob.mx/cfd/3");
            ns.AddNamespace("tfd",      "http://www.sat.gob.mx/TimbreFiscalDigital");
            ns.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            ns.AddNamespace("pago20",   "http://www.sat.gob.mx/Pagos20");
            return ns;
        }

        // Busca por nombre local el primer elemento que trae el atributo pedido, de modo
        // que nodos homonimos (p.ej. cfdi:Receptor y nomina12:Receptor) no se confundan.
        private static string BuscarValor(string ruta, string elemento, string atributo)
        {
            try
            {
                string[] partes = elemento.Split(':');
                // Only a name with exactly one colon has its prefix dropped; a name without a
                // colon is used whole.
                string local    = partes.Length == 2 ? partes[1] : partes[0];

                var doc = new XmlDocument(); doc.Load(ruta);
                // The [@atributo] filter skips elements of the same local name that lack the
                // attribute, so the search continues to the first one that has it.
                XmlNode nodo = doc.SelectSingleNode("//*[local-name()='" + local + "'][@" + atributo + "]");
                if (nodo?.Attributes == null) return "";
                return nodo.Attributes[atributo]?.Value ?? "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns "" for a missing attribute or a node without attributes, so absent optional
        /// fields become empty cells instead of raising.
        /// </summary>
        private static string Attr(XmlNode nodo, string atributo)
        {
            return nodo.Attributes?[atributo]?.Value ?? "";
        }

        /// <summary>
        /// Maps a payment-form code to its description; 99, any unlisted code and "" from a missing
        /// attribute all give Por definir. Codes are compared as exact strings, so "3" does not
        /// match "03".
        /// </summary>
        public static string FormaPago(string clave)
        {
            switch (clave)
            {
                case "01": return "Efectivo";
                case "02": return "Cheque nominativo";
                case "03": return "Transferencia electrónica de fondos";
                case "04": return "Tarjeta de crédito";
                case "05": return "Monedero electrónico";
                case "06": return "Dinero electrónico";
                case "08": return "Vales de despensa";
                case "12": return "Dación en pago";
                case "13": return "Pago por subrogación";
                case "14": return "Pago por consignación";
                case "15": return "Condonación";
                case "17": return "Compensación";
                case "23": return "Novación";
                case "24": return "Confusión";
                case "25": return "Remisión de deuda";
                case "26": return "Prescripción o caducidad";
                case "27": return "A satisfacción del acreedor";
                case "28": return "Tarjeta de débito";
                case "29": return "Tarjeta de servicios";
                case "30": return "Aplicación de anticipos";
                case "31": return "Intermediario pagos";
                case "99": return "Por definir";
                default: return "Por definir";
            }
        }

        /// <summary>
        /// Three-digit codes are compared as exact strings; an unlisted or empty code returns "",
        /// leaving the Tipo Percepcion cell blank.
        /// </summary>
        public static string TipoPercepcion(string clave)
        {
            switch (clave)
            {
                case "001": return "Sueldos, Salarios  Rayas y Jornales";
                case "002": return "Gratificación Anual (Aguinaldo)";
                case "003": return "Participación de los Trabajadores en las Utilidades PTU";
                case "004": return "Reembolso de Gastos Médicos Dentales y Hospitalarios";
                case "005": return "Fondo de Ahorro";
                case "006": return "Caja de ahorro";
                case "009": return "Contribuciones a Cargo del Trabajador Pagadas por el Patrón";
                case "010": return "Premios por puntualidad";
                case "011": return "Prima de Seguro de vida";
                case "012": return "Seguro de Gastos Médicos Mayores";
                case "013": return "Cuotas Sindicales Pagadas por el Patrón";
                case "014": return "Subsidios por incapacidad";
                case "015": return "Becas para trabajadores y/o hijos";
                case "019": return "Horas extra";
                case "020": return "Prima dominical";
                case "021": return "Prima vacacional";
                case "022": return "Prima por antigüedad";
                case "023": return "Pagos por separación";
                case "024": return "Seguro de retiro";
                case "025": return "Indemnizaciones";
                case "026": return "Reembolso por funeral";
                case "027": return "Cuotas de seguridad social pagadas por el patrón";
                case "028": return "Comisiones";
                case "029": return "Vales de despensa";
                case "030": return "Vales de restaurante";
                case "031": return "Vales de gasolina";
                case "032": return "Vales de ropa";
                case "033": return "Ayuda para renta";
                case "034": return "Ayuda para artículos escolares";
                case "035": return "Ayuda para anteojos";
                case "036": return "Ayuda para transporte";
                case "037": return "Ayuda para gastos de funeral";
                case "038": return "Otros ingresos por salarios";
                case "039": return "Jubilaciones, pensiones o haberes de retiro";
                case "044": return "Jubilaciones, pensiones o haberes de retiro en parcialidades";
                case "045": return "Ingresos en acciones o títulos valor que representan bienes";
                case "046": return "Ingresos asimilados a salarios";
                case "047": return "Alimentación diferentes a los establecidos en el Art 94 último párrafo LISR";
                case "048": return "Habitación";
                case "049": return "Premios por asistencia";
                case "050": return "Viáticos";
                case "051": return "Pagos por gratificaciones, primas, compensaciones, recompensas u otros a extrabajadores derivados de jubilación en parcialidades";
                case "052": return "Pagos que se realicen a extrabajadores que obtengan una jubilación en parcialidades derivados de la ejecución de resoluciones judicial o de un laudo";
                case "053": return "Pagos que se realicen a extrabajadores que obtengan una jubilación en una sola exhibición derivados de la ejecución de resoluciones judicial o de un laudo";
                default:    return "";
            }
        }

        /// <summary>
        /// Covers every code from 001 through 107 in sequence; anything else, including "", returns
        /// an empty description.
        /// </summary>
        public static string TipoDeduccion(string clave)
        {
            switch (clave)
            {
                case "001": return "Seguridad social";
                case "002": return "ISR";
                case "003": return "Aportaciones a retiro, cesantía en edad avanzada y vejez.";
                case "004": return "Otros";
                case "005": return "Aportaciones a Fondo de vivienda";
                case "006": return "Descuento por incapacidad";
                case "007": return "Pensión alimenticia";
                case "008": return "Renta";
                case "009": return "Préstamos provenientes del Fondo Nacional de la Vivienda para los Trabajadores";
                case "010": return "Pago por crédito de vivienda";
                case "011": return "Pago de abonos INFONACOT";
                case "012": return "Anticipo de salarios";
                case "013": return "Pagos hechos con exceso al trabajador";
                case "014": return "Errores";
                case "015": return "Pérdidas";
                case "016": return "Averías";
                case "017": return "Adquisición de artículos producidos por la empresa o establecimiento";
                case "018": return "Cuotas para la constitución y fomento de sociedades cooperativas y de cajas de ahorro";
                case "019": return "Cuotas sindicales";
                case "020": return "Ausencia (Ausentismo)";
                case "021": return "Cuotas obrero patronales";
                case "022": return "Impuestos Locales";
                case "023": return "Aportaciones voluntarias";
                case "024": return "Ajuste en Gratificación Anual (Aguinaldo) Exento";
                case "025": return "Ajuste en Gratificación Anual (Aguinaldo) Gravado";
                case "026": return "Ajuste en Participación de los Trabajadores en las Utilidades PTU Exento";
                case "027": return "Ajuste en Participación de los Trabajadores en las Utilidades PTU Gravado";
                case "028": return "Ajuste en Reembolso de Gastos Médicos Dentales y Hospitalarios Exento";
                case "029": return "Ajuste en Fondo de ahorro Exento";
                case "030": return "Ajuste en Caja de ahorro Exento";
                case "031": return "Ajuste en Contribuciones a Cargo del Trabajador Pagadas por el Patrón Exento";
                case "032": return "Ajuste en Premios por puntualidad Gravado";
                case "033": return "Ajuste en Prima de Seguro de vida Exento";
                case "034": return "Ajuste en Seguro de Gastos Médicos Mayores Exento";
                case "035": return "Ajuste en Cuotas Sindicales Pagadas por el Patrón Exento";
                case "036": return "Ajuste en Subsidios por incapacidad Exento";
                case "037": return "Ajuste en Becas para trabajadores y/o hijos Exento";
                case "038": return "Ajuste en Horas extra Exento";
                case "039": return "Ajuste en Horas extra Gravado";
                case "040": return "Ajuste en Prima dominical Exento";
                case "041": return "Ajuste en Prima dominical Gravado";
                case "042": return "Ajuste en Prima vacacional Exento";
                case "043": return "Ajuste en Prima vacacional Gravado";
                case "044": return "Ajuste en Prima por antigüedad Exento";
                case "045": return "Ajuste en Prima por antigüedad Gravado";
                case "046": return "Ajuste en Pagos por separación Exento";
                case "047": return "Ajuste en Pagos por separación Gravado";
                case "048": return "Ajuste en Seguro de retiro Exento";
                case "049": return "Ajuste en Indemnizaciones Exento";
                case "050": return "Ajuste en Indemnizaciones Gravado";
                case "051": return "Ajuste en Reembolso por funeral Exento";
                case "052": return "Ajuste en Cuotas de seguridad social pagadas por el patrón Exento";
                case "053": return "Ajuste en Comisiones Gravado";
                case "054": return "Ajuste en Vales de despensa Exento";
                case "055": return "Ajuste en Vales de restaurante Exento";
                case "056": return "Ajuste en Vales de gasolina Exento";
                case "057": return "Ajuste en Vales de ropa Exento";
                case "058": return "Ajuste en Ayuda para renta Exento";
                case "059": return "Ajuste en Ayuda para artículos escolares Exento";
                case "060": return "Ajuste en Ayuda para anteojos Exento";
                case "061": return "Ajuste en Ayuda para transporte Exento";
                case "062": return "Ajuste en Ayuda para gastos de funeral Exento";
                case "063": return "Ajuste en Otros ingresos por salarios Exento";
                case "064": return "Ajuste en Otros ingresos por salarios Gravado";
                case "065": return "Ajuste en Jubilaciones, pensiones o haberes de retiro en una sola exhibición Exento";
                case "066": return "Ajuste en Jubilaciones, pensiones o haberes de retiro en una sola exhibición Gravado";
                case "067": return "Ajuste en Pagos por separación Acumulable";
                case "068": return "Ajuste en Pagos por separación No acumulable";
                case "069": return "Ajuste en Jubilaciones, pensiones o haberes de retiro en parcialidades Exento";
                case "070": return "Ajuste en Jubilaciones, pensiones o haberes de retiro en parcialidades Gravado";
                case "071": return "Ajuste en Subsidio para el empleo (efectivamente entregado al trabajador)";
                case "072": return "Ajuste en Ingresos en acciones o títulos valor que representan bienes Exento";
                case "073": return "Ajuste en Ingresos en acciones o títulos valor que representan bienes Gravado";
                case "074": return "Ajuste en Alimentación Exento";
                case "075": return "Ajuste en Alimentación Gravado";
                case "076": return "Ajuste en Habitación Exento";
                case "077": return "Ajuste en Habitación Gravado";
                case "078": return "Ajuste en Premios por asistencia";
                case "079": return "Ajuste en Pagos distintos a los listados y que no deben considerarse como ingreso por sueldos, salarios o ingresos asimilados.";
                case "080": return "Ajuste en Viáticos gravados";
                case "081": return "Ajuste en Viáticos (entregados al trabajador)";
                case "082": return "Ajuste en Fondo de ahorro Gravado";
                case "083": return "Ajuste en Caja de ahorro Gravado";
                case "084": return "Ajuste en Prima de Seguro de vida Gravado";
                case "085": return "Ajuste en Seguro de Gastos Médicos Mayores Gravado";
                case "086": return "Ajuste en Subsidios por incapacidad Gravado";
                case "087": return "Ajuste en Becas para trabajadores y/o hijos Gravado";
                case "088": return "Ajuste en Seguro de retiro Gravado";
                case "089": return "Ajuste en Vales de despensa Gravado";
                case "090": return "Ajuste en Vales de restaurante Gravado";
                case "091": return "Ajuste en Vales de gasolina Gravado";
                case "092": return "Ajuste en Vales de ropa Gravado";
                case "093": return "Ajuste en Ayuda para renta Gravado";
                case "094": return "Ajuste en Ayuda para artículos escolares Gravado";
                case "095": return "Ajuste en Ayuda para anteojos Gravado";
                case "096": return "Ajuste en Ayuda para transporte Gravado";
                case "097": return "Ajuste en Ayuda para gastos de funeral Gravado";
                case "098": return "Ajuste a ingresos asimilados a salarios gravados";
                case "099": return "Ajuste a ingresos por sueldos y salarios gravados";
                case "100": return "Ajuste en Viáticos exentos";
                case "101": return "ISR Retenido de ejercicio anterior";
                case "102": return "Ajuste a pagos por gratificaciones, primas, compensaciones, recompensas u otros a extrabajadores derivados de jubilación en parcialidades, gravados";
                case "103": return "Ajuste a pagos que se realicen a extrabajadores que obtengan una jubilación en parcialidades derivados de la ejecución de una resolución judicial o de un laudo gravados";
                case "104": return "Ajuste a pagos que se realicen a extrabajadores que obtengan una jubilación en parcialidades derivados de la ejecución de una resolución judicial o de un laudo exentos";
                case "105": return "Ajuste a pagos que se realicen a extrabajadores que obtengan una jubilación en una sola exhibición derivados de la ejecución de una resolución judicial o de un laudo gravados";
                case "106": return "Ajuste a pagos que se realicen a extrabajadores que obtengan una jubilación en una sola exhibición derivados de la ejecución de una resolución judicial o de un laudo exentos";
                case "107": return "Ajuste al Subsidio Causado";
                default:    return "";
            }
        }

        /// <summary>
        /// Lists 001 through 009 and 999; any other code returns "".
        /// </summary>
        public static string TipoOtroPago(string clave)
        {
            switch (clave)
            {
                case "001": return "Reintegro de ISR pagado en exceso (siempre que no haya sido enterado al SAT).";
                case "002": return "Subsidio para el empleo (efectivamente entregado al trabajador).";
                case "003": return "Viáticos (entregados al trabajador).";
                case "004": return "Aplicación de saldo a favor por compensación anual.";
                case "005": return "Reintegro de ISR retenido en exceso de ejercicio anterior (siempre que no haya sido enterado al SAT).";
                case "006": return "Alimentos en bienes (Servicios de comedor y comida) Art 94 último párrafo LISR.";
                case "007": return "ISR ajustado por subsidio.";
                case "008": return "Subsidio efectivamente entregado que no correspondía (Aplica sólo cuando haya ajuste al cierre de mes en relación con el Apéndice 7 de la guía de llenado de nómina).";
                case "009": return "Reembolso de descuentos efectuados para el crédito de vivienda.";
                case "999": return "Pagos distintos a los listados y que no deben considerarse como ingreso por sueldos, salarios o ingresos asimilados.";
                default:    return "";
            }
        }

        // ---- Headers ----

        private static readonly string[] HeaderFacturaMin = {
            "N° Archivo", "Emisor", "Factura", "Folio Fiscal", "RFC Emisor", "Fecha Certificacion",
            "Fecha Emision", "Lugar de Expedicion", "Receptor", "RFC Receptor", "Forma Pago",
            "Tipo Comprobante", "Moneda", "Fecha Emision", "Regimen Fiscal", "Uso CFDI",
            "Domicilio Receptor", "N° Partida", "Subtotal", "Descuentos", "Impuestos Traslados",
            "Impuestos Retenidos", "Total", "CSD Emisor", "CSD SAT", "RFC Prov Certif",
            "Metodo Pago", "PNR"
        };

        /// <summary>
        /// 39 columns: the same 17 leading columns as the minimal header, N° Partida, the 11
        /// concept columns from GetPartidas, then the 10 closing columns. MakeExcelFacturaCompleto
        /// must write cells in exactly this order.
        /// </summary>
        private static readonly string[] HeaderFacturaAll = {
            "N° Archivo", "Emisor", "Factura", "Folio Fiscal", "RFC Emisor", "Fecha Certificacion",
            "Fecha Emision", "Lugar de Expedicion", "Receptor", "RFC Receptor", "Forma Pago",
            "Tipo Comprobante", "Moneda", "Fecha Emision", "Regimen Fiscal", "Uso CFDI",
            "Domicilio Receptor", "N° Partida", "Cantidad", "Unidad", "Clave", "Descripcion",
            "Precio", "Importe", "Traslado IVA", "Traslado IEPS", "Retencion ISR", "Retencion IVA",
            "Retencion IEPS", "Subtotal", "Descuentos", "Impuestos Traslados",
            "Impuestos Retenidos", "Total", "CSD Emisor", "CSD SAT", "RFC Prov Certif",
            "Metodo Pago", "PNR"
        };

        /// <summary>
        /// 37 columns in the order written by EscribirComunesNomina and MakeExcelNominaMinimo; its
        /// length also sets the width of the table border and autofilter.
        /// </summary>
        private static readonly string[] HeaderNominaMin = {
            "N° Archivo", "Emisor", "RFC Emisor", "Lugar Expedicion", "Registro Patronal",
            "Tipo de Jornada", "Fecha Inicial Pago", "Fecha Final Pago", "Fecha Pago",
            "Serie", "Folio", "Fecha Timbrado", "N° Certificado", "UUID", "N° Certificado SAT",
            "N° Empleado", "Nombre", "Domicilio Receptor", "CURP", "Puesto", "RFC",
            "N° Seguro Social", "Salario Base Cot. Apor.", "Fecha Inicio Rel. Laboral",
            "Salario Diario Integrado", "N° Percepciones", "Total Sueldos", "N° Deducciones",
            "Total Deducciones", "N° Otro Pago", "Tipo Otro Pago", "Concepto", "Importe",
            "Descuento Total", "Total", "Sello CFD", "RFC Prov Certif"
        };

        /// <summary>
        /// 44 columns: 25 common, a five-column percepción block followed by Total Sueldos, a
        /// four-column deducción block followed by Total Deducciones, a four-column otro pago
        /// block, and four closing fields.
        /// </summary>
        private static readonly string[] HeaderNominaAll = {
            "N° Archivo", "Emisor", "RFC Emisor", "Lugar Expedicion", "Registro Patronal",
            "Tipo de Jornada", "Fecha Inicial Pago", "Fecha Final Pago", "Fecha Pago",
            "Serie", "Folio", "Fecha Timbrado", "N° Certificado", "UUID", "N° Certificado SAT",
            "N° Empleado", "Nombre", "Domicilio Receptor", "CURP", "Puesto", "RFC",
            "N° Seguro Social", "Salario Base Cot. Apor.", "Fecha Inicio Rel. Laboral",
            "Salario Diario Integrado", "N° Percepcion", "Tipo Percepcion", "Concepto",
            "Importe Gravado", "Importe Exento", "Total Sueldos", "N° Deduccion",
            "Tipo Deduccion", "Concepto", "Importe", "Total Deducciones", "N° Otro Pago",
            "Tipo Otro Pago", "Concepto", "Importe", "Descuento Total", "Total", "Sello CFD",
            "RFC Prov Certif"
        };

        // Solo formato completo.
        private static readonly string[] HeaderPago = {
            "N° Archivo", "Emisor", "RFC Emisor", "Receptor", "RFC Receptor", "Lugar Expedicion",
            "Serie", "Folio", "Fecha Emision", "Folio Fiscal", "Fecha Certificacion",
            "CSD Emisor", "CSD SAT", "RFC Prov Certif", "N° Pago", "Fecha Pago", "Forma Pago",
            "Moneda Pago", "Tipo Cambio Pago", "Monto Pago", "Num Operacion",
            "Traslado IVA Pago", "Traslado IEPS Pago", "Retencion ISR Pago", "Retencion IVA Pago",
            "Retencion IEPS Pago", "N° Documento", "Serie Doc", "Folio Doc", "UUID Documento",
            "Moneda Doc", "Metodo Pago Doc", "N° Parcialidad", "Importe Saldo Anterior",
            "Importe Pagado", "Importe Saldo Insoluto", "Objeto Impuesto Doc"
        };
    }
}
