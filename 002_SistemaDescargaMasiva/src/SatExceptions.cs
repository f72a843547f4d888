using System;

namespace SistemaDescargaMasiva
{
    /// <summary>Base para excepciones del dominio SAT.</summary>
    public class SatException : Exception
    {
        public SatException(string message, Exception inner = null)
            : base(message, inner) { }
    }

    /// <summary>Falla de red, timeout o respuesta HTTP inválida.</summary>
    public class SatComunicacionException : SatException
    {
        public SatComunicacionException(string message, Exception inner = null)
            : base(message, inner) { }
    }

    /// <summary>El SAT devolvió una respuesta con estructura inesperada.</summary>
    public class SatRespuestaException : SatException
    {
        public string CodEstatus { get; }

        public SatRespuestaException(string message, Exception inner = null)
            : base(message, inner) { }

        /// <summary>
        /// Carries the status code from the SAT reply so callers can tell rejection reasons apart.
        /// </summary>
        public SatRespuestaException(string message, string codEstatus)
            : base(message)
        {
            CodEstatus = codEstatus;
        }
    }
}
