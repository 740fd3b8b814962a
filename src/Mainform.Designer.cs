namespace updater_x264gui
{
    partial class Mainform
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources gérées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.startUpdateButton = new System.Windows.Forms.Button();
            this.progressFile = new System.Windows.Forms.Label();
            this.workStatus = new System.Windows.Forms.Label();
            this.updatesAvail = new System.Windows.Forms.Label();
            this.closeApp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 103);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(470, 23);
            this.progressBar.TabIndex = 0;
            // 
            // startUpdateButton
            // 
            this.startUpdateButton.Location = new System.Drawing.Point(12, 9);
            this.startUpdateButton.MaximumSize = new System.Drawing.Size(100, 20);
            this.startUpdateButton.MinimumSize = new System.Drawing.Size(100, 20);
            this.startUpdateButton.Name = "startUpdateButton";
            this.startUpdateButton.Size = new System.Drawing.Size(100, 20);
            this.startUpdateButton.TabIndex = 6;
            this.startUpdateButton.Text = "Start update!";
            this.startUpdateButton.UseVisualStyleBackColor = true;
            this.startUpdateButton.Click += new System.EventHandler(this.startUpdate);
            // 
            // progressFile
            // 
            this.progressFile.AutoSize = true;
            this.progressFile.Location = new System.Drawing.Point(12, 87);
            this.progressFile.Name = "progressFile";
            this.progressFile.Size = new System.Drawing.Size(14, 13);
            this.progressFile.TabIndex = 8;
            this.progressFile.Text = "X";
            // 
            // workStatus
            // 
            this.workStatus.AutoSize = true;
            this.workStatus.Location = new System.Drawing.Point(12, 74);
            this.workStatus.Name = "workStatus";
            this.workStatus.Size = new System.Drawing.Size(14, 13);
            this.workStatus.TabIndex = 9;
            this.workStatus.Text = "X";
            // 
            // updatesAvail
            // 
            this.updatesAvail.AutoSize = true;
            this.updatesAvail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.updatesAvail.ForeColor = System.Drawing.SystemColors.ControlText;
            this.updatesAvail.Location = new System.Drawing.Point(12, 32);
            this.updatesAvail.Name = "updatesAvail";
            this.updatesAvail.Size = new System.Drawing.Size(15, 13);
            this.updatesAvail.TabIndex = 10;
            this.updatesAvail.Text = "X";
            // 
            // closeApp
            // 
            this.closeApp.Location = new System.Drawing.Point(407, 9);
            this.closeApp.Name = "closeApp";
            this.closeApp.Size = new System.Drawing.Size(75, 20);
            this.closeApp.TabIndex = 11;
            this.closeApp.Text = "Exit";
            this.closeApp.UseVisualStyleBackColor = true;
            this.closeApp.Click += new System.EventHandler(this.closeApp_Click);
            // 
            // Mainform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 138);
            this.Controls.Add(this.closeApp);
            this.Controls.Add(this.updatesAvail);
            this.Controls.Add(this.workStatus);
            this.Controls.Add(this.progressFile);
            this.Controls.Add(this.startUpdateButton);
            this.Controls.Add(this.progressBar);
            this.Name = "Mainform";
            this.Text = "Updater for x264Gui";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button startUpdateButton;
        private System.Windows.Forms.Label progressFile;
        private System.Windows.Forms.Label workStatus;
        private System.Windows.Forms.Label updatesAvail;
        private System.Windows.Forms.Button closeApp;
    }
}
