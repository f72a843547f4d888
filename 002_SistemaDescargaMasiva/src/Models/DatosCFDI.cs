/*
 * Defines plain mutable containers for one CFDI and its detail rows, filled by LectorNomina and
 * read by ValidadorSAT. Every value is kept as the text of its XML attribute, so amounts and dates
 * are parsed only where used, as ValidadorSAT does with Total. One DatosCFDI shape carries both
 * invoice and payroll fields, and a reader leaves null whatever it does not set.
 */
using System.Collections.Generic;

namespace SistemaDescargaMasiva.Models
{
    public class DatosCFDI
    {
        /// <summary>
        /// LectorNomina picks the cfd/4 namespace when this starts with "4", and ValidadorSAT
        /// switches to the old total format when it starts with "3.2".
        /// </summary>
        public string Version { get; set; }
        public string Emisor { get; set; }
        public string Factura { get; set; }
        /// <summary>
        /// Holds the timbre UUID; if it, RfcEmisor or RfcReceptor is blank, ValidadorSAT returns
        /// Datos inválidos without calling the service.
        /// </summary>
        public string FolioFiscal { get; set; }
        public string RfcEmisor { get; set; }
        public string FechaCertificacion { get; set; }
        public string FechaEmision { get; set; }
        public string LugarExpedicion { get; set; }
        public string Receptor { get; set; }
        public string RfcReceptor { get; set; }
        public string FormaPago { get; set; }
        public string TipoComprobante { get; set; }
        public string Moneda { get; set; }
        public string RegimenFiscal { get; set; }
        public string UsoCFDI { get; set; }
        public string DomicilioReceptor { get; set; }
        public string Subtotal { get; set; }
        /// <summary>
        /// LectorNomina stores "0" when the comprobante has no Descuento attribute.
        /// </summary>
        public string Descuentos { get; set; }
        public string TotalTraslados { get; set; }
        public string TotalRetenciones { get; set; }
        /// <summary>
        /// ValidadorSAT parses this with the invariant culture; for 3.3 and 4.0 the query sends
        /// "15.50" as "15.5" and "15" as "15.0".
        /// </summary>
        public string Total { get; set; }
        public string CsdEmisor { get; set; }
        public string CsdSat { get; set; }
        public string RfcProvCertif { get; set; }
        public string MetodoPago { get; set; }
        public string PNR { get; set; }
        public List<Partida> Partidas { get; set; } = new List<Partida>();
        /// <summary>
        /// In LectorNomina's summary mode this receives the count of nomina Percepcion elements,
        /// and TotalDedItems receives the count of Deduccion elements.
        /// </summary>
        public int TotalPartidas { get; set; }

        // ── Nómina ────────────────────────────────────────────
        public string Serie { get; set; }
        public string RegistroPatronal { get; set; }
        public string TipoJornada { get; set; }
        public string FechaInicialPago { get; set; }
        public string FechaFinalPago { get; set; }
        public string FechaPago { get; set; }
        public string NumEmpleado { get; set; }
        public string Curp { get; set; }
        public string Puesto { get; set; }
        public string NumSeguridadSocial { get; set; }
        public string SalarioBaseCotApor { get; set; }
        public string FechaInicioRelLaboral { get; set; }
        public string SalarioDiarioIntegrado { get; set; }
        public string TotalSueldos { get; set; }
        public string TotalDeducciones { get; set; }
        /// <summary>
        /// Its last 8 characters become the fe parameter of the SAT query, and a shorter seal is
        /// sent whole.
        /// </summary>
        public string SelloCFD { get; set; }
        public int TotalDedItems { get; set; }
        /// <summary>
        /// These lists start empty. LectorNomina fills Percepciones and Deducciones only in
        /// complete mode, and it fills OtrosPagos in both modes.
        /// </summary>
        public List<Percepcion> Percepciones { get; set; } = new List<Percepcion>();
        public List<Deduccion> Deducciones { get; set; } = new List<Deduccion>();
        public List<OtroPago> OtrosPagos { get; set; } = new List<OtroPago>();
    }

    public class Partida
    {
        public string Cantidad { get; set; }
        public string ClaveUnidad { get; set; }
        public string Unidad { get; set; }
        public string Clave { get; set; }
        public string NoIdentificacion { get; set; }
        public string Descripcion { get; set; }
        public string Precio { get; set; }
        public string Importe { get; set; }
        public string TrasladoIVA { get; set; }
        public string TrasladoIEPS { get; set; }
        public string RetencionISR { get; set; }
        public string RetencionIVA { get; set; }
        public string RetencionIEPS { get; set; }
    }

    public class Percepcion
    {
        /// <summary>
        /// Gives the 1-based position in document order, and each list restarts its own numbering.
        /// </summary>
        public int Numero { get; set; }
        public string TipoPercepcion { get; set; }
        public string Concepto { get; set; }
        public string ImporteGravado { get; set; }
        public string ImporteExento { get; set; }
    }

    public class Deduccion
    {
        public int Numero { get; set; }
        public string TipoDeduccion { get; set; }
        public string Concepto { get; set; }
        public string Importe { get; set; }
    }

    public class OtroPago
    {
        public int Numero { get; set; }
        public string TipoOtroPago { get; set; }
        public string Concepto { get; set; }
        public string Importe { get; set; }
    }
}
