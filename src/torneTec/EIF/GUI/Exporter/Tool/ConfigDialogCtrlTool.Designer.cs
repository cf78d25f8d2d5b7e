namespace torneTec.EIF.GUI.Exporter.Tool
{
  public partial class ConfigDialogCtrlTool
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Label labelDescription;
    private System.Windows.Forms.Button buttonArguments;
    private System.Windows.Forms.Label labelApplicationArgs;
    private System.Windows.Forms.Button buttonToolOpen;
    private System.Windows.Forms.TextBox textBoxApplicationPath;
    private System.Windows.Forms.Label labelApplicationPath;
    private System.Windows.Forms.TextBox textBoxApplicationArgs;
    private System.Windows.Forms.ContextMenuStrip contextMenuStripMacros;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.labelDescription = new System.Windows.Forms.Label();
      this.buttonArguments = new System.Windows.Forms.Button();
      this.labelApplicationArgs = new System.Windows.Forms.Label();
      this.buttonToolOpen = new System.Windows.Forms.Button();
      this.textBoxApplicationPath = new System.Windows.Forms.TextBox();
      this.labelApplicationPath = new System.Windows.Forms.Label();
      this.textBoxApplicationArgs = new System.Windows.Forms.TextBox();
      this.contextMenuStripMacros = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.SuspendLayout();
      // 
      // labelDescription
      // 
      this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.labelDescription.Location = new System.Drawing.Point(0, 260);
      this.labelDescription.Name = "labelDescription";
      this.labelDescription.Size = new System.Drawing.Size(459, 13);
      this.labelDescription.TabIndex = 6;
      this.labelDescription.Text = "You can select the Tool executable and specify the input arguments.";
      // 
      // buttonArguments
      // 
      this.buttonArguments.BackColor = System.Drawing.SystemColors.Control;
      this.buttonArguments.Location = new System.Drawing.Point(412, 54);
      this.buttonArguments.Margin = new System.Windows.Forms.Padding(0);
      this.buttonArguments.Name = "buttonArguments";
      this.buttonArguments.Size = new System.Drawing.Size(65, 22);
      this.buttonArguments.TabIndex = 5;
      this.buttonArguments.Text = "Macros >>";
      this.buttonArguments.UseVisualStyleBackColor = false;
      this.buttonArguments.Click += new System.EventHandler(this.buttonArguments_Click);
      // 
      // labelApplicationArgs
      // 
      this.labelApplicationArgs.AutoSize = true;
      this.labelApplicationArgs.Location = new System.Drawing.Point(-3, 39);
      this.labelApplicationArgs.Name = "labelApplicationArgs";
      this.labelApplicationArgs.Size = new System.Drawing.Size(60, 13);
      this.labelApplicationArgs.TabIndex = 3;
      this.labelApplicationArgs.Text = "Arguments:";
      // 
      // buttonToolOpen
      // 
      this.buttonToolOpen.Location = new System.Drawing.Point(445, 16);
      this.buttonToolOpen.Name = "buttonToolOpen";
      this.buttonToolOpen.Size = new System.Drawing.Size(32, 20);
      this.buttonToolOpen.TabIndex = 2;
      this.buttonToolOpen.Text = "...";
      this.buttonToolOpen.UseVisualStyleBackColor = true;
      this.buttonToolOpen.Click += new System.EventHandler(this.buttonToolOpen_Click);
      // 
      // textBoxApplicationPath
      // 
      this.textBoxApplicationPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
      this.textBoxApplicationPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
      this.textBoxApplicationPath.Location = new System.Drawing.Point(0, 16);
      this.textBoxApplicationPath.Name = "textBoxApplicationPath";
      this.textBoxApplicationPath.Size = new System.Drawing.Size(439, 20);
      this.textBoxApplicationPath.TabIndex = 1;
      this.textBoxApplicationPath.Enter += new System.EventHandler(this.textBoxApplicationPath_Enter);
      this.textBoxApplicationPath.Leave += new System.EventHandler(this.textBoxApplicationPath_Leave);
      // 
      // labelApplicationPath
      // 
      this.labelApplicationPath.AutoSize = true;
      this.labelApplicationPath.Location = new System.Drawing.Point(-3, 0);
      this.labelApplicationPath.Name = "labelApplicationPath";
      this.labelApplicationPath.Size = new System.Drawing.Size(141, 13);
      this.labelApplicationPath.TabIndex = 0;
      this.labelApplicationPath.Text = "Path to the Tool executable:";
      // 
      // textBoxApplicationArgs
      // 
      this.textBoxApplicationArgs.Location = new System.Drawing.Point(0, 55);
      this.textBoxApplicationArgs.Name = "textBoxApplicationArgs";
      this.textBoxApplicationArgs.Size = new System.Drawing.Size(405, 20);
      this.textBoxApplicationArgs.TabIndex = 4;
      // 
      // contextMenuStripMacros
      // 
      this.contextMenuStripMacros.Name = "contextMenuStripMacros";
      this.contextMenuStripMacros.ShowImageMargin = false;
      this.contextMenuStripMacros.Size = new System.Drawing.Size(36, 4);
      this.contextMenuStripMacros.Text = "Exporter File";
      // 
      // ConfigDialogCtrlTool
      // 
      this.Controls.Add(this.textBoxApplicationArgs);
      this.Controls.Add(this.labelDescription);
      this.Controls.Add(this.buttonArguments);
      this.Controls.Add(this.labelApplicationArgs);
      this.Controls.Add(this.buttonToolOpen);
      this.Controls.Add(this.textBoxApplicationPath);
      this.Controls.Add(this.labelApplicationPath);
      this.Name = "ConfigDialogCtrlTool";
      this.Size = new System.Drawing.Size(480, 275);
      this.VisibleChanged += new System.EventHandler(this.ConfigDialogCtrlTool_VisibleChanged);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
