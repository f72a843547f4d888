namespace DataAccessTemplate.Core.Common
{
    using System;

    /// <summary>
    /// Validaciones rapidas de parametros (guard clauses) para mantener el codigo de
    /// metodos public mas limpio y seguro.
    /// </summary>
    public static class Guard
    {
        public static void AgainstNullOrEmpty(string value, string paramName)
        {
            // Whitespace-only text is also rejected, not only null and empty.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("El parametro '" + paramName + "' no puede ser nulo o vacio.", paramName);
            }
        }

        public static void AgainstNull(object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }
}
