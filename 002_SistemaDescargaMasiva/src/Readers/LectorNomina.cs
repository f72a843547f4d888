/*
 * Reads a stamped CFDI payroll XML file into a DatosCFDI, taking values from the comprobante root,
 * its Emisor and Receptor, the TimbreFiscalDigital and the nomina12 Nomina complement. LeerNomina
 * finds each element once and copies attributes through Attr. Depending on completo, it then
 * either builds detailed perception and deduction lists or only counts them. The Obtener helpers
 * share one pattern: walk matching children, number them from 1 and map the type code through
 * CatalogosSAT. A missing element yields empty strings, zero counts or empty lists rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SistemaDescargaMasiva.Models;

namespace SistemaDescargaMasiva.Readers
{
    public static class LectorNomina
    {
        /// <summary>
        /// The comprobante namespace differs by version, while the timbre and nomina12 namespaces
        /// are the same for both.
        /// </summary>
        private static readonly XNamespace _cfdi3 = "http://www.sat.gob.mx/cfd/3";
        private static readonly XNamespace _cfdi4 = "http://www.sat.gob.mx/cfd/4";
        private static readonly XNamespace _tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        private static readonly XNamespace _nom = "http://www.sat.gob.mx/nomina12";

        
        /// <summary>
        /// If completo is true, Percepciones and Deducciones are filled; if false, they stay empty
        /// and only their counts are stored. Exceptions from XDocument.Load for an unreadable or
        /// malformed file reach the caller.
        /// </summary>
        public static DatosCFDI LeerNomina(string rutaXml, bool completo = false)
        {
            XElement root = XDocument.Load(rutaXml).Root;
            // el namespace del cfdi cambia entre v3.3 y v4.0; se elige según la version del comprobante
            bool esV4 = root?.Attribute("Version")?.Value?.StartsWith("4") == true;
            // A Version of "4.0" selects cfd/4, while "3.3", or no Version attribute at all, falls
            // back to cfd/3.
            XNamespace cfdi = esV4 ? _cfdi4 : _cfdi3;
            XElement emisor = root?.Element(cfdi + "Emisor");
            XElement receptor = root?.Element(cfdi + "Receptor");
            // Without a Complemento, timbre and nomina are null, so every stamp and payroll field
            // below becomes an empty string.
            XElement complemento = root?.Element(cfdi + "Complemento");
            XElement timbre = complemento?.Element(_tfd + "TimbreFiscalDigital");
            XElement nomina = complemento?.Element(_nom + "Nomina");
            XElement emisorNom = nomina?.Element(_nom + "Emisor");
            XElement receptorNom = nomina?.Element(_nom + "Receptor");
            XElement totPerc = nomina?.Element(_nom + "Percepciones");
            XElement totDed = nomina?.Element(_nom + "Deducciones");

            // Properties not assigned here, such as Subtotal or Moneda, stay null.
            // TotalDeducciones comes from the Nomina element, while TotalSueldos comes from its
            // Percepciones child.
            var datos = new DatosCFDI
            {
                Version = Attr(root, "Version"),
                Emisor = Attr(emisor, "Nombre"), RfcEmisor = Attr(emisor, "Rfc"),
                LugarExpedicion = Attr(root, "LugarExpedicion"),
                RegistroPatronal = Attr(emisorNom, "RegistroPatronal"),
                TipoJornada = Attr(receptorNom, "TipoJornada"),
                FechaInicialPago = Attr(nomina, "FechaInicialPago"), FechaFinalPago = Attr(nomina, "FechaFinalPago"),
                FechaPago = Attr(nomina, "FechaPago"),
                Serie = Attr(root, "Serie"), Factura = Attr(root, "Folio"),
                FechaCertificacion = Attr(timbre, "FechaTimbrado"), CsdEmisor = Attr(root, "NoCertificado"),
                FolioFiscal = Attr(timbre, "UUID"), CsdSat = Attr(timbre, "NoCertificadoSAT"),
                NumEmpleado = Attr(receptorNom, "NumEmpleado"),
                Receptor = Attr(receptor, "Nombre"), DomicilioReceptor = Attr(receptor, "DomicilioFiscalReceptor"),
                Curp = Attr(receptorNom, "Curp"), Puesto = Attr(receptorNom, "Puesto"),
                RfcReceptor = Attr(receptor, "Rfc"),
                NumSeguridadSocial = Attr(receptorNom, "NumSeguridadSocial"),
                SalarioBaseCotApor = Attr(receptorNom, "SalarioBaseCotApor"),
                FechaInicioRelLaboral = Attr(receptorNom, "FechaInicioRelLaboral"),
                SalarioDiarioIntegrado = Attr(receptorNom, "SalarioDiarioIntegrado"),
                TotalSueldos = Attr(totPerc, "TotalSueldos"),
                TotalDeducciones = Attr(nomina, "TotalDeducciones"),
                Descuentos = Attr(root, "Descuento", "0"),
                Total = Attr(root, "Total"),
                SelloCFD = Attr(timbre, "SelloCFD"), RfcProvCertif = Attr(timbre, "RfcProvCertif"),
            };

            if (completo)
            {
                datos.Percepciones = ObtenerPercepciones(nomina);
                datos.Deducciones = ObtenerDeducciones(nomina);
            }
            else
            {
                // For example, three Percepcion and two Deduccion elements give TotalPartidas 3
                // and TotalDedItems 2.
                datos.TotalPartidas = totPerc != null ? totPerc.Elements(_nom + "Percepcion").Count() : 0;
                datos.TotalDedItems = totDed != null ? totDed.Elements(_nom + "Deduccion").Count() : 0;
            }
            // Runs in both modes, so OtrosPagos is always a list, empty when the Nomina has no
            // OtrosPagos block.
            datos.OtrosPagos = ObtenerOtrosPagos(nomina);
            return datos;
        }

        /// <summary>
        /// Returns an empty list when Nomina or its Percepciones block is missing, and missing
        /// gravado or exento amounts become "0".
        /// </summary>
        private static List<Percepcion> ObtenerPercepciones(XElement nomina)
        {
            var lista = new List<Percepcion>();
            var percepciones = nomina?.Element(_nom + "Percepciones");
            if (percepciones == null) return lista;

            int n = 1;
            foreach (var p in percepciones.Elements(_nom + "Percepcion"))
            {
                lista.Add(new Percepcion
                {
                    Numero = n++,
                    TipoPercepcion = CatalogosSAT.GetTipoPercepcion(Attr(p, "TipoPercepcion")),
                    Concepto = Attr(p, "Concepto"),
                    ImporteGravado = Attr(p, "ImporteGravado", "0"),
                    ImporteExento = Attr(p, "ImporteExento", "0"),
                });
            }
            return lista;
        }

        /// <summary>
        /// Follows the same pattern as ObtenerPercepciones over Deduccion elements, with numbering
        /// restarting at 1.
        /// </summary>
        private static List<Deduccion> ObtenerDeducciones(XElement nomina)
        {
            var lista = new List<Deduccion>();
            var deducciones = nomina?.Element(_nom + "Deducciones");
            if (deducciones == null) return lista;

            int n = 1;
            foreach (var d in deducciones.Elements(_nom + "Deduccion"))
            {
                lista.Add(new Deduccion
                {
                    Numero = n++,
                    TipoDeduccion = CatalogosSAT.GetTipoDeduccion(Attr(d, "TipoDeduccion")),
                    Concepto = Attr(d, "Concepto"),
                    Importe = Attr(d, "Importe", "0"),
                });
            }
            return lista;
        }

        /// <summary>
        /// Reads the OtrosPagos block and numbers its OtroPago entries 1, 2, 3 in document order.
        /// </summary>
        private static List<OtroPago> ObtenerOtrosPagos(XElement nomina)
        {
            var lista = new List<OtroPago>();
            var otros = nomina?.Element(_nom + "OtrosPagos");
            if (otros == null) return lista;

            int n = 1;
            foreach (var o in otros.Elements(_nom + "OtroPago"))
            {
                lista.Add(new OtroPago
                {
                    Numero = n++,
                    TipoOtroPago = CatalogosSAT.GetTipoOtroPago(Attr(o, "TipoOtroPago")),
                    Concepto = Attr(o, "Concepto"),
                    Importe = Attr(o, "Importe", "0"),
                });
            }
            return lista;
        }

        /// <summary>
        /// Falls back to defecto only when the element or the attribute is missing. An attribute
        /// that is present but empty returns "" even when defecto is "0".
        /// </summary>
        private static string Attr(XElement el, string nombre, string defecto = "")
            => el?.Attribute(nombre)?.Value ?? defecto;
    }
}
