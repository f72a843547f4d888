using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// Crea las fuentes de la plantilla y reemplaza la tipografía de los
    /// formularios al arrancar el programa.
    /// </summary>
    public static class Fuentes
    {
        /// <summary>Nombre de la familia tipográfica de la plantilla.</summary>
        public const string NombreRobotoCondensed = "Roboto Condensed";

        /// <summary>
        /// Names accepted as Roboto Condensed when checking a control's declared font; comparison
        /// ignores case.
        /// </summary>
        private static readonly string[] _alias =
        {
            NombreRobotoCondensed,
            "Roboto Cn"
        };

        /// <summary>
        /// Suffixes of embedded manifest resources; each is matched with EndsWith, so the namespace
        /// prefix of the resource name does not matter.
        /// </summary>
        private static readonly string[] _recursos =
        {
            "RobotoCondensed-Regular.ttf",
            "RobotoCondensed-Bold.ttf"
        };

        private static readonly object _lock = new object();
        /// <summary>
        /// Kept in a static field so the collection, and with it the family, stays alive for the
        /// life of the process.
        /// </summary>
        private static PrivateFontCollection _coleccion;
        private static FontFamily _familia;
        /// <summary>
        /// Set once and never cleared, so a failed load is not retried; callers then see a null
        /// family.
        /// </summary>
        private static bool _cargada;

        /// <summary>
        /// Memoria no gestionada que mantiene vivo el archivo tipográfico
        /// dentro del proceso mientras sea usado
        /// </summary>
        private static readonly List<IntPtr> _memoria = new List<IntPtr>();

        /// <summary>Familia cargada, o null si no se pudo cargar.</summary>
        public static FontFamily FamiliaRobotoCondensed
        {
            get
            {
                // Loads on first access; returns null if no embedded font could be registered.
                Cargar();
                return _familia;
            }
        }

        /// <summary>Crea cualquier tamaño o estilo sobre Roboto Condensed.</summary>
        public static Font RobotoCondensed(float tamano, FontStyle estilo = FontStyle.Regular)
        {
            Cargar();
            // Without the embedded family the font falls back to Segoe UI with the style
            // unchanged.
            if (_familia == null)
                return new Font("Segoe UI", tamano, estilo);

            return new Font(_familia, tamano, EstiloDisponible(estilo));
        }

        /// <summary>
        /// Aplica como tipografía principal de un formulario a la familia que se carga del proyecto. Se toman todos los controles que estén
        /// dentro del contenedor(Grids, menus,toolstrip, etc)
        /// </summary>
        public static void Aplicar(Control raiz)
        {
            // A null root is ignored rather than rejected.
            if (raiz == null)
                return;

            Cargar();
            // Nothing is replaced when the font failed to load, so controls keep whatever font
            // they declared.
            if (_familia == null)
                return;

            AplicarControl(raiz);
        }

        // Carga del archivo

        /// <summary>Registra ambos pesos.</summary>
        private static void Cargar()
        {
            // Carga estandarizada
            if (_cargada)
                return;

            // Double-checked lock: the outer test avoids locking after the first load, the inner
            // one stops two threads loading twice.
            lock (_lock)
            {
                if (_cargada)
                    return;

                try
                {
                    var ensamblado = typeof(Fuentes).Assembly;
                    var colección = new PrivateFontCollection();

                    foreach (string archivo in _recursos)
                    {
                        string recurso = null;
                        // Busca el recurso incrustado en este ensamblado.
                        foreach (string nombre in ensamblado.GetManifestResourceNames())
                        {
                            // The first resource whose name ends with the file name wins.
                            if (nombre.EndsWith(archivo, StringComparison.OrdinalIgnoreCase))
                            {
                                recurso = nombre;
                                break;
                            }
                        }
                        // A missing resource is skipped, so one weight can load without the other.
                        if (recurso == null)
                            continue;

                        byte[] datos;
                        using (var flujo = ensamblado.GetManifestResourceStream(recurso))
                        using (var mem = new MemoryStream())
                        {
                            flujo.CopyTo(mem);
                            datos = mem.ToArray();
                        }

                        // The font bytes are copied to unmanaged memory that is never freed;
                        // AddMemoryFont needs the memory to stay valid while the family is in use.
                        IntPtr puntero = Marshal.AllocCoTaskMem(datos.Length);
                        Marshal.Copy(datos, 0, puntero, datos.Length);
                        // The pointer is kept in a static list so the allocation stays referenced.
                        _memoria.Add(puntero);

                        colección.AddMemoryFont(puntero, datos.Length);

                        uint cargadas = 0;
                        // Also registered with GDI so controls that draw through GDI text
                        // rendering can find the family; the count of fonts added is ignored.
                        AddFontMemResourceEx(puntero, (uint)datos.Length, IntPtr.Zero, ref cargadas);
                    }

                    // If neither resource was found, the collection is empty and the family stays
                    // null.
                    if (colección.Families.Length > 0)
                    {
                        _coleccion = colección;
                        // Both files belong to one family, so the first family covers both
                        // weights.
                        _familia = colección.Families[0];
                    }
                }
                catch
                {
                    // Any failure while reading or registering leaves the template without the
                    // embedded font.
                    _familia = null;
                }
                // Marked loaded only once the family is set, so the unlocked test never sees a
                // load still in progress; a failure above still counts as the one attempt.
                _cargada = true;
            }
        }

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        // Reemplazar la fuente en los controles Windows ya creados 
        /// <summary>
        /// Se recorre todo el contenedor de controles de Windows
        /// Si el control declara Roboto Condensed pero no usa la familia cargada, se reemplaza por esta.
        /// 
        /// ToolStrip: Sus elementos cada uno tienen su propia Font, no esta incluido en el barrido de Controles. Se busca los ToolStrip reemplazando
        /// su letra.
        /// 
        /// DataGridView: similar al ToolStrip recorre sus estilos y los de cada columna y sustituye la letra
        /// </summary>
        private static void AplicarControl(Control c)
        {
            // Null means the font did not need replacing, so the control keeps its current Font
            // object.
            Font nueva = Convertir(c.Font);
            if (nueva != null)
                c.Font = nueva;

            if (c is DataGridView grid)
            {
                // Grid cell styles carry their own Font and are not reached through the Controls
                // walk.
                Convertir(grid.DefaultCellStyle);
                Convertir(grid.ColumnHeadersDefaultCellStyle);
                Convertir(grid.RowHeadersDefaultCellStyle);
                Convertir(grid.RowsDefaultCellStyle);
                Convertir(grid.AlternatingRowsDefaultCellStyle);

                foreach (DataGridViewColumn columna in grid.Columns)
                {
                    // HasDefaultCellStyle avoids reading DefaultCellStyle, which would create an
                    // empty style on every column.
                    if (columna.HasDefaultCellStyle)
                        Convertir(columna.DefaultCellStyle);
                }
            }
            else if (c is ToolStrip barra)
            {
                // Toolstrip items are not Controls, so they are walked separately.
                foreach (ToolStripItem item in barra.Items)
                    AplicarItem(item);
            }

            // Recurses depth-first through every nested child.
            foreach (Control hijo in c.Controls)
                AplicarControl(hijo);
        }

        // El ToolStrip tiene su propia letra por item, no se incluye en la colección de Controls
        private static void AplicarItem(ToolStripItem item)
        {
            // Actualiza el texto del item
            Font nueva = Convertir(item.Font);
            if (nueva != null)
                item.Font = nueva;

            // por si hay un dropdown buscarlos tambien en ellos
            if (item is ToolStripDropDownItem submenu)
            {
                // Recurses into submenus of any depth.
                foreach (ToolStripItem interno in submenu.DropDownItems)
                    AplicarItem(interno);
            }
        }

        private static void Convertir(DataGridViewCellStyle estilo)
        {
            // A null style is skipped.
            if (estilo == null)
                return;

            Font nueva = Convertir(estilo.Font);
            // Cell styles with no font of their own have a null Font and are left alone.
            if (nueva != null)
                estilo.Font = nueva;
        }

        /// <summary>
        /// Devuelve la misma fuente sobre la familia cargada cuando fue declarada como Roboto Condensed
        /// pero no usa esa familia; null si no hay que cambiarla.
        /// </summary>
        private static Font Convertir(Font f)
        {
            if (f == null || _familia == null)
                return null;

            // Already on the loaded family: returns null so the same font is not recreated on
            // every call.
            if (f.FontFamily.Equals(_familia))
                return null;

            // OriginalFontName keeps the requested name when the system substituted another
            // family, so a font designed as Roboto Condensed is still recognised.
            string nombre = f.OriginalFontName ?? f.Name;
            if (!EsRoboto(nombre) && !EsRoboto(f.Name))
                return null;

            // Keeps size, unit, charset and vertical flag; only the family, and the style if
            // unavailable, change.
            return new Font(_familia, f.Size, EstiloDisponible(f.Style), f.Unit, f.GdiCharSet, f.GdiVerticalFont);
        }

        private static bool EsRoboto(string nombre)
        {
            if (string.IsNullOrEmpty(nombre))
                return false;

            foreach (string alias in _alias)
            {
                if (string.Equals(nombre, alias, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Busca el estilo más cercano que la familia cargada tenga disponible.
        /// </summary>
        private static FontStyle EstiloDisponible(FontStyle estilo)
        {
            // The family is assumed loaded; callers check _familia for null first.
            if (_familia.IsStyleAvailable(estilo))
                return estilo;

            // Drops italic first, because only regular and bold are embedded. Example: Bold |
            // Italic becomes Bold.
            FontStyle sintetico = estilo & ~FontStyle.Italic;
            if (_familia.IsStyleAvailable(sintetico))
                return sintetico;

            // Last resort: bold if requested and available, otherwise regular; underline and
            // strikeout are lost here.
            return (estilo & FontStyle.Bold) != 0 && _familia.IsStyleAvailable(FontStyle.Bold)
                ? FontStyle.Bold
                : FontStyle.Regular;
        }
    }
}
