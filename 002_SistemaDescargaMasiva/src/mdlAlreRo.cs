/*
 * Static shared values exposed as properties, current-user registry reads and writes,
 * notifications and a question dialog chosen by integer codes, DataGridView clipboard copies, and
 * text conversion helpers. Message, Question and the copy methods are instance members while the
 * rest are static; Question also stores its answer in the static Opt.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;
using DataAccessTemplate.WinForms;

namespace SistemaDescargaMasiva
{
    public class mdlAlreRo
    {
        private static int _idTooling;
        private static int _opt;
        private static string _ids;
        private static int _y;
        private static bool _esCte;
        private static string _cad;
        public static DescargasXML Main;

        public static int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public static int IdTooling
        {
            get { return _idTooling; }
            set { _idTooling = value; }
        }

        public static bool EsCte
        {
            get { return _esCte; }
            set { _esCte = value; }
        }

        public static string IDs
        {
            get { return _ids; }
            set { _ids = value; }
        }

        public static string Cad
        {
            get { return _cad; }
            set { _cad = value; }
        }

        public static int Opt
        {
            get { return _opt; }
            set { _opt = value; }
        }

        /// <summary>
        /// Message passes these values to Notificaciones as float durations: 3 for OK, 10 for Info
        /// and unknown types, 120 for Fallo.
        /// </summary>
        public enum DuracionMensaje
        {
            Larga = 120,
            Mediana = 10,
            Corta = 3
        };
        public enum Tipo
        {
            OK = 1,
            Info = 2,
            Fallo = 3
        };

        public static object GetKey(string nombre, string llave)
        {
            // Registry.GetValue needs a full key path, so the HKEY_CURRENT_USER root name is
            // prefixed; with the null default it gives null when either the key or the value is
            // missing.
            return Registry.GetValue(Registry.CurrentUser.Name + "\\" + nombre, llave, null);
        }

        //guarda un valor en el registro
        public static void SetKey(string nombre, string llave, string valor)
        {
            // SetValue creates the key when it is missing and stores valor as a string value.
            Registry.SetValue(Registry.CurrentUser.Name + "\\" + nombre, llave, valor);
        }

        public void Message(int tipo, string mensaje, int duracion)
        {
            try
            {
                switch (tipo)
                {
                    case (int)Tipo.OK:
                        Notificaciones.Exito(mensaje, (float)DuracionMensaje.Corta);
                        break;
                    case (int)Tipo.Info:
                        Notificaciones.Advertencia(mensaje, (float)DuracionMensaje.Mediana);
                        break;
                    case (int)Tipo.Fallo:
                        Notificaciones.Error(mensaje, (float)DuracionMensaje.Larga);
                        break;
                    // Any tipo other than 1, 2 or 3 shows an information notice with the medium
                    // duration.
                    default:
                        Notificaciones.Informacion(mensaje, (float)DuracionMensaje.Mediana);
                        break;
                }
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
        }

        public int Question(string titulo, string mensaje, string buttons)
        {
            int r = 0;
            try
            {
                // Options are split on '|', so "Sí|No" offers two buttons, and picking the second
                // returns 2. A null buttons string gives a single "Aceptar".
                string[] opciones = (buttons ?? "Aceptar").Split('|');
                r = frmQuestion.Preguntar(titulo, mensaje, opciones) + 1; // compatibilidad: 1 = primera opción
                Opt = r;
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
            return r;
        }

        public void Copiar(DataGridView fg)
        {
            // Selects every cell so the copy covers the whole grid; the selection is then cleared,
            // so the user's earlier selection is lost.
            fg.SelectAll();
            Copy(fg);
            fg.ClearSelection();
        }

        public void CopiarSelect(DataGridView fg)
        {
            Copy(fg);
        }

        public void Copy(DataGridView _dgv)
        {
            // Header text is always included, so pasted data starts with a header row;
            // GetClipboardContent gives null when nothing is selected, and the clipboard is then
            // left as it was.
            _dgv.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            DataObject dataObj = _dgv.GetClipboardContent();
            if (dataObj != null) Clipboard.SetDataObject(dataObj);
        }

        public static double ANum(object Val)
        {
            double numero = 0;
            if (Val == null)
                return 0;
            // Parses with the current culture; null or text that does not parse gives 0.
            double.TryParse(Val.ToString(), out numero);
            return numero;
        }

        public static string Encriptar(string Cadena)
        {
            string Resultado = string.Empty;
            try
            {
                // Takes the UTF-16 bytes of the text and writes them as Base64; DesEncriptar
                // reverses this. Null input throws here, shows a MessageBox and returns an empty
                // string.
                Resultado = Convert.ToBase64String(Encoding.Unicode.GetBytes(Cadena));
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
            return Resultado;
        }

        public static string DesEncriptar(string Cadena)
        {
            string Resultado = "";
            try
            {
                // Text that is not valid Base64 shows the error and returns an empty string.
                byte[] encodedDataAsBytes = Convert.FromBase64String(Cadena);
                Resultado = Encoding.Unicode.GetString(encodedDataAsBytes);
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
            return Resultado;
        }

        public static string Sql(object Val)
        {
            // Doubles each single quote for use inside a quoted SQL literal, so d'a becomes d''a;
            // null becomes an empty string.
            return ACad(Val).Replace("'", "''");
        }

        public static string ACad(object Val)
        {
            string cadena;
            if (Val == null)
                cadena = "";
            else
                cadena = Val.ToString();
            return cadena;
        }
    }
}
