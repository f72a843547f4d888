namespace SistemaDescargaMasiva
{
    partial class DescargasXML
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DescargasXML));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.cmdCerrar = new System.Windows.Forms.Button();
            this.cmdMinimizar = new System.Windows.Forms.Button();
            this.lblPerfilSeleccionado = new System.Windows.Forms.Label();
            this.lblRFC = new System.Windows.Forms.Label();
            this.btnRepDescargas = new System.Windows.Forms.Button();
            this.btnPerfiles = new System.Windows.Forms.Button();
            this.btnNuevaFormula = new System.Windows.Forms.Button();
            this.lblInfoLic = new System.Windows.Forms.Label();
            this.lblVigencia = new System.Windows.Forms.Label();
            this.btnConfiguracion = new System.Windows.Forms.Button();
            this.btnActivarSW = new System.Windows.Forms.Button();
            this.pbIcono = new System.Windows.Forms.PictureBox();
            this.lblMonitor = new System.Windows.Forms.Label();
            this.pnlMenu = new System.Windows.Forms.Panel();
            this.btnBuscar = new System.Windows.Forms.Button();
            this.btnView = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbIcono)).BeginInit();
            this.pnlMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdCerrar
            // 
            this.cmdCerrar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCerrar.BackColor = System.Drawing.Color.Maroon;
            this.cmdCerrar.FlatAppearance.BorderSize = 0;
            this.cmdCerrar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdCerrar.Font = new System.Drawing.Font("Webdings", 18F);
            this.cmdCerrar.ForeColor = System.Drawing.Color.White;
            this.cmdCerrar.Location = new System.Drawing.Point(1410, 0);
            this.cmdCerrar.Name = "cmdCerrar";
            this.cmdCerrar.Size = new System.Drawing.Size(30, 30);
            this.cmdCerrar.TabIndex = 35;
            this.cmdCerrar.Text = "r";
            this.cmdCerrar.UseVisualStyleBackColor = false;
            this.cmdCerrar.Click += new System.EventHandler(this.cmdCerrar_Click);
            // 
            // cmdMinimizar
            // 
            this.cmdMinimizar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdMinimizar.BackColor = System.Drawing.Color.FromArgb(75, 121, 172);
            this.cmdMinimizar.FlatAppearance.BorderSize = 0;
            this.cmdMinimizar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdMinimizar.Font = new System.Drawing.Font("Webdings", 18F, System.Drawing.FontStyle.Bold);
            this.cmdMinimizar.ForeColor = System.Drawing.Color.White;
            this.cmdMinimizar.Location = new System.Drawing.Point(1379, 0);
            this.cmdMinimizar.Name = "cmdMinimizar";
            this.cmdMinimizar.Size = new System.Drawing.Size(30, 30);
            this.cmdMinimizar.TabIndex = 34;
            this.cmdMinimizar.Text = "0";
            this.cmdMinimizar.UseVisualStyleBackColor = false;
            this.cmdMinimizar.Click += new System.EventHandler(this.cmdMinimizar_Click);
            // 
            // lblPerfilSeleccionado
            // 
            this.lblPerfilSeleccionado.BackColor = System.Drawing.Color.FromArgb(39, 57, 83);
            this.lblPerfilSeleccionado.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblPerfilSeleccionado.ForeColor = System.Drawing.SystemColors.Control;
            this.lblPerfilSeleccionado.Location = new System.Drawing.Point(130, 0);
            this.lblPerfilSeleccionado.Margin = new System.Windows.Forms.Padding(0);
            this.lblPerfilSeleccionado.Name = "lblPerfilSeleccionado";
            this.lblPerfilSeleccionado.Size = new System.Drawing.Size(150, 30);
            this.lblPerfilSeleccionado.TabIndex = 40;
            this.lblPerfilSeleccionado.Text = "Select. Perfil";
            this.lblPerfilSeleccionado.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblRFC
            // 
            this.lblRFC.BackColor = System.Drawing.Color.FromArgb(39, 57, 83);
            this.lblRFC.Cursor = System.Windows.Forms.Cursors.No;
            this.lblRFC.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblRFC.ForeColor = System.Drawing.Color.Tan;
            this.lblRFC.Location = new System.Drawing.Point(290, 0);
            this.lblRFC.Margin = new System.Windows.Forms.Padding(0);
            this.lblRFC.Name = "lblRFC";
            this.lblRFC.Size = new System.Drawing.Size(150, 30);
            this.lblRFC.TabIndex = 48;
            this.lblRFC.Text = "---------------------------";
            this.lblRFC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRepDescargas
            // 
            this.btnRepDescargas.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRepDescargas.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnRepDescargas.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnRepDescargas.FlatAppearance.BorderSize = 0;
            this.btnRepDescargas.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRepDescargas.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnRepDescargas.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnRepDescargas.Location = new System.Drawing.Point(1009, 0);
            this.btnRepDescargas.Name = "btnRepDescargas";
            this.btnRepDescargas.Size = new System.Drawing.Size(130, 30);
            this.btnRepDescargas.TabIndex = 54;
            this.btnRepDescargas.Text = "DESCARGAR SAT";
            this.btnRepDescargas.UseVisualStyleBackColor = false;
            this.btnRepDescargas.Click += new System.EventHandler(this.btnRepDescargas_Click);
            // 
            // btnPerfiles
            // 
            this.btnPerfiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPerfiles.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnPerfiles.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPerfiles.FlatAppearance.BorderSize = 0;
            this.btnPerfiles.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPerfiles.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnPerfiles.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnPerfiles.Location = new System.Drawing.Point(1171, 0);
            this.btnPerfiles.Name = "btnPerfiles";
            this.btnPerfiles.Size = new System.Drawing.Size(85, 30);
            this.btnPerfiles.TabIndex = 36;
            this.btnPerfiles.Text = "PERFILES";
            this.btnPerfiles.UseVisualStyleBackColor = false;
            this.btnPerfiles.Click += new System.EventHandler(this.btnPerfiles_Click);
            // 
            // btnNuevaFormula
            // 
            this.btnNuevaFormula.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNuevaFormula.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnNuevaFormula.FlatAppearance.BorderSize = 0;
            this.btnNuevaFormula.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNuevaFormula.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnNuevaFormula.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnNuevaFormula.Location = new System.Drawing.Point(1288, 0);
            this.btnNuevaFormula.Name = "btnNuevaFormula";
            this.btnNuevaFormula.Size = new System.Drawing.Size(90, 30);
            this.btnNuevaFormula.TabIndex = 58;
            this.btnNuevaFormula.Text = "CONTACTO";
            this.btnNuevaFormula.UseVisualStyleBackColor = false;
            this.btnNuevaFormula.Click += new System.EventHandler(this.cmdAcercade_Click);
            // 
            // lblInfoLic
            // 
            this.lblInfoLic.BackColor = System.Drawing.Color.FromArgb(39, 57, 83);
            this.lblInfoLic.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblInfoLic.ForeColor = System.Drawing.Color.White;
            this.lblInfoLic.Location = new System.Drawing.Point(580, 0);
            this.lblInfoLic.Name = "lblInfoLic";
            this.lblInfoLic.Size = new System.Drawing.Size(200, 30);
            this.lblInfoLic.TabIndex = 60;
            this.lblInfoLic.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblInfoLic.Click += new System.EventHandler(this.lblInfoLic_Click);
            // 
            // lblVigencia
            // 
            this.lblVigencia.BackColor = System.Drawing.Color.FromArgb(39, 57, 83);
            this.lblVigencia.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblVigencia.ForeColor = System.Drawing.Color.White;
            this.lblVigencia.Location = new System.Drawing.Point(490, 0);
            this.lblVigencia.Name = "lblVigencia";
            this.lblVigencia.Size = new System.Drawing.Size(80, 30);
            this.lblVigencia.TabIndex = 62;
            this.lblVigencia.Text = "Vigencia: ";
            this.lblVigencia.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnConfiguracion
            // 
            this.btnConfiguracion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConfiguracion.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnConfiguracion.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnConfiguracion.BackgroundImage")));
            this.btnConfiguracion.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnConfiguracion.FlatAppearance.BorderSize = 0;
            this.btnConfiguracion.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnConfiguracion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConfiguracion.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnConfiguracion.Location = new System.Drawing.Point(1257, 0);
            this.btnConfiguracion.Name = "btnConfiguracion";
            this.btnConfiguracion.Size = new System.Drawing.Size(30, 30);
            this.btnConfiguracion.TabIndex = 52;
            this.btnConfiguracion.UseVisualStyleBackColor = false;
            this.btnConfiguracion.Click += new System.EventHandler(this.btnConfiguracion_Click);
            // 
            // btnActivarSW
            // 
            this.btnActivarSW.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnActivarSW.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnActivarSW.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnActivarSW.BackgroundImage")));
            this.btnActivarSW.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnActivarSW.FlatAppearance.BorderSize = 0;
            this.btnActivarSW.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnActivarSW.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnActivarSW.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnActivarSW.Location = new System.Drawing.Point(1140, 0);
            this.btnActivarSW.Name = "btnActivarSW";
            this.btnActivarSW.Size = new System.Drawing.Size(30, 30);
            this.btnActivarSW.TabIndex = 50;
            this.btnActivarSW.UseVisualStyleBackColor = false;
            this.btnActivarSW.Click += new System.EventHandler(this.btnActivarSW_Click);
            // 
            // pbIcono
            // 
            this.pbIcono.BackColor = System.Drawing.Color.Black;
            this.pbIcono.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbIcono.BackgroundImage")));
            this.pbIcono.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbIcono.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbIcono.ErrorImage = ((System.Drawing.Image)(resources.GetObject("pbIcono.ErrorImage")));
            this.pbIcono.Location = new System.Drawing.Point(0, 0);
            this.pbIcono.Name = "pbIcono";
            this.pbIcono.Size = new System.Drawing.Size(120, 30);
            this.pbIcono.TabIndex = 28;
            this.pbIcono.TabStop = false;
            // 
            // lblMonitor
            // 
            this.lblMonitor.BackColor = System.Drawing.Color.FromArgb(39, 57, 83);
            this.lblMonitor.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMonitor.ForeColor = System.Drawing.Color.White;
            this.lblMonitor.Location = new System.Drawing.Point(790, 0);
            this.lblMonitor.Name = "lblMonitor";
            this.lblMonitor.Size = new System.Drawing.Size(75, 30);
            this.lblMonitor.TabIndex = 68;
            this.lblMonitor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlMenu
            // 
            this.pnlMenu.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMenu.BackColor = System.Drawing.Color.FromArgb(39, 57, 83);
            this.pnlMenu.Controls.Add(this.btnBuscar);
            this.pnlMenu.Controls.Add(this.btnView);
            this.pnlMenu.Controls.Add(this.lblRFC);
            this.pnlMenu.Controls.Add(this.lblVigencia);
            this.pnlMenu.Controls.Add(this.cmdCerrar);
            this.pnlMenu.Controls.Add(this.lblInfoLic);
            this.pnlMenu.Controls.Add(this.lblMonitor);
            this.pnlMenu.Controls.Add(this.lblPerfilSeleccionado);
            this.pnlMenu.Controls.Add(this.cmdMinimizar);
            this.pnlMenu.Controls.Add(this.pbIcono);
            this.pnlMenu.Controls.Add(this.btnNuevaFormula);
            this.pnlMenu.Controls.Add(this.btnConfiguracion);
            this.pnlMenu.Controls.Add(this.btnRepDescargas);
            this.pnlMenu.Controls.Add(this.btnPerfiles);
            this.pnlMenu.Controls.Add(this.btnActivarSW);
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Size = new System.Drawing.Size(1440, 30);
            this.pnlMenu.TabIndex = 70;
            // 
            // btnBuscar
            // 
            this.btnBuscar.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnBuscar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBuscar.FlatAppearance.BorderSize = 0;
            this.btnBuscar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBuscar.Font = new System.Drawing.Font("Webdings", 9F, System.Drawing.FontStyle.Bold);
            this.btnBuscar.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnBuscar.Location = new System.Drawing.Point(450, 0);
            this.btnBuscar.Name = "btnBuscar";
            this.btnBuscar.Size = new System.Drawing.Size(30, 30);
            this.btnBuscar.TabIndex = 70;
            this.btnBuscar.Text = "6";
            this.btnBuscar.UseVisualStyleBackColor = false;
            this.btnBuscar.Click += new System.EventHandler(this.btnBuscar_Click);
            // 
            // btnView
            // 
            this.btnView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnView.BackColor = System.Drawing.Color.FromArgb(42, 66, 98);
            this.btnView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnView.FlatAppearance.BorderSize = 0;
            this.btnView.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnView.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btnView.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.btnView.Location = new System.Drawing.Point(878, 0);
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(130, 30);
            this.btnView.TabIndex = 69;
            this.btnView.Text = "VISUALIZADOR";
            this.btnView.UseVisualStyleBackColor = false;
            this.btnView.Click += new System.EventHandler(this.btnView_Click);
            // 
            // DescargasXML
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(244, 246, 251);
            this.ClientSize = new System.Drawing.Size(1440, 750);
            this.Controls.Add(this.pnlMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Name = "DescargasXML";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Descargas XML";
            this.Load += new System.EventHandler(this.Main_Load);
            this.Shown += new System.EventHandler(this.DescargasXML_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pbIcono)).EndInit();
            this.pnlMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button cmdCerrar;
        private System.Windows.Forms.Button cmdMinimizar;
        private System.Windows.Forms.PictureBox pbIcono;
        private System.Windows.Forms.Label lblPerfilSeleccionado;
        private System.Windows.Forms.Button btnPerfiles;
        private System.Windows.Forms.Label lblRFC;
        private System.Windows.Forms.Button btnActivarSW;
        private System.Windows.Forms.Button btnConfiguracion;
        private System.Windows.Forms.Button btnRepDescargas;
        private System.Windows.Forms.Button btnNuevaFormula;
        private System.Windows.Forms.Label lblInfoLic;
        private System.Windows.Forms.Label lblVigencia;
        private System.Windows.Forms.Label lblMonitor;
        private System.Windows.Forms.Panel pnlMenu;
        private System.Windows.Forms.Button btnView;
        private System.Windows.Forms.Button btnBuscar;
    }
}
