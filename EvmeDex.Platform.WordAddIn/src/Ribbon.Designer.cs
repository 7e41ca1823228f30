namespace EvmeDex.Platform.WordAddIn
{
    partial class Ribbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Ribbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.EvmeDexAuthorTab = this.Factory.CreateRibbonTab();
            this.TemplateGroup = this.Factory.CreateRibbonGroup();
            this.TestButton = this.Factory.CreateRibbonButton();
            this.TemplatePropertiesButton = this.Factory.CreateRibbonButton();
            this.FieldAppearanceButton = this.Factory.CreateRibbonButton();
            this.ViewsGroup = this.Factory.CreateRibbonGroup();
            this.ComponentStudioButton = this.Factory.CreateRibbonButton();
            this.OutlinerButton = this.Factory.CreateRibbonToggleButton();
            this.FieldEditorButton = this.Factory.CreateRibbonToggleButton();
            this.TutorialsButton = this.Factory.CreateRibbonToggleButton();
            this.AuthorGroup = this.Factory.CreateRibbonGroup();
            this.CreateTemplateButton = this.Factory.CreateRibbonButton();
            this.WorkspaceButton = this.Factory.CreateRibbonButton();
            this.UpdateLicenseButton = this.Factory.CreateRibbonButton();
            this.AuthorHelpMenu = this.Factory.CreateRibbonMenu();
            this.HelpButton = this.Factory.CreateRibbonButton();
            this.SuggestFeaturesButton = this.Factory.CreateRibbonButton();
            this.AboutButton = this.Factory.CreateRibbonButton();
            this.EvmeDexAuthorTab.SuspendLayout();
            this.TemplateGroup.SuspendLayout();
            this.ViewsGroup.SuspendLayout();
            this.AuthorGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // EvmeDexAuthorTab
            // 
            this.EvmeDexAuthorTab.Groups.Add(this.TemplateGroup);
            this.EvmeDexAuthorTab.Groups.Add(this.ViewsGroup);
            this.EvmeDexAuthorTab.Groups.Add(this.AuthorGroup);
            this.EvmeDexAuthorTab.KeyTip = "D";
            this.EvmeDexAuthorTab.Label = "EvmeDex Author";
            this.EvmeDexAuthorTab.Name = "EvmeDexAuthorTab";
            // 
            // TemplateGroup
            // 
            this.TemplateGroup.Items.Add(this.TestButton);
            this.TemplateGroup.Items.Add(this.TemplatePropertiesButton);
            this.TemplateGroup.Items.Add(this.FieldAppearanceButton);
            this.TemplateGroup.Label = "Template";
            this.TemplateGroup.Name = "TemplateGroup";
            // 
            // TestButton
            // 
            this.TestButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.TestButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.test;
            this.TestButton.KeyTip = "T";
            this.TestButton.Label = "Test";
            this.TestButton.Name = "TestButton";
            this.TestButton.ScreenTip = "Test";
            this.TestButton.ShowImage = true;
            this.TestButton.SuperTip = "Test the template";
            this.TestButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.AssembleButton_Click);
            // 
            // TemplatePropertiesButton
            // 
            this.TemplatePropertiesButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.properties;
            this.TemplatePropertiesButton.KeyTip = "P";
            this.TemplatePropertiesButton.Label = "Template Properties";
            this.TemplatePropertiesButton.Name = "TemplatePropertiesButton";
            this.TemplatePropertiesButton.ScreenTip = "Template Properties";
            this.TemplatePropertiesButton.ShowImage = true;
            this.TemplatePropertiesButton.SuperTip = "View or edit this template\'s properties";
            this.TemplatePropertiesButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.TemplatePropertiesButton_Click);
            // 
            // FieldAppearanceButton
            // 
            this.FieldAppearanceButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.field_appearance;
            this.FieldAppearanceButton.KeyTip = "N";
            this.FieldAppearanceButton.Label = "Field Appearance";
            this.FieldAppearanceButton.Name = "FieldAppearanceButton";
            this.FieldAppearanceButton.ScreenTip = "Field Appearance";
            this.FieldAppearanceButton.ShowImage = true;
            this.FieldAppearanceButton.SuperTip = "Field Appearance controls what field information is shown in the template";
            this.FieldAppearanceButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.FieldAppearanceButton_Click);
            // 
            // ViewsGroup
            // 
            this.ViewsGroup.Items.Add(this.ComponentStudioButton);
            this.ViewsGroup.Items.Add(this.OutlinerButton);
            this.ViewsGroup.Items.Add(this.FieldEditorButton);
            this.ViewsGroup.Items.Add(this.TutorialsButton);
            this.ViewsGroup.Label = "View";
            this.ViewsGroup.Name = "ViewsGroup";
            // 
            // ComponentStudioButton
            // 
            this.ComponentStudioButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.ComponentStudioButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.components;
            this.ComponentStudioButton.KeyTip = "C";
            this.ComponentStudioButton.Label = "Component Studio";
            this.ComponentStudioButton.Name = "ComponentStudioButton";
            this.ComponentStudioButton.ScreenTip = "Component Studio";
            this.ComponentStudioButton.ShowImage = true;
            this.ComponentStudioButton.SuperTip = "Open Component Studio for advanced component editing";
            this.ComponentStudioButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.ComponentStudioButton_Click);
            // 
            // OutlinerButton
            // 
            this.OutlinerButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.OutlinerButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.SelectAll32;
            this.OutlinerButton.Label = "Outliner";
            this.OutlinerButton.Name = "OutlinerButton";
            this.OutlinerButton.ScreenTip = "Outliner";
            this.OutlinerButton.ShowImage = true;
            this.OutlinerButton.SuperTip = "The outliner shows the logical structure of the template";
            this.OutlinerButton.Visible = false;
            this.OutlinerButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.OutlinerButton_Click);
            // 
            // FieldEditorButton
            // 
            this.FieldEditorButton.Checked = true;
            this.FieldEditorButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.FieldEditorButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.field_editor;
            this.FieldEditorButton.KeyTip = "F";
            this.FieldEditorButton.Label = "Field Editor";
            this.FieldEditorButton.Name = "FieldEditorButton";
            this.FieldEditorButton.ScreenTip = "Field Editor";
            this.FieldEditorButton.ShowImage = true;
            this.FieldEditorButton.SuperTip = "The field editor allows editing of Author Fields";
            this.FieldEditorButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.FieldEditorButton_Click);
            // 
            // TutorialsButton
            // 
            this.TutorialsButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.TutorialsButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.Tutorials;
            this.TutorialsButton.KeyTip = "U";
            this.TutorialsButton.Label = "Tutorials";
            this.TutorialsButton.Name = "TutorialsButton";
            this.TutorialsButton.ScreenTip = "Tutorials";
            this.TutorialsButton.ShowImage = true;
            this.TutorialsButton.SuperTip = "Shows the Author Tutorials";
            this.TutorialsButton.Visible = false;
            this.TutorialsButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.TutorialsButton_Click);
            // 
            // AuthorGroup
            // 
            this.AuthorGroup.Items.Add(this.CreateTemplateButton);
            this.AuthorGroup.Items.Add(this.WorkspaceButton);
            this.AuthorGroup.Items.Add(this.UpdateLicenseButton);
            this.AuthorGroup.Items.Add(this.AuthorHelpMenu);
            this.AuthorGroup.Label = "Author";
            this.AuthorGroup.Name = "AuthorGroup";
            // 
            // CreateTemplateButton
            // 
            this.CreateTemplateButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.CreateTemplateButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.create_template;
            this.CreateTemplateButton.KeyTip = "C";
            this.CreateTemplateButton.Label = "Create Template";
            this.CreateTemplateButton.Name = "CreateTemplateButton";
            this.CreateTemplateButton.ScreenTip = "Create Template";
            this.CreateTemplateButton.ShowImage = true;
            this.CreateTemplateButton.SuperTip = "Create a template from the current document";
            this.CreateTemplateButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.CreateTemplateButton_Click);
            // 
            // WorkspaceButton
            // 
            this.WorkspaceButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.WorkspaceButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.workspace;
            this.WorkspaceButton.KeyTip = "W";
            this.WorkspaceButton.Label = "Go to Workspace";
            this.WorkspaceButton.Name = "WorkspaceButton";
            this.WorkspaceButton.ScreenTip = "Workspace";
            this.WorkspaceButton.ShowImage = true;
            this.WorkspaceButton.SuperTip = "Open the workspace this template is associated with";
            this.WorkspaceButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.WorkspaceButton_Click);
            //
            // UpdateLicenseButton
            // 
            this.UpdateLicenseButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.UpdateLicenseButton.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.UpdateLicense;
            this.UpdateLicenseButton.KeyTip = "L";
            this.UpdateLicenseButton.Label = "Update License";
            this.UpdateLicenseButton.Name = "UpdateLicenseButton";
            this.UpdateLicenseButton.ShowImage = true;
            this.UpdateLicenseButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.UpdateLicenseButton_Click);
            // 
            // AuthorHelpMenu
            // 
            this.AuthorHelpMenu.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.AuthorHelpMenu.Image = global::EvmeDex.Platform.WordAddIn.Properties.Resources.help;
            this.AuthorHelpMenu.Items.Add(this.HelpButton);
            this.AuthorHelpMenu.Items.Add(this.SuggestFeaturesButton);
            this.AuthorHelpMenu.Items.Add(this.AboutButton);
            this.AuthorHelpMenu.KeyTip = "H";
            this.AuthorHelpMenu.Label = "Author Help";
            this.AuthorHelpMenu.Name = "AuthorHelpMenu";
            this.AuthorHelpMenu.ScreenTip = "Author Help";
            this.AuthorHelpMenu.ShowImage = true;
            this.AuthorHelpMenu.SuperTip = "Open the Author help file";
            // 
            // HelpButton
            // 
            this.HelpButton.KeyTip = "H";
            this.HelpButton.Label = "View &Help";
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.ScreenTip = "View Author Help";
            this.HelpButton.ShowImage = true;
            this.HelpButton.SuperTip = "Open the Author help file";
            this.HelpButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.HelpButton_Click);
            // 
            // SuggestFeaturesButton
            // 
            this.SuggestFeaturesButton.KeyTip = "S";
            this.SuggestFeaturesButton.Label = "&Suggest Features";
            this.SuggestFeaturesButton.Name = "SuggestFeaturesButton";
            this.SuggestFeaturesButton.ScreenTip = "Suggest Features";
            this.SuggestFeaturesButton.ShowImage = true;
            this.SuggestFeaturesButton.SuperTip = "Suggest Features";
            this.SuggestFeaturesButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.SuggestFeaturesButton_Click);
            // 
            // AboutButton
            // 
            this.AboutButton.KeyTip = "A";
            this.AboutButton.Label = "&About Author Add-in";
            this.AboutButton.Name = "AboutButton";
            this.AboutButton.ScreenTip = "About EvmeDex Author";
            this.AboutButton.ShowImage = true;
            this.AboutButton.SuperTip = "About EvmeDex Author";
            this.AboutButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.AboutButton_Click);
            // 
            // Ribbon
            // 
            this.Name = "Ribbon";
            this.RibbonType = "Microsoft.Word.Document";
            this.Tabs.Add(this.EvmeDexAuthorTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon_Load);
            this.EvmeDexAuthorTab.ResumeLayout(false);
            this.EvmeDexAuthorTab.PerformLayout();
            this.TemplateGroup.ResumeLayout(false);
            this.TemplateGroup.PerformLayout();
            this.ViewsGroup.ResumeLayout(false);
            this.ViewsGroup.PerformLayout();
            this.AuthorGroup.ResumeLayout(false);
            this.AuthorGroup.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Microsoft.Office.Tools.Ribbon.RibbonTab EvmeDexAuthorTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup TemplateGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup AuthorGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup ViewsGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton TestButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton TemplatePropertiesButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton FieldAppearanceButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton ComponentStudioButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton OutlinerButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton FieldEditorButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton TutorialsButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton CreateTemplateButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton WorkspaceButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton UpdateLicenseButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu AuthorHelpMenu;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton HelpButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton SuggestFeaturesButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton AboutButton;
    }
}
