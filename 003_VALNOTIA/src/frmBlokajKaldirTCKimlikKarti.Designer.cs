namespace VALNOTIA
{
    partial class frmBlokajKaldirTCKimlikKarti
    {
        private System.ComponentModel.IContainer components = null;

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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_PINDegistir = new System.Windows.Forms.Button();
            this.txt_YeniPINTekrar = new System.Windows.Forms.TextBox();
            this.txt_YeniPIN = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lbl_Acıklama2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.btn_KontrolEt = new System.Windows.Forms.Button();
            this.txt_SMSKontrolKodu = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.lbl_Acıklama = new System.Windows.Forms.Label();
            this.errorProvider_PINOlustur = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider_PINOlustur)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.btn_PINDegistir);
            this.groupBox1.Controls.Add(this.txt_YeniPINTekrar);
            this.groupBox1.Controls.Add(this.txt_YeniPIN);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Italic);
            this.groupBox1.Location = new System.Drawing.Point(7, 153);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(243, 137);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "PIN Değiştirme";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.label6.Location = new System.Drawing.Point(115, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(10, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = ":";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.label1.Location = new System.Drawing.Point(115, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(10, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = ":";
            // 
            // btn_PINDegistir
            // 
            this.btn_PINDegistir.AutoSize = true;
            this.btn_PINDegistir.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.btn_PINDegistir.Location = new System.Drawing.Point(130, 96);
            this.btn_PINDegistir.Name = "btn_PINDegistir";
            this.btn_PINDegistir.Size = new System.Drawing.Size(75, 23);
            this.btn_PINDegistir.TabIndex = 6;
            this.btn_PINDegistir.Text = "Değiştir";
            this.btn_PINDegistir.UseVisualStyleBackColor = true;
            this.btn_PINDegistir.Click += new System.EventHandler(this.btn_PINDegistir_Click);
            // 
            // txt_YeniPINTekrar
            // 
            this.txt_YeniPINTekrar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txt_YeniPINTekrar.Location = new System.Drawing.Point(130, 60);
            this.txt_YeniPINTekrar.Name = "txt_YeniPINTekrar";
            this.txt_YeniPINTekrar.Size = new System.Drawing.Size(100, 20);
            this.txt_YeniPINTekrar.TabIndex = 5;
            this.txt_YeniPINTekrar.UseSystemPasswordChar = true;
            // 
            // txt_YeniPIN
            // 
            this.txt_YeniPIN.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txt_YeniPIN.Location = new System.Drawing.Point(130, 28);
            this.txt_YeniPIN.Name = "txt_YeniPIN";
            this.txt_YeniPIN.Size = new System.Drawing.Size(100, 20);
            this.txt_YeniPIN.TabIndex = 4;
            this.txt_YeniPIN.UseSystemPasswordChar = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.label3.Location = new System.Drawing.Point(6, 63);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Yeni PIN (Tekrar)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.label2.Location = new System.Drawing.Point(6, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Yeni PIN";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lbl_Acıklama2);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.btn_KontrolEt);
            this.groupBox2.Controls.Add(this.txt_SMSKontrolKodu);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Italic);
            this.groupBox2.Location = new System.Drawing.Point(7, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(421, 135);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "T.C. Kimlik Kartı Blokaj  Kaldırma Onayı";
            // 
            // lbl_Acıklama2
            // 
            this.lbl_Acıklama2.AutoSize = true;
            this.lbl_Acıklama2.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lbl_Acıklama2.Location = new System.Drawing.Point(6, 36);
            this.lbl_Acıklama2.Name = "lbl_Acıklama2";
            this.lbl_Acıklama2.Size = new System.Drawing.Size(32, 13);
            this.lbl_Acıklama2.TabIndex = 12;
            this.lbl_Acıklama2.Text = "label";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.label7.Location = new System.Drawing.Point(115, 67);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(10, 13);
            this.label7.TabIndex = 9;
            this.label7.Text = ":";
            // 
            // btn_KontrolEt
            // 
            this.btn_KontrolEt.AutoSize = true;
            this.btn_KontrolEt.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.btn_KontrolEt.Location = new System.Drawing.Point(130, 100);
            this.btn_KontrolEt.Name = "btn_KontrolEt";
            this.btn_KontrolEt.Size = new System.Drawing.Size(75, 23);
            this.btn_KontrolEt.TabIndex = 3;
            this.btn_KontrolEt.Text = "Doğrula";
            this.btn_KontrolEt.UseVisualStyleBackColor = true;
            this.btn_KontrolEt.Click += new System.EventHandler(this.btn_KontrolEt_Click);
            // 
            // txt_SMSKontrolKodu
            // 
            this.txt_SMSKontrolKodu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txt_SMSKontrolKodu.Location = new System.Drawing.Point(130, 64);
            this.txt_SMSKontrolKodu.Name = "txt_SMSKontrolKodu";
            this.txt_SMSKontrolKodu.Size = new System.Drawing.Size(100, 20);
            this.txt_SMSKontrolKodu.TabIndex = 2;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.label5.Location = new System.Drawing.Point(6, 67);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(89, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "SMS Onay Kodu";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.lbl_Acıklama);
            this.groupBox4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Italic);
            this.groupBox4.Location = new System.Drawing.Point(256, 153);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(172, 137);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Açıklamalar";
            // 
            // lbl_Acıklama
            // 
            this.lbl_Acıklama.AutoSize = true;
            this.lbl_Acıklama.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lbl_Acıklama.Location = new System.Drawing.Point(6, 32);
            this.lbl_Acıklama.Name = "lbl_Acıklama";
            this.lbl_Acıklama.Size = new System.Drawing.Size(32, 13);
            this.lbl_Acıklama.TabIndex = 11;
            this.lbl_Acıklama.Text = "label";
            // 
            // errorProvider_PINOlustur
            // 
            this.errorProvider_PINOlustur.ContainerControl = this;
            // 
            // frmBlokajKaldirTCKimlikKarti
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(432, 302);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBlokajKaldirTCKimlikKarti";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "8";
            this.Load += new System.EventHandler(this.frmBlokajKaldirTCKimlikKarti_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmBlokajKaldir_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider_PINOlustur)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txt_YeniPINTekrar;
        private System.Windows.Forms.TextBox txt_YeniPIN;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txt_SMSKontrolKodu;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btn_PINDegistir;
        private System.Windows.Forms.Button btn_KontrolEt;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.ErrorProvider errorProvider_PINOlustur;
        private System.Windows.Forms.Label lbl_Acıklama;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lbl_Acıklama2;
    }
}
