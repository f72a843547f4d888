namespace SistemaDescargaMasiva
{
    partial class frmAbout
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Button cmdCerrar;
        private System.Windows.Forms.Label lblSubtitulo;
        private System.Windows.Forms.Label lblProducto;
        private System.Windows.Forms.Label lblVersionTitulo;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblCompilacion;
        private System.Windows.Forms.Label lblSerialTitulo;
        private System.Windows.Forms.Label lblSerial;
        private System.Windows.Forms.Label lblEquipoTitulo;
        private System.Windows.Forms.Label lblEquipo;
        private System.Windows.Forms.Button cmdCopiar;
        private System.Windows.Forms.Label lnSeparador;
        private System.Windows.Forms.Label lblSoporte;
        private System.Windows.Forms.Label lblTelTitulo;
        private System.Windows.Forms.Label lblTel;
        private System.Windows.Forms.Label lblCorreoTitulo;
        private System.Windows.Forms.LinkLabel linkCorreo;
        private System.Windows.Forms.Label lblWebTitulo;
        private System.Windows.Forms.LinkLabel linkPag;
        private System.Windows.Forms.Label lblLegal;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.Label lblFooter;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAbout));
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.cmdCerrar = new System.Windows.Forms.Button();
            this.lblSubtitulo = new System.Windows.Forms.Label();
            this.lblProducto = new System.Windows.Forms.Label();
            this.lblVersionTitulo = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblCompilacion = new System.Windows.Forms.Label();
            this.lblSerialTitulo = new System.Windows.Forms.Label();
            this.lblSerial = new System.Windows.Forms.Label();
            this.lblEquipoTitulo = new System.Windows.Forms.Label();
            this.lblEquipo = new System.Windows.Forms.Label();
            this.cmdCopiar = new System.Windows.Forms.Button();
            this.lnSeparador = new System.Windows.Forms.Label();
            this.lblSoporte = new System.Windows.Forms.Label();
            this.lblTelTitulo = new System.Windows.Forms.Label();
            this.lblTel = new System.Windows.Forms.Label();
            this.lblCorreoTitulo = new System.Windows.Forms.Label();
            this.linkCorreo = new System.Windows.Forms.LinkLabel();
            this.lblWebTitulo = new System.Windows.Forms.Label();
            this.linkPag = new System.Windows.Forms.LinkLabel();
            this.lblLegal = new System.Windows.Forms.Label();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.lblFooter = new System.Windows.Forms.Label();
            this.pnlHeader.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(66)))), ((int)(((byte)(98)))));
            this.pnlHeader.Controls.Add(this.cmdCerrar);
            this.pnlHeader.Controls.Add(this.lblSubtitulo);
            this.pnlHeader.Controls.Add(this.lblProducto);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(380, 70);
            this.pnlHeader.TabIndex = 0;
            this.pnlHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmAbout_MouseDown);
            // 
            // cmdCerrar
            // 
            this.cmdCerrar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCerrar.BackColor = System.Drawing.Color.Maroon;
            this.cmdCerrar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmdCerrar.FlatAppearance.BorderSize = 0;
            this.cmdCerrar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdCerrar.Font = new System.Drawing.Font("Webdings", 14F);
            this.cmdCerrar.ForeColor = System.Drawing.Color.White;
            this.cmdCerrar.Location = new System.Drawing.Point(350, 0);
            this.cmdCerrar.Name = "cmdCerrar";
            this.cmdCerrar.Size = new System.Drawing.Size(30, 30);
            this.cmdCerrar.TabIndex = 3;
            this.cmdCerrar.Text = "r";
            this.cmdCerrar.UseVisualStyleBackColor = false;
            this.cmdCerrar.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblSubtitulo
            // 
            this.lblSubtitulo.AutoSize = true;
            this.lblSubtitulo.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblSubtitulo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(190)))), ((int)(((byte)(205)))), ((int)(((byte)(225)))));
            this.lblSubtitulo.Location = new System.Drawing.Point(18, 44);
            this.lblSubtitulo.Name = "lblSubtitulo";
            this.lblSubtitulo.Size = new System.Drawing.Size(178, 15);
            this.lblSubtitulo.TabIndex = 1;
            this.lblSubtitulo.Text = "Descarga masiva de CFDI del SAT";
            this.lblSubtitulo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmAbout_MouseDown);
            // 
            // lblProducto
            // 
            this.lblProducto.AutoSize = true;
            this.lblProducto.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
            this.lblProducto.ForeColor = System.Drawing.Color.White;
            this.lblProducto.Location = new System.Drawing.Point(14, 8);
            this.lblProducto.Name = "lblProducto";
            this.lblProducto.Size = new System.Drawing.Size(139, 32);
            this.lblProducto.TabIndex = 0;
            this.lblProducto.Text = "ImportaXML";
            this.lblProducto.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmAbout_MouseDown);
            // 
            // lblVersionTitulo
            // 
            this.lblVersionTitulo.AutoSize = true;
            this.lblVersionTitulo.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblVersionTitulo.ForeColor = System.Drawing.Color.Gray;
            this.lblVersionTitulo.Location = new System.Drawing.Point(20, 86);
            this.lblVersionTitulo.Name = "lblVersionTitulo";
            this.lblVersionTitulo.Size = new System.Drawing.Size(55, 13);
            this.lblVersionTitulo.TabIndex = 1;
            this.lblVersionTitulo.Text = "VERSIÓN";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Segoe UI", 26F, System.Drawing.FontStyle.Bold);
            this.lblVersion.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(66)))), ((int)(((byte)(98)))));
            this.lblVersion.Location = new System.Drawing.Point(14, 100);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(122, 47);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "0.0.0.0";
            // 
            // lblCompilacion
            // 
            this.lblCompilacion.AutoSize = true;
            this.lblCompilacion.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblCompilacion.ForeColor = System.Drawing.Color.Gray;
            this.lblCompilacion.Location = new System.Drawing.Point(21, 148);
            this.lblCompilacion.Name = "lblCompilacion";
            this.lblCompilacion.Size = new System.Drawing.Size(80, 13);
            this.lblCompilacion.TabIndex = 3;
            this.lblCompilacion.Text = "Compilada el";
            // 
            // lblSerialTitulo
            // 
            this.lblSerialTitulo.AutoSize = true;
            this.lblSerialTitulo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblSerialTitulo.ForeColor = System.Drawing.Color.Gray;
            this.lblSerialTitulo.Location = new System.Drawing.Point(21, 176);
            this.lblSerialTitulo.Name = "lblSerialTitulo";
            this.lblSerialTitulo.Size = new System.Drawing.Size(36, 13);
            this.lblSerialTitulo.TabIndex = 4;
            this.lblSerialTitulo.Text = "Serial:";
            // 
            // lblSerial
            // 
            this.lblSerial.AutoSize = true;
            this.lblSerial.Font = new System.Drawing.Font("Consolas", 9F);
            this.lblSerial.Location = new System.Drawing.Point(80, 175);
            this.lblSerial.Name = "lblSerial";
            this.lblSerial.Size = new System.Drawing.Size(14, 14);
            this.lblSerial.TabIndex = 5;
            this.lblSerial.Text = "-";
            // 
            // lblEquipoTitulo
            // 
            this.lblEquipoTitulo.AutoSize = true;
            this.lblEquipoTitulo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblEquipoTitulo.ForeColor = System.Drawing.Color.Gray;
            this.lblEquipoTitulo.Location = new System.Drawing.Point(21, 196);
            this.lblEquipoTitulo.Name = "lblEquipoTitulo";
            this.lblEquipoTitulo.Size = new System.Drawing.Size(43, 13);
            this.lblEquipoTitulo.TabIndex = 6;
            this.lblEquipoTitulo.Text = "Equipo:";
            // 
            // lblEquipo
            // 
            this.lblEquipo.AutoSize = true;
            this.lblEquipo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblEquipo.Location = new System.Drawing.Point(80, 196);
            this.lblEquipo.Name = "lblEquipo";
            this.lblEquipo.Size = new System.Drawing.Size(10, 13);
            this.lblEquipo.TabIndex = 7;
            this.lblEquipo.Text = "-";
            // 
            // cmdCopiar
            // 
            this.cmdCopiar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(66)))), ((int)(((byte)(98)))));
            this.cmdCopiar.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmdCopiar.FlatAppearance.BorderSize = 0;
            this.cmdCopiar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdCopiar.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.cmdCopiar.ForeColor = System.Drawing.Color.White;
            this.cmdCopiar.Location = new System.Drawing.Point(230, 172);
            this.cmdCopiar.Name = "cmdCopiar";
            this.cmdCopiar.Size = new System.Drawing.Size(130, 40);
            this.cmdCopiar.TabIndex = 8;
            this.cmdCopiar.Text = "Copiar datos\r\npara soporte";
            this.cmdCopiar.UseVisualStyleBackColor = false;
            this.cmdCopiar.Click += new System.EventHandler(this.cmdCopiar_Click);
            // 
            // lnSeparador
            // 
            this.lnSeparador.BackColor = System.Drawing.Color.Gainsboro;
            this.lnSeparador.Location = new System.Drawing.Point(20, 226);
            this.lnSeparador.Name = "lnSeparador";
            this.lnSeparador.Size = new System.Drawing.Size(340, 1);
            this.lnSeparador.TabIndex = 9;
            // 
            // lblSoporte
            // 
            this.lblSoporte.AutoSize = true;
            this.lblSoporte.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblSoporte.ForeColor = System.Drawing.Color.Gray;
            this.lblSoporte.Location = new System.Drawing.Point(20, 238);
            this.lblSoporte.Name = "lblSoporte";
            this.lblSoporte.Size = new System.Drawing.Size(104, 13);
            this.lblSoporte.TabIndex = 10;
            this.lblSoporte.Text = "SOPORTE TÉCNICO";
            // 
            // lblTelTitulo
            // 
            this.lblTelTitulo.AutoSize = true;
            this.lblTelTitulo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblTelTitulo.ForeColor = System.Drawing.Color.Gray;
            this.lblTelTitulo.Location = new System.Drawing.Point(21, 262);
            this.lblTelTitulo.Name = "lblTelTitulo";
            this.lblTelTitulo.Size = new System.Drawing.Size(52, 13);
            this.lblTelTitulo.TabIndex = 11;
            this.lblTelTitulo.Text = "Teléfono:";
            // 
            // lblTel
            // 
            this.lblTel.AutoSize = true;
            this.lblTel.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblTel.Location = new System.Drawing.Point(80, 262);
            this.lblTel.Name = "lblTel";
            this.lblTel.Size = new System.Drawing.Size(82, 13);
            this.lblTel.TabIndex = 12;
            this.lblTel.Text = "(555) 010-0199";
            // 
            // lblCorreoTitulo
            // 
            this.lblCorreoTitulo.AutoSize = true;
            this.lblCorreoTitulo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblCorreoTitulo.ForeColor = System.Drawing.Color.Gray;
            this.lblCorreoTitulo.Location = new System.Drawing.Point(21, 282);
            this.lblCorreoTitulo.Name = "lblCorreoTitulo";
            this.lblCorreoTitulo.Size = new System.Drawing.Size(42, 13);
            this.lblCorreoTitulo.TabIndex = 13;
            this.lblCorreoTitulo.Text = "Correo:";
            // 
            // linkCorreo
            // 
            this.linkCorreo.AutoSize = true;
            this.linkCorreo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.linkCorreo.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(101)))), ((int)(((byte)(153)))));
            this.linkCorreo.Location = new System.Drawing.Point(80, 282);
            this.linkCorreo.Name = "linkCorreo";
            this.linkCorreo.Size = new System.Drawing.Size(157, 13);
            this.linkCorreo.TabIndex = 14;
            this.linkCorreo.TabStop = true;
            this.linkCorreo.Text = "contacto@soporte.example";
            this.linkCorreo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCorreo_LinkClicked);
            // 
            // lblWebTitulo
            // 
            this.lblWebTitulo.AutoSize = true;
            this.lblWebTitulo.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblWebTitulo.ForeColor = System.Drawing.Color.Gray;
            this.lblWebTitulo.Location = new System.Drawing.Point(21, 302);
            this.lblWebTitulo.Name = "lblWebTitulo";
            this.lblWebTitulo.Size = new System.Drawing.Size(32, 13);
            this.lblWebTitulo.TabIndex = 15;
            this.lblWebTitulo.Text = "Web:";
            // 
            // linkPag
            // 
            this.linkPag.AutoSize = true;
            this.linkPag.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.linkPag.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(101)))), ((int)(((byte)(153)))));
            this.linkPag.Location = new System.Drawing.Point(80, 302);
            this.linkPag.Name = "linkPag";
            this.linkPag.Size = new System.Drawing.Size(176, 13);
            this.linkPag.TabIndex = 16;
            this.linkPag.TabStop = true;
            this.linkPag.Text = "https://importaxml.soporte.example";
            this.linkPag.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkPag_LinkClicked);
            // 
            // lblLegal
            // 
            this.lblLegal.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.lblLegal.ForeColor = System.Drawing.Color.DarkGray;
            this.lblLegal.Location = new System.Drawing.Point(20, 332);
            this.lblLegal.Name = "lblLegal";
            this.lblLegal.Size = new System.Drawing.Size(340, 38);
            this.lblLegal.TabIndex = 17;
            this.lblLegal.Text = "Este programa está protegido por las leyes de derechos de autor y tratados intern" +
    "acionales. Su reproducción o distribución no autorizadas pueden dar lugar a resp" +
    "onsabilidades civiles y penales.";
            // 
            // pnlFooter
            // 
            this.pnlFooter.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlFooter.Controls.Add(this.lblFooter);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlFooter.Location = new System.Drawing.Point(0, 380);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(380, 34);
            this.pnlFooter.TabIndex = 18;
            // 
            // lblFooter
            // 
            this.lblFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblFooter.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Italic);
            this.lblFooter.ForeColor = System.Drawing.Color.DimGray;
            this.lblFooter.Location = new System.Drawing.Point(0, 0);
            this.lblFooter.Name = "lblFooter";
            this.lblFooter.Size = new System.Drawing.Size(380, 34);
            this.lblFooter.TabIndex = 0;
            this.lblFooter.Text = "AlreRo  ·  Desarrollo de Sistemas a la Medida";
            this.lblFooter.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(380, 414);
            this.Controls.Add(this.pnlFooter);
            this.Controls.Add(this.lblLegal);
            this.Controls.Add(this.linkPag);
            this.Controls.Add(this.lblWebTitulo);
            this.Controls.Add(this.linkCorreo);
            this.Controls.Add(this.lblCorreoTitulo);
            this.Controls.Add(this.lblTel);
            this.Controls.Add(this.lblTelTitulo);
            this.Controls.Add(this.lblSoporte);
            this.Controls.Add(this.lnSeparador);
            this.Controls.Add(this.cmdCopiar);
            this.Controls.Add(this.lblEquipo);
            this.Controls.Add(this.lblEquipoTitulo);
            this.Controls.Add(this.lblSerial);
            this.Controls.Add(this.lblSerialTitulo);
            this.Controls.Add(this.lblCompilacion);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblVersionTitulo);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Acerca de ImportaXML";
            this.Load += new System.EventHandler(this.frmAbout_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAbout_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmAbout_MouseDown);
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.pnlFooter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
