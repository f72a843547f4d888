/*
 * Reads one CFDI XML file from disk and flattens it into a DatosCFDI made of strings. The root's
 * Version attribute decides whether the version 3 or version 4 namespace is used for every later
 * element lookup. The stamp element is always looked up in its own fixed namespace under
 * Complemento. Missing elements or attributes never throw, because Attr turns them into empty
 * strings or a supplied default. A caller flag chooses between building the full line-item list
 * with per-line taxes and only counting the line items.
 */
using SistemaDescargaMasiva.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SistemaDescargaMasiva.Readers
{
    public static class LectorCFDI
    {
        private static readonly XNamespace _cfdi3 = "http://www.sat.gob.mx/cfd/3";
        private static readonly XNamespace _cfdi4 = "http://www.sat.gob.mx/cfd/4";
        private static readonly XNamespace _tfd   = "http://www.sat.gob.mx/TimbreFiscalDigital";

        /// <summary>
        /// Load and parse errors from XDocument.Load, such as a missing file or malformed XML, are
        /// not caught and reach the caller. With completo true only Partidas is filled; with false
        /// only TotalPartidas is set, so callers must read the field that matches the flag they
        /// passed.
        /// </summary>
        public static DatosCFDI LeerFactura(string rutaXml, bool completo = false)
        {
            XDocument doc = XDocument.Load(rutaXml);
            XElement comp    = doc.Root;
            XNamespace cfdi  = DetectarVersion(comp);
            // Every step uses ?., so a document with no Complemento or stamp gives null elements,
            // which Attr later maps to "".
            XElement tfd     = comp?.Element(cfdi + "Complemento")?.Element(_tfd + "TimbreFiscalDigital");
            XElement emisor  = comp?.Element(cfdi + "Emisor");
            XElement receptor= comp?.Element(cfdi + "Receptor");
            XElement impuestos = comp?.Element(cfdi + "Impuestos");

            // Descuentos is the only field with a non-empty default, so a missing Descuento
            // attribute reads as "0.0" rather than blank. FormaPago and TipoComprobante pass
            // through CatalogosSAT, so their text depends on its global flag.
            var datos = new DatosCFDI
            {
                Version         = Attr(comp, "Version"),
                Emisor          = Attr(emisor, "Nombre"),
                Serie           = Attr(comp, "Serie"),
                Factura         = Attr(comp, "Folio"),
                FolioFiscal     = Attr(tfd, "UUID"),
                RfcEmisor       = Attr(emisor, "Rfc"),
                FechaCertificacion = Attr(tfd, "FechaTimbrado"),
                FechaEmision    = Attr(comp, "Fecha"),
                LugarExpedicion = Attr(comp, "LugarExpedicion"),
                Receptor        = Attr(receptor, "Nombre"),
                RfcReceptor     = Attr(receptor, "Rfc"),
                FormaPago       = CatalogosSAT.FormatearFormaPago(Attr(comp, "FormaPago")),
                TipoComprobante = CatalogosSAT.GetTipoComprobante(Attr(comp, "TipoDeComprobante")),
                Moneda          = Attr(comp, "Moneda"),
                RegimenFiscal   = Attr(emisor, "RegimenFiscal"),
                UsoCFDI         = Attr(receptor, "UsoCFDI"),
                DomicilioReceptor = Attr(receptor, "DomicilioFiscalReceptor"),
                Subtotal        = Attr(comp, "SubTotal"),
                Descuentos      = Attr(comp, "Descuento", "0.0"),
                TotalTraslados  = Attr(impuestos, "TotalImpuestosTrasladados"),
                TotalRetenciones= Attr(impuestos, "TotalImpuestosRetenidos"),
                Total           = Attr(comp, "Total"),
                CsdEmisor       = Attr(comp, "NoCertificado"),
                CsdSat          = Attr(tfd, "NoCertificadoSAT"),
                RfcProvCertif   = Attr(tfd, "RfcProvCertif"),
                MetodoPago      = Attr(comp, "MetodoPago"),
                PNR             = ObtenerPNR(comp, cfdi),
                SelloCFD        = Attr(comp, "Sello")
            };

            if (completo)
                datos.Partidas = ObtenerPartidas(comp, cfdi);
            else
                datos.TotalPartidas = ContarPartidas(comp, cfdi);

            return datos;
        }

        // ------------------------------------------------------------------ //

        private static XNamespace DetectarVersion(XElement comp)
        {
            string version = comp?.Attribute("Version")?.Value ?? "";
            // Any version string starting with "4" selects the version 4 namespace. Everything
            // else, including a missing attribute read as "", falls back to version 3, and in that
            // case a version 4 document finds none of its child elements.
            return version.StartsWith("4") ? _cfdi4 : _cfdi3;
        }

        private static string Attr(XElement el, string nombre, string defecto = "")
        {
            // Returns the default both when the element is null and when it lacks the attribute;
            // an attribute that is present but empty returns "" rather than the default.
            return el?.Attribute(nombre)?.Value ?? defecto;
        }

        private static string ObtenerPNR(XElement comp, XNamespace cfdi)
        {
            try
            {
                XElement addenda = comp?.Element(cfdi + "Addenda");
                if (addenda == null) return "SIN INFO";
                // Descendants("PNR") uses an unqualified name, so it matches only a PNR element in
                // no namespace, searched at any depth under the Addenda, and the first match wins.
                // "SIN INFO" is returned for a missing Addenda, a missing or empty PNR, or any
                // exception.
                string val = addenda.Descendants("PNR").FirstOrDefault()?.Value;
                return string.IsNullOrEmpty(val) ? "SIN INFO" : val;
            }
            catch { return "SIN INFO"; }
        }

        private static List<Partida> ObtenerPartidas(XElement comp, XNamespace cfdi)
        {
            var partidas = new List<Partida>();
            XElement conceptos = comp?.Element(cfdi + "Conceptos");
            if (conceptos == null) return partidas;

            // Only direct Concepto children in the detected namespace are read, in document order.
            // Each one becomes a Partida even if it has no Impuestos block, in which case every
            // tax field is "0.0".
            foreach (XElement concepto in conceptos.Elements(cfdi + "Concepto"))
            {
                XElement impConcepto  = concepto.Element(cfdi + "Impuestos");
                XElement traslados    = impConcepto?.Element(cfdi + "Traslados");
                XElement retenciones  = impConcepto?.Element(cfdi + "Retenciones");

                partidas.Add(new Partida
                {
                    Cantidad      = Attr(concepto, "Cantidad"),
                    ClaveUnidad   = Attr(concepto, "ClaveUnidad"),
                    Unidad        = Attr(concepto, "Unidad"),
                    Clave         = Attr(concepto, "ClaveProdServ"),
                    NoIdentificacion = Attr(concepto, "NoIdentificacion"),
                    Descripcion   = Attr(concepto, "Descripcion"),
                    Precio        = Attr(concepto, "ValorUnitario"),
                    Importe       = Attr(concepto, "Importe"),
                    TrasladoIVA   = GetImpuesto(traslados, cfdi, "Traslado", "002"),
                    TrasladoIEPS  = GetImpuesto(traslados, cfdi, "Traslado", "003"),
                    RetencionISR  = GetImpuesto(retenciones, cfdi, "Retencion", "001"),
                    RetencionIVA  = GetImpuesto(retenciones, cfdi, "Retencion", "002"),
                    RetencionIEPS = GetImpuesto(retenciones, cfdi, "Retencion", "003")
                });
            }
            return partidas;
        }

        private static string GetImpuesto(XElement contenedor, XNamespace cfdi, string elemento, string impuesto)
        {
            if (contenedor == null) return "0.0";
            // Picks the first Traslado or Retencion whose Impuesto attribute equals the given code
            // and returns its Importe. A second entry with the same code, such as two 002
            // transfers at different rates, is ignored. A missing container, no match, or a match
            // without Importe all give "0.0".
            var el = contenedor.Elements(cfdi + elemento)
                               .FirstOrDefault(x => Attr(x, "Impuesto") == impuesto);
            return el?.Attribute("Importe")?.Value ?? "0.0";
        }

        private static int ContarPartidas(XElement comp, XNamespace cfdi)
        {
            // Counts the same Concepto elements that ObtenerPartidas would iterate, and returns 0
            // when Conceptos is absent.
            return comp?.Element(cfdi + "Conceptos")?.Elements(cfdi + "Concepto").Count() ?? 0;
        }
    }
}
