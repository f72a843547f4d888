using System;
using System.Linq;
using System.Windows.Forms;

namespace DataAccessTemplate.WinForms
{
    /// <summary>
    /// Extensiones para dimensionar las columnas de un DataGridView.
    /// </summary>
    public static class GridColumnas
    {
        /// <summary>
        /// Reparte el ancho del grid entre las columnas indicadas según su peso,
        /// con un ancho mínimo para cada una.
        /// </summary>
        public static void ColumnasEnPorcentaje(this DataGridView grid, params (string Nombre, float Peso, int AnchoMin)[] columnas)
        {
            // A null grid is an error, but a null column list is a no-op.
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            if (columnas == null)
                return;

            // Weights only take effect in Fill mode, so the whole grid is switched to it.
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            foreach (var (nombre, peso, anchoMin) in columnas)
            {
                // Unknown column names are skipped silently.
                if (!grid.Columns.Contains(nombre))
                    continue;

                var columna = grid.Columns[nombre];
                columna.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                // A minimum below 2 is raised to 2.
                columna.MinimumWidth = Math.Max(2, anchoMin);
                // FillWeight is a relative share: weights 3 and 1 split the free width 75% and
                // 25%, subject to each minimum. Weights below 1 are raised to 1.
                columna.FillWeight = Math.Max(1f, peso);
            }
        }

        /// <summary>
        /// Fija el ancho de una columna y la saca del reparto proporcional;
        /// opcionalmente permite que el usuario la redimensione.
        /// </summary>
        public static void ColumnaFija(this DataGridView grid, string nombre, int ancho, bool redimensionable = false)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            if (!grid.Columns.Contains(nombre))
                return;

            var columna = grid.Columns[nombre];
            // Mode None removes the column from the proportional fill so Width sticks.
            columna.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

            // Si el modo llena/proporcional ya registró otro mínimo, este se reduce para 
            // que el ancho fijo no quede bloqueado por ese piso.
            columna.MinimumWidth = Math.Min(columna.MinimumWidth, Math.Max(2, ancho));

            // The width is set after lowering the minimum, otherwise a larger old minimum would
            // override it.
            columna.Width = ancho;
            columna.Resizable = redimensionable ? DataGridViewTriState.True : DataGridViewTriState.False;
        }
    }
}
