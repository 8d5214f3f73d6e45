namespace DALLAVIO
{
    partial class Form_spi
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.button_spi_on_off = new System.Windows.Forms.Button();
            this.button_read_id = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // button_spi_on_off
            // 
            this.button_spi_on_off.Location = new System.Drawing.Point(61, 31);
            this.button_spi_on_off.Name = "button_spi_on_off";
            this.button_spi_on_off.Size = new System.Drawing.Size(75, 23);
            this.button_spi_on_off.TabIndex = 0;
            this.button_spi_on_off.Text = "spi_off";
            this.button_spi_on_off.UseVisualStyleBackColor = true;
            this.button_spi_on_off.Click += new System.EventHandler(this.Spi_on_off);
            // 
            // button_read_id
            // 
            this.button_read_id.Location = new System.Drawing.Point(61, 60);
            this.button_read_id.Name = "button_read_id";
            this.button_read_id.Size = new System.Drawing.Size(75, 23);
            this.button_read_id.TabIndex = 1;
            this.button_read_id.Text = "read_id";
            this.button_read_id.UseVisualStyleBackColor = true;
            this.button_read_id.Click += new System.EventHandler(this.Button_read_id_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(61, 114);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(358, 166);
            this.textBox1.TabIndex = 2;
            // 
            // Form_spi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button_read_id);
            this.Controls.Add(this.button_spi_on_off);
            this.Name = "Form_spi";
            this.Text = "Form_spi";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button_spi_on_off;
        private System.Windows.Forms.Button button_read_id;
        private System.Windows.Forms.TextBox textBox1;
    }
}
