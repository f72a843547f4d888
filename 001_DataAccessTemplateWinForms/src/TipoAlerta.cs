using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// Kinds of alert a message can represent, from success to error.
    /// </summary>
    public enum TipoAlerta
    {
        Exito,
        Informacion,
        Advertencia,
        Error
    }
}
