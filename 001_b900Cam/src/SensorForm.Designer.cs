namespace b900Cam
{
    partial class SensorForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SensorForm));
            this.gbCh4Schedule = new System.Windows.Forms.GroupBox();
            this.dtpCh4EverydayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4EverydayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Everyday = new System.Windows.Forms.CheckBox();
            this.dtpCh4SundayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4SundayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Sunday = new System.Windows.Forms.CheckBox();
            this.dtpCh4SaturdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4SaturdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Saturday = new System.Windows.Forms.CheckBox();
            this.dtpCh4ThursdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4ThursdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Thursday = new System.Windows.Forms.CheckBox();
            this.dtpCh4WednesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4WednesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Wednesday = new System.Windows.Forms.CheckBox();
            this.dtpCh4TuesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4TuesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Tuesday = new System.Windows.Forms.CheckBox();
            this.dtpCh4FridayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4FridayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Friday = new System.Windows.Forms.CheckBox();
            this.dtpCh4MondayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh4MondayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh4Monday = new System.Windows.Forms.CheckBox();
            this.gbCh4SensorParam = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbCh4SensorType = new System.Windows.Forms.ComboBox();
            this.cbCh4EnableDetect = new System.Windows.Forms.CheckBox();
            this.gbCh4Output = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numCh4Delay = new System.Windows.Forms.NumericUpDown();
            this.cbCh4Out4 = new System.Windows.Forms.CheckBox();
            this.cbCh4Out3 = new System.Windows.Forms.CheckBox();
            this.cbCh4Out2 = new System.Windows.Forms.CheckBox();
            this.cbCh4Out1 = new System.Windows.Forms.CheckBox();
            this.SensorMainTab = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gbCh1Schedule = new System.Windows.Forms.GroupBox();
            this.dtpCh1EverydayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1EverydayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Everyday = new System.Windows.Forms.CheckBox();
            this.dtpCh1SundayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1SundayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Sunday = new System.Windows.Forms.CheckBox();
            this.dtpCh1SaturdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1SaturdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Saturday = new System.Windows.Forms.CheckBox();
            this.dtpCh1ThursdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1ThursdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Thursday = new System.Windows.Forms.CheckBox();
            this.dtpCh1WednesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1WednesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Wednesday = new System.Windows.Forms.CheckBox();
            this.dtpCh1TuesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1TuesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Tuesday = new System.Windows.Forms.CheckBox();
            this.dtpCh1FridayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1FridayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Friday = new System.Windows.Forms.CheckBox();
            this.dtpCh1MondayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh1MondayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh1Monday = new System.Windows.Forms.CheckBox();
            this.gbCh1Output = new System.Windows.Forms.GroupBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.numCh1Delay = new System.Windows.Forms.NumericUpDown();
            this.cbCh1Out4 = new System.Windows.Forms.CheckBox();
            this.cbCh1Out3 = new System.Windows.Forms.CheckBox();
            this.cbCh1Out2 = new System.Windows.Forms.CheckBox();
            this.cbCh1Out1 = new System.Windows.Forms.CheckBox();
            this.gbCh1SensorParam = new System.Windows.Forms.GroupBox();
            this.label18 = new System.Windows.Forms.Label();
            this.cbCh1SensorType = new System.Windows.Forms.ComboBox();
            this.cbCh1EnableDetect = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.gbCh2Schedule = new System.Windows.Forms.GroupBox();
            this.dtpCh2EverydayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2EverydayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Everyday = new System.Windows.Forms.CheckBox();
            this.dtpCh2SundayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2SundayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Sunday = new System.Windows.Forms.CheckBox();
            this.dtpCh2SaturdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2SaturdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Saturday = new System.Windows.Forms.CheckBox();
            this.dtpCh2ThursdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2ThursdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Thursday = new System.Windows.Forms.CheckBox();
            this.dtpCh2WednesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2WednesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Wednesday = new System.Windows.Forms.CheckBox();
            this.dtpCh2TuesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2TuesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Tuesday = new System.Windows.Forms.CheckBox();
            this.dtpCh2FridayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2FridayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Friday = new System.Windows.Forms.CheckBox();
            this.dtpCh2MondayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh2MondayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh2Monday = new System.Windows.Forms.CheckBox();
            this.gbCh2Output = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.numCh2Delay = new System.Windows.Forms.NumericUpDown();
            this.cbCh2Out4 = new System.Windows.Forms.CheckBox();
            this.cbCh2Out3 = new System.Windows.Forms.CheckBox();
            this.cbCh2Out2 = new System.Windows.Forms.CheckBox();
            this.cbCh2Out1 = new System.Windows.Forms.CheckBox();
            this.gbCh2SensorParam = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.cbCh2SensorType = new System.Windows.Forms.ComboBox();
            this.cbCh2EnableDetect = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.gbCh3Schedule = new System.Windows.Forms.GroupBox();
            this.dtpCh3EverydayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3EverydayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Everyday = new System.Windows.Forms.CheckBox();
            this.dtpCh3SundayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3SundayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Sunday = new System.Windows.Forms.CheckBox();
            this.dtpCh3SaturdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3SaturdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Saturday = new System.Windows.Forms.CheckBox();
            this.dtpCh3ThursdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3ThursdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Thursday = new System.Windows.Forms.CheckBox();
            this.dtpCh3WednesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3WednesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Wednesday = new System.Windows.Forms.CheckBox();
            this.dtpCh3TuesdayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3TuesdayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Tuesday = new System.Windows.Forms.CheckBox();
            this.dtpCh3FridayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3FridayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Friday = new System.Windows.Forms.CheckBox();
            this.dtpCh3MondayF = new System.Windows.Forms.DateTimePicker();
            this.dtpCh3MondayS = new System.Windows.Forms.DateTimePicker();
            this.cbCh3Monday = new System.Windows.Forms.CheckBox();
            this.gbCh3Output = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.numCh3Delay = new System.Windows.Forms.NumericUpDown();
            this.cbCh3Out4 = new System.Windows.Forms.CheckBox();
            this.cbCh3Out3 = new System.Windows.Forms.CheckBox();
            this.cbCh3Out2 = new System.Windows.Forms.CheckBox();
            this.cbCh3Out1 = new System.Windows.Forms.CheckBox();
            this.gbCh3SensorParam = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cbCh3SensorType = new System.Windows.Forms.ComboBox();
            this.cbCh3EnableDetect = new System.Windows.Forms.CheckBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.dateTimePicker17 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker18 = new System.Windows.Forms.DateTimePicker();
            this.checkBox19 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker19 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker20 = new System.Windows.Forms.DateTimePicker();
            this.checkBox20 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker21 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker22 = new System.Windows.Forms.DateTimePicker();
            this.checkBox21 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker23 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker24 = new System.Windows.Forms.DateTimePicker();
            this.checkBox22 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker25 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker26 = new System.Windows.Forms.DateTimePicker();
            this.checkBox23 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker27 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker28 = new System.Windows.Forms.DateTimePicker();
            this.checkBox24 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker29 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker30 = new System.Windows.Forms.DateTimePicker();
            this.checkBox25 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker31 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker32 = new System.Windows.Forms.DateTimePicker();
            this.checkBox26 = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
            this.checkBox27 = new System.Windows.Forms.CheckBox();
            this.checkBox28 = new System.Windows.Forms.CheckBox();
            this.checkBox29 = new System.Windows.Forms.CheckBox();
            this.checkBox30 = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.checkBox31 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker49 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker50 = new System.Windows.Forms.DateTimePicker();
            this.checkBox45 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker51 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker52 = new System.Windows.Forms.DateTimePicker();
            this.checkBox46 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker53 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker54 = new System.Windows.Forms.DateTimePicker();
            this.checkBox47 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker55 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker56 = new System.Windows.Forms.DateTimePicker();
            this.checkBox48 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker57 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker58 = new System.Windows.Forms.DateTimePicker();
            this.checkBox49 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker59 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker60 = new System.Windows.Forms.DateTimePicker();
            this.checkBox50 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker61 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker62 = new System.Windows.Forms.DateTimePicker();
            this.checkBox51 = new System.Windows.Forms.CheckBox();
            this.dateTimePicker63 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker64 = new System.Windows.Forms.DateTimePicker();
            this.checkBox52 = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.numericUpDown5 = new System.Windows.Forms.NumericUpDown();
            this.checkBox53 = new System.Windows.Forms.CheckBox();
            this.checkBox54 = new System.Windows.Forms.CheckBox();
            this.checkBox55 = new System.Windows.Forms.CheckBox();
            this.checkBox56 = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.checkBox57 = new System.Windows.Forms.CheckBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btApplyForAllCh = new System.Windows.Forms.Button();
            this.gbCh4Schedule.SuspendLayout();
            this.gbCh4SensorParam.SuspendLayout();
            this.gbCh4Output.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh4Delay)).BeginInit();
            this.SensorMainTab.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.gbCh1Schedule.SuspendLayout();
            this.gbCh1Output.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh1Delay)).BeginInit();
            this.gbCh1SensorParam.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.gbCh2Schedule.SuspendLayout();
            this.gbCh2Output.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh2Delay)).BeginInit();
            this.gbCh2SensorParam.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.gbCh3Schedule.SuspendLayout();
            this.gbCh3Output.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh3Delay)).BeginInit();
            this.gbCh3SensorParam.SuspendLayout();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown5)).BeginInit();
            this.SuspendLayout();
            // 
            // gbCh4Schedule
            // 
            this.gbCh4Schedule.Controls.Add(this.dtpCh4EverydayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4EverydayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Everyday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4SundayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4SundayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Sunday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4SaturdayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4SaturdayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Saturday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4ThursdayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4ThursdayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Thursday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4WednesdayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4WednesdayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Wednesday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4TuesdayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4TuesdayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Tuesday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4FridayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4FridayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Friday);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4MondayF);
            this.gbCh4Schedule.Controls.Add(this.dtpCh4MondayS);
            this.gbCh4Schedule.Controls.Add(this.cbCh4Monday);
            resources.ApplyResources(this.gbCh4Schedule, "gbCh4Schedule");
            this.gbCh4Schedule.Name = "gbCh4Schedule";
            this.gbCh4Schedule.TabStop = false;
            // 
            // dtpCh4EverydayF
            // 
            resources.ApplyResources(this.dtpCh4EverydayF, "dtpCh4EverydayF");
            this.dtpCh4EverydayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4EverydayF.Name = "dtpCh4EverydayF";
            this.dtpCh4EverydayF.ShowUpDown = true;
            // 
            // dtpCh4EverydayS
            // 
            resources.ApplyResources(this.dtpCh4EverydayS, "dtpCh4EverydayS");
            this.dtpCh4EverydayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4EverydayS.Name = "dtpCh4EverydayS";
            this.dtpCh4EverydayS.ShowUpDown = true;
            // 
            // cbCh4Everyday
            // 
            resources.ApplyResources(this.cbCh4Everyday, "cbCh4Everyday");
            this.cbCh4Everyday.Name = "cbCh4Everyday";
            this.cbCh4Everyday.UseVisualStyleBackColor = true;
            this.cbCh4Everyday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4SundayF
            // 
            resources.ApplyResources(this.dtpCh4SundayF, "dtpCh4SundayF");
            this.dtpCh4SundayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4SundayF.Name = "dtpCh4SundayF";
            this.dtpCh4SundayF.ShowUpDown = true;
            // 
            // dtpCh4SundayS
            // 
            resources.ApplyResources(this.dtpCh4SundayS, "dtpCh4SundayS");
            this.dtpCh4SundayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4SundayS.Name = "dtpCh4SundayS";
            this.dtpCh4SundayS.ShowUpDown = true;
            // 
            // cbCh4Sunday
            // 
            this.cbCh4Sunday.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.cbCh4Sunday, "cbCh4Sunday");
            this.cbCh4Sunday.Name = "cbCh4Sunday";
            this.cbCh4Sunday.UseVisualStyleBackColor = true;
            this.cbCh4Sunday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4SaturdayF
            // 
            resources.ApplyResources(this.dtpCh4SaturdayF, "dtpCh4SaturdayF");
            this.dtpCh4SaturdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4SaturdayF.Name = "dtpCh4SaturdayF";
            this.dtpCh4SaturdayF.ShowUpDown = true;
            // 
            // dtpCh4SaturdayS
            // 
            resources.ApplyResources(this.dtpCh4SaturdayS, "dtpCh4SaturdayS");
            this.dtpCh4SaturdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4SaturdayS.Name = "dtpCh4SaturdayS";
            this.dtpCh4SaturdayS.ShowUpDown = true;
            // 
            // cbCh4Saturday
            // 
            resources.ApplyResources(this.cbCh4Saturday, "cbCh4Saturday");
            this.cbCh4Saturday.Name = "cbCh4Saturday";
            this.cbCh4Saturday.UseVisualStyleBackColor = true;
            this.cbCh4Saturday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4ThursdayF
            // 
            resources.ApplyResources(this.dtpCh4ThursdayF, "dtpCh4ThursdayF");
            this.dtpCh4ThursdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4ThursdayF.Name = "dtpCh4ThursdayF";
            this.dtpCh4ThursdayF.ShowUpDown = true;
            // 
            // dtpCh4ThursdayS
            // 
            resources.ApplyResources(this.dtpCh4ThursdayS, "dtpCh4ThursdayS");
            this.dtpCh4ThursdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4ThursdayS.Name = "dtpCh4ThursdayS";
            this.dtpCh4ThursdayS.ShowUpDown = true;
            // 
            // cbCh4Thursday
            // 
            resources.ApplyResources(this.cbCh4Thursday, "cbCh4Thursday");
            this.cbCh4Thursday.Name = "cbCh4Thursday";
            this.cbCh4Thursday.UseVisualStyleBackColor = true;
            this.cbCh4Thursday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4WednesdayF
            // 
            resources.ApplyResources(this.dtpCh4WednesdayF, "dtpCh4WednesdayF");
            this.dtpCh4WednesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4WednesdayF.Name = "dtpCh4WednesdayF";
            this.dtpCh4WednesdayF.ShowUpDown = true;
            // 
            // dtpCh4WednesdayS
            // 
            resources.ApplyResources(this.dtpCh4WednesdayS, "dtpCh4WednesdayS");
            this.dtpCh4WednesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4WednesdayS.Name = "dtpCh4WednesdayS";
            this.dtpCh4WednesdayS.ShowUpDown = true;
            // 
            // cbCh4Wednesday
            // 
            resources.ApplyResources(this.cbCh4Wednesday, "cbCh4Wednesday");
            this.cbCh4Wednesday.Name = "cbCh4Wednesday";
            this.cbCh4Wednesday.UseVisualStyleBackColor = true;
            this.cbCh4Wednesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4TuesdayF
            // 
            resources.ApplyResources(this.dtpCh4TuesdayF, "dtpCh4TuesdayF");
            this.dtpCh4TuesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4TuesdayF.Name = "dtpCh4TuesdayF";
            this.dtpCh4TuesdayF.ShowUpDown = true;
            // 
            // dtpCh4TuesdayS
            // 
            resources.ApplyResources(this.dtpCh4TuesdayS, "dtpCh4TuesdayS");
            this.dtpCh4TuesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4TuesdayS.Name = "dtpCh4TuesdayS";
            this.dtpCh4TuesdayS.ShowUpDown = true;
            // 
            // cbCh4Tuesday
            // 
            resources.ApplyResources(this.cbCh4Tuesday, "cbCh4Tuesday");
            this.cbCh4Tuesday.Name = "cbCh4Tuesday";
            this.cbCh4Tuesday.UseVisualStyleBackColor = true;
            this.cbCh4Tuesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4FridayF
            // 
            resources.ApplyResources(this.dtpCh4FridayF, "dtpCh4FridayF");
            this.dtpCh4FridayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4FridayF.Name = "dtpCh4FridayF";
            this.dtpCh4FridayF.ShowUpDown = true;
            // 
            // dtpCh4FridayS
            // 
            resources.ApplyResources(this.dtpCh4FridayS, "dtpCh4FridayS");
            this.dtpCh4FridayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4FridayS.Name = "dtpCh4FridayS";
            this.dtpCh4FridayS.ShowUpDown = true;
            // 
            // cbCh4Friday
            // 
            resources.ApplyResources(this.cbCh4Friday, "cbCh4Friday");
            this.cbCh4Friday.Name = "cbCh4Friday";
            this.cbCh4Friday.UseVisualStyleBackColor = true;
            this.cbCh4Friday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh4MondayF
            // 
            resources.ApplyResources(this.dtpCh4MondayF, "dtpCh4MondayF");
            this.dtpCh4MondayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4MondayF.Name = "dtpCh4MondayF";
            this.dtpCh4MondayF.ShowUpDown = true;
            // 
            // dtpCh4MondayS
            // 
            resources.ApplyResources(this.dtpCh4MondayS, "dtpCh4MondayS");
            this.dtpCh4MondayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh4MondayS.Name = "dtpCh4MondayS";
            this.dtpCh4MondayS.ShowUpDown = true;
            // 
            // cbCh4Monday
            // 
            resources.ApplyResources(this.cbCh4Monday, "cbCh4Monday");
            this.cbCh4Monday.Name = "cbCh4Monday";
            this.cbCh4Monday.UseVisualStyleBackColor = true;
            this.cbCh4Monday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // gbCh4SensorParam
            // 
            this.gbCh4SensorParam.Controls.Add(this.label1);
            this.gbCh4SensorParam.Controls.Add(this.cbCh4SensorType);
            this.gbCh4SensorParam.Controls.Add(this.cbCh4EnableDetect);
            resources.ApplyResources(this.gbCh4SensorParam, "gbCh4SensorParam");
            this.gbCh4SensorParam.Name = "gbCh4SensorParam";
            this.gbCh4SensorParam.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbCh4SensorType
            // 
            this.cbCh4SensorType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCh4SensorType.FormattingEnabled = true;
            this.cbCh4SensorType.Items.AddRange(new object[] {
            resources.GetString("cbCh4SensorType.Items"),
            resources.GetString("cbCh4SensorType.Items1")});
            resources.ApplyResources(this.cbCh4SensorType, "cbCh4SensorType");
            this.cbCh4SensorType.Name = "cbCh4SensorType";
            // 
            // cbCh4EnableDetect
            // 
            resources.ApplyResources(this.cbCh4EnableDetect, "cbCh4EnableDetect");
            this.cbCh4EnableDetect.Checked = true;
            this.cbCh4EnableDetect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCh4EnableDetect.Name = "cbCh4EnableDetect";
            this.cbCh4EnableDetect.UseVisualStyleBackColor = true;
            this.cbCh4EnableDetect.CheckedChanged += new System.EventHandler(this.cbCh1EnableDetect_CheckedChanged);
            // 
            // gbCh4Output
            // 
            this.gbCh4Output.Controls.Add(this.label3);
            this.gbCh4Output.Controls.Add(this.label2);
            this.gbCh4Output.Controls.Add(this.numCh4Delay);
            this.gbCh4Output.Controls.Add(this.cbCh4Out4);
            this.gbCh4Output.Controls.Add(this.cbCh4Out3);
            this.gbCh4Output.Controls.Add(this.cbCh4Out2);
            this.gbCh4Output.Controls.Add(this.cbCh4Out1);
            resources.ApplyResources(this.gbCh4Output, "gbCh4Output");
            this.gbCh4Output.Name = "gbCh4Output";
            this.gbCh4Output.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // numCh4Delay
            // 
            resources.ApplyResources(this.numCh4Delay, "numCh4Delay");
            this.numCh4Delay.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numCh4Delay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCh4Delay.Name = "numCh4Delay";
            this.numCh4Delay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbCh4Out4
            // 
            resources.ApplyResources(this.cbCh4Out4, "cbCh4Out4");
            this.cbCh4Out4.Name = "cbCh4Out4";
            this.cbCh4Out4.UseVisualStyleBackColor = true;
            // 
            // cbCh4Out3
            // 
            resources.ApplyResources(this.cbCh4Out3, "cbCh4Out3");
            this.cbCh4Out3.Name = "cbCh4Out3";
            this.cbCh4Out3.UseVisualStyleBackColor = true;
            // 
            // cbCh4Out2
            // 
            resources.ApplyResources(this.cbCh4Out2, "cbCh4Out2");
            this.cbCh4Out2.Name = "cbCh4Out2";
            this.cbCh4Out2.UseVisualStyleBackColor = true;
            // 
            // cbCh4Out1
            // 
            resources.ApplyResources(this.cbCh4Out1, "cbCh4Out1");
            this.cbCh4Out1.Name = "cbCh4Out1";
            this.cbCh4Out1.UseVisualStyleBackColor = true;
            // 
            // SensorMainTab
            // 
            this.SensorMainTab.Controls.Add(this.tabPage1);
            this.SensorMainTab.Controls.Add(this.tabPage2);
            this.SensorMainTab.Controls.Add(this.tabPage3);
            this.SensorMainTab.Controls.Add(this.tabPage4);
            resources.ApplyResources(this.SensorMainTab, "SensorMainTab");
            this.SensorMainTab.Name = "SensorMainTab";
            this.SensorMainTab.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gbCh1Schedule);
            this.tabPage1.Controls.Add(this.gbCh1Output);
            this.tabPage1.Controls.Add(this.gbCh1SensorParam);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // gbCh1Schedule
            // 
            this.gbCh1Schedule.Controls.Add(this.dtpCh1EverydayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1EverydayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Everyday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1SundayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1SundayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Sunday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1SaturdayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1SaturdayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Saturday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1ThursdayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1ThursdayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Thursday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1WednesdayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1WednesdayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Wednesday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1TuesdayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1TuesdayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Tuesday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1FridayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1FridayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Friday);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1MondayF);
            this.gbCh1Schedule.Controls.Add(this.dtpCh1MondayS);
            this.gbCh1Schedule.Controls.Add(this.cbCh1Monday);
            resources.ApplyResources(this.gbCh1Schedule, "gbCh1Schedule");
            this.gbCh1Schedule.Name = "gbCh1Schedule";
            this.gbCh1Schedule.TabStop = false;
            // 
            // dtpCh1EverydayF
            // 
            resources.ApplyResources(this.dtpCh1EverydayF, "dtpCh1EverydayF");
            this.dtpCh1EverydayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1EverydayF.Name = "dtpCh1EverydayF";
            this.dtpCh1EverydayF.ShowUpDown = true;
            // 
            // dtpCh1EverydayS
            // 
            resources.ApplyResources(this.dtpCh1EverydayS, "dtpCh1EverydayS");
            this.dtpCh1EverydayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1EverydayS.Name = "dtpCh1EverydayS";
            this.dtpCh1EverydayS.ShowUpDown = true;
            // 
            // cbCh1Everyday
            // 
            resources.ApplyResources(this.cbCh1Everyday, "cbCh1Everyday");
            this.cbCh1Everyday.Name = "cbCh1Everyday";
            this.cbCh1Everyday.UseVisualStyleBackColor = true;
            this.cbCh1Everyday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1SundayF
            // 
            resources.ApplyResources(this.dtpCh1SundayF, "dtpCh1SundayF");
            this.dtpCh1SundayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1SundayF.Name = "dtpCh1SundayF";
            this.dtpCh1SundayF.ShowUpDown = true;
            // 
            // dtpCh1SundayS
            // 
            resources.ApplyResources(this.dtpCh1SundayS, "dtpCh1SundayS");
            this.dtpCh1SundayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1SundayS.Name = "dtpCh1SundayS";
            this.dtpCh1SundayS.ShowUpDown = true;
            // 
            // cbCh1Sunday
            // 
            this.cbCh1Sunday.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.cbCh1Sunday, "cbCh1Sunday");
            this.cbCh1Sunday.Name = "cbCh1Sunday";
            this.cbCh1Sunday.UseVisualStyleBackColor = true;
            this.cbCh1Sunday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1SaturdayF
            // 
            resources.ApplyResources(this.dtpCh1SaturdayF, "dtpCh1SaturdayF");
            this.dtpCh1SaturdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1SaturdayF.Name = "dtpCh1SaturdayF";
            this.dtpCh1SaturdayF.ShowUpDown = true;
            // 
            // dtpCh1SaturdayS
            // 
            resources.ApplyResources(this.dtpCh1SaturdayS, "dtpCh1SaturdayS");
            this.dtpCh1SaturdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1SaturdayS.Name = "dtpCh1SaturdayS";
            this.dtpCh1SaturdayS.ShowUpDown = true;
            // 
            // cbCh1Saturday
            // 
            resources.ApplyResources(this.cbCh1Saturday, "cbCh1Saturday");
            this.cbCh1Saturday.Name = "cbCh1Saturday";
            this.cbCh1Saturday.UseVisualStyleBackColor = true;
            this.cbCh1Saturday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1ThursdayF
            // 
            resources.ApplyResources(this.dtpCh1ThursdayF, "dtpCh1ThursdayF");
            this.dtpCh1ThursdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1ThursdayF.Name = "dtpCh1ThursdayF";
            this.dtpCh1ThursdayF.ShowUpDown = true;
            // 
            // dtpCh1ThursdayS
            // 
            resources.ApplyResources(this.dtpCh1ThursdayS, "dtpCh1ThursdayS");
            this.dtpCh1ThursdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1ThursdayS.Name = "dtpCh1ThursdayS";
            this.dtpCh1ThursdayS.ShowUpDown = true;
            // 
            // cbCh1Thursday
            // 
            resources.ApplyResources(this.cbCh1Thursday, "cbCh1Thursday");
            this.cbCh1Thursday.Name = "cbCh1Thursday";
            this.cbCh1Thursday.UseVisualStyleBackColor = true;
            this.cbCh1Thursday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1WednesdayF
            // 
            resources.ApplyResources(this.dtpCh1WednesdayF, "dtpCh1WednesdayF");
            this.dtpCh1WednesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1WednesdayF.Name = "dtpCh1WednesdayF";
            this.dtpCh1WednesdayF.ShowUpDown = true;
            // 
            // dtpCh1WednesdayS
            // 
            resources.ApplyResources(this.dtpCh1WednesdayS, "dtpCh1WednesdayS");
            this.dtpCh1WednesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1WednesdayS.Name = "dtpCh1WednesdayS";
            this.dtpCh1WednesdayS.ShowUpDown = true;
            // 
            // cbCh1Wednesday
            // 
            resources.ApplyResources(this.cbCh1Wednesday, "cbCh1Wednesday");
            this.cbCh1Wednesday.Name = "cbCh1Wednesday";
            this.cbCh1Wednesday.UseVisualStyleBackColor = true;
            this.cbCh1Wednesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1TuesdayF
            // 
            resources.ApplyResources(this.dtpCh1TuesdayF, "dtpCh1TuesdayF");
            this.dtpCh1TuesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1TuesdayF.Name = "dtpCh1TuesdayF";
            this.dtpCh1TuesdayF.ShowUpDown = true;
            // 
            // dtpCh1TuesdayS
            // 
            resources.ApplyResources(this.dtpCh1TuesdayS, "dtpCh1TuesdayS");
            this.dtpCh1TuesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1TuesdayS.Name = "dtpCh1TuesdayS";
            this.dtpCh1TuesdayS.ShowUpDown = true;
            // 
            // cbCh1Tuesday
            // 
            resources.ApplyResources(this.cbCh1Tuesday, "cbCh1Tuesday");
            this.cbCh1Tuesday.Name = "cbCh1Tuesday";
            this.cbCh1Tuesday.UseVisualStyleBackColor = true;
            this.cbCh1Tuesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1FridayF
            // 
            resources.ApplyResources(this.dtpCh1FridayF, "dtpCh1FridayF");
            this.dtpCh1FridayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1FridayF.Name = "dtpCh1FridayF";
            this.dtpCh1FridayF.ShowUpDown = true;
            // 
            // dtpCh1FridayS
            // 
            resources.ApplyResources(this.dtpCh1FridayS, "dtpCh1FridayS");
            this.dtpCh1FridayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1FridayS.Name = "dtpCh1FridayS";
            this.dtpCh1FridayS.ShowUpDown = true;
            // 
            // cbCh1Friday
            // 
            resources.ApplyResources(this.cbCh1Friday, "cbCh1Friday");
            this.cbCh1Friday.Name = "cbCh1Friday";
            this.cbCh1Friday.UseVisualStyleBackColor = true;
            this.cbCh1Friday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh1MondayF
            // 
            resources.ApplyResources(this.dtpCh1MondayF, "dtpCh1MondayF");
            this.dtpCh1MondayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1MondayF.Name = "dtpCh1MondayF";
            this.dtpCh1MondayF.ShowUpDown = true;
            // 
            // dtpCh1MondayS
            // 
            resources.ApplyResources(this.dtpCh1MondayS, "dtpCh1MondayS");
            this.dtpCh1MondayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh1MondayS.Name = "dtpCh1MondayS";
            this.dtpCh1MondayS.ShowUpDown = true;
            // 
            // cbCh1Monday
            // 
            resources.ApplyResources(this.cbCh1Monday, "cbCh1Monday");
            this.cbCh1Monday.Name = "cbCh1Monday";
            this.cbCh1Monday.UseVisualStyleBackColor = true;
            this.cbCh1Monday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // gbCh1Output
            // 
            this.gbCh1Output.Controls.Add(this.label16);
            this.gbCh1Output.Controls.Add(this.label17);
            this.gbCh1Output.Controls.Add(this.numCh1Delay);
            this.gbCh1Output.Controls.Add(this.cbCh1Out4);
            this.gbCh1Output.Controls.Add(this.cbCh1Out3);
            this.gbCh1Output.Controls.Add(this.cbCh1Out2);
            this.gbCh1Output.Controls.Add(this.cbCh1Out1);
            resources.ApplyResources(this.gbCh1Output, "gbCh1Output");
            this.gbCh1Output.Name = "gbCh1Output";
            this.gbCh1Output.TabStop = false;
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // numCh1Delay
            // 
            resources.ApplyResources(this.numCh1Delay, "numCh1Delay");
            this.numCh1Delay.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numCh1Delay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCh1Delay.Name = "numCh1Delay";
            this.numCh1Delay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbCh1Out4
            // 
            resources.ApplyResources(this.cbCh1Out4, "cbCh1Out4");
            this.cbCh1Out4.Name = "cbCh1Out4";
            this.cbCh1Out4.UseVisualStyleBackColor = true;
            // 
            // cbCh1Out3
            // 
            resources.ApplyResources(this.cbCh1Out3, "cbCh1Out3");
            this.cbCh1Out3.Name = "cbCh1Out3";
            this.cbCh1Out3.UseVisualStyleBackColor = true;
            // 
            // cbCh1Out2
            // 
            resources.ApplyResources(this.cbCh1Out2, "cbCh1Out2");
            this.cbCh1Out2.Name = "cbCh1Out2";
            this.cbCh1Out2.UseVisualStyleBackColor = true;
            // 
            // cbCh1Out1
            // 
            resources.ApplyResources(this.cbCh1Out1, "cbCh1Out1");
            this.cbCh1Out1.Name = "cbCh1Out1";
            this.cbCh1Out1.UseVisualStyleBackColor = true;
            // 
            // gbCh1SensorParam
            // 
            this.gbCh1SensorParam.Controls.Add(this.label18);
            this.gbCh1SensorParam.Controls.Add(this.cbCh1SensorType);
            this.gbCh1SensorParam.Controls.Add(this.cbCh1EnableDetect);
            resources.ApplyResources(this.gbCh1SensorParam, "gbCh1SensorParam");
            this.gbCh1SensorParam.Name = "gbCh1SensorParam";
            this.gbCh1SensorParam.TabStop = false;
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // cbCh1SensorType
            // 
            this.cbCh1SensorType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCh1SensorType.FormattingEnabled = true;
            this.cbCh1SensorType.Items.AddRange(new object[] {
            resources.GetString("cbCh1SensorType.Items"),
            resources.GetString("cbCh1SensorType.Items1")});
            resources.ApplyResources(this.cbCh1SensorType, "cbCh1SensorType");
            this.cbCh1SensorType.Name = "cbCh1SensorType";
            // 
            // cbCh1EnableDetect
            // 
            resources.ApplyResources(this.cbCh1EnableDetect, "cbCh1EnableDetect");
            this.cbCh1EnableDetect.Checked = true;
            this.cbCh1EnableDetect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCh1EnableDetect.Name = "cbCh1EnableDetect";
            this.cbCh1EnableDetect.UseVisualStyleBackColor = true;
            this.cbCh1EnableDetect.CheckedChanged += new System.EventHandler(this.cbCh1EnableDetect_CheckedChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.gbCh2Schedule);
            this.tabPage2.Controls.Add(this.gbCh2Output);
            this.tabPage2.Controls.Add(this.gbCh2SensorParam);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // gbCh2Schedule
            // 
            this.gbCh2Schedule.Controls.Add(this.dtpCh2EverydayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2EverydayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Everyday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2SundayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2SundayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Sunday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2SaturdayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2SaturdayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Saturday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2ThursdayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2ThursdayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Thursday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2WednesdayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2WednesdayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Wednesday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2TuesdayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2TuesdayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Tuesday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2FridayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2FridayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Friday);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2MondayF);
            this.gbCh2Schedule.Controls.Add(this.dtpCh2MondayS);
            this.gbCh2Schedule.Controls.Add(this.cbCh2Monday);
            resources.ApplyResources(this.gbCh2Schedule, "gbCh2Schedule");
            this.gbCh2Schedule.Name = "gbCh2Schedule";
            this.gbCh2Schedule.TabStop = false;
            // 
            // dtpCh2EverydayF
            // 
            resources.ApplyResources(this.dtpCh2EverydayF, "dtpCh2EverydayF");
            this.dtpCh2EverydayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2EverydayF.Name = "dtpCh2EverydayF";
            this.dtpCh2EverydayF.ShowUpDown = true;
            // 
            // dtpCh2EverydayS
            // 
            resources.ApplyResources(this.dtpCh2EverydayS, "dtpCh2EverydayS");
            this.dtpCh2EverydayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2EverydayS.Name = "dtpCh2EverydayS";
            this.dtpCh2EverydayS.ShowUpDown = true;
            // 
            // cbCh2Everyday
            // 
            resources.ApplyResources(this.cbCh2Everyday, "cbCh2Everyday");
            this.cbCh2Everyday.Name = "cbCh2Everyday";
            this.cbCh2Everyday.UseVisualStyleBackColor = true;
            this.cbCh2Everyday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2SundayF
            // 
            resources.ApplyResources(this.dtpCh2SundayF, "dtpCh2SundayF");
            this.dtpCh2SundayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2SundayF.Name = "dtpCh2SundayF";
            this.dtpCh2SundayF.ShowUpDown = true;
            // 
            // dtpCh2SundayS
            // 
            resources.ApplyResources(this.dtpCh2SundayS, "dtpCh2SundayS");
            this.dtpCh2SundayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2SundayS.Name = "dtpCh2SundayS";
            this.dtpCh2SundayS.ShowUpDown = true;
            // 
            // cbCh2Sunday
            // 
            this.cbCh2Sunday.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.cbCh2Sunday, "cbCh2Sunday");
            this.cbCh2Sunday.Name = "cbCh2Sunday";
            this.cbCh2Sunday.UseVisualStyleBackColor = true;
            this.cbCh2Sunday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2SaturdayF
            // 
            resources.ApplyResources(this.dtpCh2SaturdayF, "dtpCh2SaturdayF");
            this.dtpCh2SaturdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2SaturdayF.Name = "dtpCh2SaturdayF";
            this.dtpCh2SaturdayF.ShowUpDown = true;
            // 
            // dtpCh2SaturdayS
            // 
            resources.ApplyResources(this.dtpCh2SaturdayS, "dtpCh2SaturdayS");
            this.dtpCh2SaturdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2SaturdayS.Name = "dtpCh2SaturdayS";
            this.dtpCh2SaturdayS.ShowUpDown = true;
            // 
            // cbCh2Saturday
            // 
            resources.ApplyResources(this.cbCh2Saturday, "cbCh2Saturday");
            this.cbCh2Saturday.Name = "cbCh2Saturday";
            this.cbCh2Saturday.UseVisualStyleBackColor = true;
            this.cbCh2Saturday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2ThursdayF
            // 
            resources.ApplyResources(this.dtpCh2ThursdayF, "dtpCh2ThursdayF");
            this.dtpCh2ThursdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2ThursdayF.Name = "dtpCh2ThursdayF";
            this.dtpCh2ThursdayF.ShowUpDown = true;
            // 
            // dtpCh2ThursdayS
            // 
            resources.ApplyResources(this.dtpCh2ThursdayS, "dtpCh2ThursdayS");
            this.dtpCh2ThursdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2ThursdayS.Name = "dtpCh2ThursdayS";
            this.dtpCh2ThursdayS.ShowUpDown = true;
            // 
            // cbCh2Thursday
            // 
            resources.ApplyResources(this.cbCh2Thursday, "cbCh2Thursday");
            this.cbCh2Thursday.Name = "cbCh2Thursday";
            this.cbCh2Thursday.UseVisualStyleBackColor = true;
            this.cbCh2Thursday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2WednesdayF
            // 
            resources.ApplyResources(this.dtpCh2WednesdayF, "dtpCh2WednesdayF");
            this.dtpCh2WednesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2WednesdayF.Name = "dtpCh2WednesdayF";
            this.dtpCh2WednesdayF.ShowUpDown = true;
            // 
            // dtpCh2WednesdayS
            // 
            resources.ApplyResources(this.dtpCh2WednesdayS, "dtpCh2WednesdayS");
            this.dtpCh2WednesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2WednesdayS.Name = "dtpCh2WednesdayS";
            this.dtpCh2WednesdayS.ShowUpDown = true;
            // 
            // cbCh2Wednesday
            // 
            resources.ApplyResources(this.cbCh2Wednesday, "cbCh2Wednesday");
            this.cbCh2Wednesday.Name = "cbCh2Wednesday";
            this.cbCh2Wednesday.UseVisualStyleBackColor = true;
            this.cbCh2Wednesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2TuesdayF
            // 
            resources.ApplyResources(this.dtpCh2TuesdayF, "dtpCh2TuesdayF");
            this.dtpCh2TuesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2TuesdayF.Name = "dtpCh2TuesdayF";
            this.dtpCh2TuesdayF.ShowUpDown = true;
            // 
            // dtpCh2TuesdayS
            // 
            resources.ApplyResources(this.dtpCh2TuesdayS, "dtpCh2TuesdayS");
            this.dtpCh2TuesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2TuesdayS.Name = "dtpCh2TuesdayS";
            this.dtpCh2TuesdayS.ShowUpDown = true;
            // 
            // cbCh2Tuesday
            // 
            resources.ApplyResources(this.cbCh2Tuesday, "cbCh2Tuesday");
            this.cbCh2Tuesday.Name = "cbCh2Tuesday";
            this.cbCh2Tuesday.UseVisualStyleBackColor = true;
            this.cbCh2Tuesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2FridayF
            // 
            resources.ApplyResources(this.dtpCh2FridayF, "dtpCh2FridayF");
            this.dtpCh2FridayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2FridayF.Name = "dtpCh2FridayF";
            this.dtpCh2FridayF.ShowUpDown = true;
            // 
            // dtpCh2FridayS
            // 
            resources.ApplyResources(this.dtpCh2FridayS, "dtpCh2FridayS");
            this.dtpCh2FridayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2FridayS.Name = "dtpCh2FridayS";
            this.dtpCh2FridayS.ShowUpDown = true;
            // 
            // cbCh2Friday
            // 
            resources.ApplyResources(this.cbCh2Friday, "cbCh2Friday");
            this.cbCh2Friday.Name = "cbCh2Friday";
            this.cbCh2Friday.UseVisualStyleBackColor = true;
            this.cbCh2Friday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh2MondayF
            // 
            resources.ApplyResources(this.dtpCh2MondayF, "dtpCh2MondayF");
            this.dtpCh2MondayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2MondayF.Name = "dtpCh2MondayF";
            this.dtpCh2MondayF.ShowUpDown = true;
            // 
            // dtpCh2MondayS
            // 
            resources.ApplyResources(this.dtpCh2MondayS, "dtpCh2MondayS");
            this.dtpCh2MondayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh2MondayS.Name = "dtpCh2MondayS";
            this.dtpCh2MondayS.ShowUpDown = true;
            // 
            // cbCh2Monday
            // 
            resources.ApplyResources(this.cbCh2Monday, "cbCh2Monday");
            this.cbCh2Monday.Name = "cbCh2Monday";
            this.cbCh2Monday.UseVisualStyleBackColor = true;
            this.cbCh2Monday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // gbCh2Output
            // 
            this.gbCh2Output.Controls.Add(this.label10);
            this.gbCh2Output.Controls.Add(this.label11);
            this.gbCh2Output.Controls.Add(this.numCh2Delay);
            this.gbCh2Output.Controls.Add(this.cbCh2Out4);
            this.gbCh2Output.Controls.Add(this.cbCh2Out3);
            this.gbCh2Output.Controls.Add(this.cbCh2Out2);
            this.gbCh2Output.Controls.Add(this.cbCh2Out1);
            resources.ApplyResources(this.gbCh2Output, "gbCh2Output");
            this.gbCh2Output.Name = "gbCh2Output";
            this.gbCh2Output.TabStop = false;
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // numCh2Delay
            // 
            resources.ApplyResources(this.numCh2Delay, "numCh2Delay");
            this.numCh2Delay.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numCh2Delay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCh2Delay.Name = "numCh2Delay";
            this.numCh2Delay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbCh2Out4
            // 
            resources.ApplyResources(this.cbCh2Out4, "cbCh2Out4");
            this.cbCh2Out4.Name = "cbCh2Out4";
            this.cbCh2Out4.UseVisualStyleBackColor = true;
            // 
            // cbCh2Out3
            // 
            resources.ApplyResources(this.cbCh2Out3, "cbCh2Out3");
            this.cbCh2Out3.Name = "cbCh2Out3";
            this.cbCh2Out3.UseVisualStyleBackColor = true;
            // 
            // cbCh2Out2
            // 
            resources.ApplyResources(this.cbCh2Out2, "cbCh2Out2");
            this.cbCh2Out2.Name = "cbCh2Out2";
            this.cbCh2Out2.UseVisualStyleBackColor = true;
            // 
            // cbCh2Out1
            // 
            resources.ApplyResources(this.cbCh2Out1, "cbCh2Out1");
            this.cbCh2Out1.Name = "cbCh2Out1";
            this.cbCh2Out1.UseVisualStyleBackColor = true;
            // 
            // gbCh2SensorParam
            // 
            this.gbCh2SensorParam.Controls.Add(this.label12);
            this.gbCh2SensorParam.Controls.Add(this.cbCh2SensorType);
            this.gbCh2SensorParam.Controls.Add(this.cbCh2EnableDetect);
            resources.ApplyResources(this.gbCh2SensorParam, "gbCh2SensorParam");
            this.gbCh2SensorParam.Name = "gbCh2SensorParam";
            this.gbCh2SensorParam.TabStop = false;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // cbCh2SensorType
            // 
            this.cbCh2SensorType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCh2SensorType.FormattingEnabled = true;
            this.cbCh2SensorType.Items.AddRange(new object[] {
            resources.GetString("cbCh2SensorType.Items"),
            resources.GetString("cbCh2SensorType.Items1")});
            resources.ApplyResources(this.cbCh2SensorType, "cbCh2SensorType");
            this.cbCh2SensorType.Name = "cbCh2SensorType";
            // 
            // cbCh2EnableDetect
            // 
            resources.ApplyResources(this.cbCh2EnableDetect, "cbCh2EnableDetect");
            this.cbCh2EnableDetect.Checked = true;
            this.cbCh2EnableDetect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCh2EnableDetect.Name = "cbCh2EnableDetect";
            this.cbCh2EnableDetect.UseVisualStyleBackColor = true;
            this.cbCh2EnableDetect.CheckedChanged += new System.EventHandler(this.cbCh1EnableDetect_CheckedChanged);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.gbCh3Schedule);
            this.tabPage3.Controls.Add(this.gbCh3Output);
            this.tabPage3.Controls.Add(this.gbCh3SensorParam);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // gbCh3Schedule
            // 
            this.gbCh3Schedule.Controls.Add(this.dtpCh3EverydayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3EverydayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Everyday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3SundayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3SundayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Sunday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3SaturdayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3SaturdayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Saturday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3ThursdayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3ThursdayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Thursday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3WednesdayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3WednesdayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Wednesday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3TuesdayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3TuesdayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Tuesday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3FridayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3FridayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Friday);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3MondayF);
            this.gbCh3Schedule.Controls.Add(this.dtpCh3MondayS);
            this.gbCh3Schedule.Controls.Add(this.cbCh3Monday);
            resources.ApplyResources(this.gbCh3Schedule, "gbCh3Schedule");
            this.gbCh3Schedule.Name = "gbCh3Schedule";
            this.gbCh3Schedule.TabStop = false;
            // 
            // dtpCh3EverydayF
            // 
            resources.ApplyResources(this.dtpCh3EverydayF, "dtpCh3EverydayF");
            this.dtpCh3EverydayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3EverydayF.Name = "dtpCh3EverydayF";
            this.dtpCh3EverydayF.ShowUpDown = true;
            // 
            // dtpCh3EverydayS
            // 
            resources.ApplyResources(this.dtpCh3EverydayS, "dtpCh3EverydayS");
            this.dtpCh3EverydayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3EverydayS.Name = "dtpCh3EverydayS";
            this.dtpCh3EverydayS.ShowUpDown = true;
            // 
            // cbCh3Everyday
            // 
            resources.ApplyResources(this.cbCh3Everyday, "cbCh3Everyday");
            this.cbCh3Everyday.Name = "cbCh3Everyday";
            this.cbCh3Everyday.UseVisualStyleBackColor = true;
            this.cbCh3Everyday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3SundayF
            // 
            resources.ApplyResources(this.dtpCh3SundayF, "dtpCh3SundayF");
            this.dtpCh3SundayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3SundayF.Name = "dtpCh3SundayF";
            this.dtpCh3SundayF.ShowUpDown = true;
            // 
            // dtpCh3SundayS
            // 
            resources.ApplyResources(this.dtpCh3SundayS, "dtpCh3SundayS");
            this.dtpCh3SundayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3SundayS.Name = "dtpCh3SundayS";
            this.dtpCh3SundayS.ShowUpDown = true;
            // 
            // cbCh3Sunday
            // 
            this.cbCh3Sunday.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.cbCh3Sunday, "cbCh3Sunday");
            this.cbCh3Sunday.Name = "cbCh3Sunday";
            this.cbCh3Sunday.UseVisualStyleBackColor = true;
            this.cbCh3Sunday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3SaturdayF
            // 
            resources.ApplyResources(this.dtpCh3SaturdayF, "dtpCh3SaturdayF");
            this.dtpCh3SaturdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3SaturdayF.Name = "dtpCh3SaturdayF";
            this.dtpCh3SaturdayF.ShowUpDown = true;
            // 
            // dtpCh3SaturdayS
            // 
            resources.ApplyResources(this.dtpCh3SaturdayS, "dtpCh3SaturdayS");
            this.dtpCh3SaturdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3SaturdayS.Name = "dtpCh3SaturdayS";
            this.dtpCh3SaturdayS.ShowUpDown = true;
            // 
            // cbCh3Saturday
            // 
            resources.ApplyResources(this.cbCh3Saturday, "cbCh3Saturday");
            this.cbCh3Saturday.Name = "cbCh3Saturday";
            this.cbCh3Saturday.UseVisualStyleBackColor = true;
            this.cbCh3Saturday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3ThursdayF
            // 
            resources.ApplyResources(this.dtpCh3ThursdayF, "dtpCh3ThursdayF");
            this.dtpCh3ThursdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3ThursdayF.Name = "dtpCh3ThursdayF";
            this.dtpCh3ThursdayF.ShowUpDown = true;
            // 
            // dtpCh3ThursdayS
            // 
            resources.ApplyResources(this.dtpCh3ThursdayS, "dtpCh3ThursdayS");
            this.dtpCh3ThursdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3ThursdayS.Name = "dtpCh3ThursdayS";
            this.dtpCh3ThursdayS.ShowUpDown = true;
            // 
            // cbCh3Thursday
            // 
            resources.ApplyResources(this.cbCh3Thursday, "cbCh3Thursday");
            this.cbCh3Thursday.Name = "cbCh3Thursday";
            this.cbCh3Thursday.UseVisualStyleBackColor = true;
            this.cbCh3Thursday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3WednesdayF
            // 
            resources.ApplyResources(this.dtpCh3WednesdayF, "dtpCh3WednesdayF");
            this.dtpCh3WednesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3WednesdayF.Name = "dtpCh3WednesdayF";
            this.dtpCh3WednesdayF.ShowUpDown = true;
            // 
            // dtpCh3WednesdayS
            // 
            resources.ApplyResources(this.dtpCh3WednesdayS, "dtpCh3WednesdayS");
            this.dtpCh3WednesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3WednesdayS.Name = "dtpCh3WednesdayS";
            this.dtpCh3WednesdayS.ShowUpDown = true;
            // 
            // cbCh3Wednesday
            // 
            resources.ApplyResources(this.cbCh3Wednesday, "cbCh3Wednesday");
            this.cbCh3Wednesday.Name = "cbCh3Wednesday";
            this.cbCh3Wednesday.UseVisualStyleBackColor = true;
            this.cbCh3Wednesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3TuesdayF
            // 
            resources.ApplyResources(this.dtpCh3TuesdayF, "dtpCh3TuesdayF");
            this.dtpCh3TuesdayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3TuesdayF.Name = "dtpCh3TuesdayF";
            this.dtpCh3TuesdayF.ShowUpDown = true;
            // 
            // dtpCh3TuesdayS
            // 
            resources.ApplyResources(this.dtpCh3TuesdayS, "dtpCh3TuesdayS");
            this.dtpCh3TuesdayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3TuesdayS.Name = "dtpCh3TuesdayS";
            this.dtpCh3TuesdayS.ShowUpDown = true;
            // 
            // cbCh3Tuesday
            // 
            resources.ApplyResources(this.cbCh3Tuesday, "cbCh3Tuesday");
            this.cbCh3Tuesday.Name = "cbCh3Tuesday";
            this.cbCh3Tuesday.UseVisualStyleBackColor = true;
            this.cbCh3Tuesday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3FridayF
            // 
            resources.ApplyResources(this.dtpCh3FridayF, "dtpCh3FridayF");
            this.dtpCh3FridayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3FridayF.Name = "dtpCh3FridayF";
            this.dtpCh3FridayF.ShowUpDown = true;
            // 
            // dtpCh3FridayS
            // 
            resources.ApplyResources(this.dtpCh3FridayS, "dtpCh3FridayS");
            this.dtpCh3FridayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3FridayS.Name = "dtpCh3FridayS";
            this.dtpCh3FridayS.ShowUpDown = true;
            // 
            // cbCh3Friday
            // 
            resources.ApplyResources(this.cbCh3Friday, "cbCh3Friday");
            this.cbCh3Friday.Name = "cbCh3Friday";
            this.cbCh3Friday.UseVisualStyleBackColor = true;
            this.cbCh3Friday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // dtpCh3MondayF
            // 
            resources.ApplyResources(this.dtpCh3MondayF, "dtpCh3MondayF");
            this.dtpCh3MondayF.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3MondayF.Name = "dtpCh3MondayF";
            this.dtpCh3MondayF.ShowUpDown = true;
            // 
            // dtpCh3MondayS
            // 
            resources.ApplyResources(this.dtpCh3MondayS, "dtpCh3MondayS");
            this.dtpCh3MondayS.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCh3MondayS.Name = "dtpCh3MondayS";
            this.dtpCh3MondayS.ShowUpDown = true;
            // 
            // cbCh3Monday
            // 
            resources.ApplyResources(this.cbCh3Monday, "cbCh3Monday");
            this.cbCh3Monday.Name = "cbCh3Monday";
            this.cbCh3Monday.UseVisualStyleBackColor = true;
            this.cbCh3Monday.CheckedChanged += new System.EventHandler(this.cbCh1Monday_CheckedChanged);
            // 
            // gbCh3Output
            // 
            this.gbCh3Output.Controls.Add(this.label4);
            this.gbCh3Output.Controls.Add(this.label5);
            this.gbCh3Output.Controls.Add(this.numCh3Delay);
            this.gbCh3Output.Controls.Add(this.cbCh3Out4);
            this.gbCh3Output.Controls.Add(this.cbCh3Out3);
            this.gbCh3Output.Controls.Add(this.cbCh3Out2);
            this.gbCh3Output.Controls.Add(this.cbCh3Out1);
            resources.ApplyResources(this.gbCh3Output, "gbCh3Output");
            this.gbCh3Output.Name = "gbCh3Output";
            this.gbCh3Output.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // numCh3Delay
            // 
            resources.ApplyResources(this.numCh3Delay, "numCh3Delay");
            this.numCh3Delay.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numCh3Delay.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCh3Delay.Name = "numCh3Delay";
            this.numCh3Delay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cbCh3Out4
            // 
            resources.ApplyResources(this.cbCh3Out4, "cbCh3Out4");
            this.cbCh3Out4.Name = "cbCh3Out4";
            this.cbCh3Out4.UseVisualStyleBackColor = true;
            // 
            // cbCh3Out3
            // 
            resources.ApplyResources(this.cbCh3Out3, "cbCh3Out3");
            this.cbCh3Out3.Name = "cbCh3Out3";
            this.cbCh3Out3.UseVisualStyleBackColor = true;
            // 
            // cbCh3Out2
            // 
            resources.ApplyResources(this.cbCh3Out2, "cbCh3Out2");
            this.cbCh3Out2.Name = "cbCh3Out2";
            this.cbCh3Out2.UseVisualStyleBackColor = true;
            // 
            // cbCh3Out1
            // 
            resources.ApplyResources(this.cbCh3Out1, "cbCh3Out1");
            this.cbCh3Out1.Name = "cbCh3Out1";
            this.cbCh3Out1.UseVisualStyleBackColor = true;
            // 
            // gbCh3SensorParam
            // 
            this.gbCh3SensorParam.Controls.Add(this.label6);
            this.gbCh3SensorParam.Controls.Add(this.cbCh3SensorType);
            this.gbCh3SensorParam.Controls.Add(this.cbCh3EnableDetect);
            resources.ApplyResources(this.gbCh3SensorParam, "gbCh3SensorParam");
            this.gbCh3SensorParam.Name = "gbCh3SensorParam";
            this.gbCh3SensorParam.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // cbCh3SensorType
            // 
            this.cbCh3SensorType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCh3SensorType.FormattingEnabled = true;
            this.cbCh3SensorType.Items.AddRange(new object[] {
            resources.GetString("cbCh3SensorType.Items"),
            resources.GetString("cbCh3SensorType.Items1")});
            resources.ApplyResources(this.cbCh3SensorType, "cbCh3SensorType");
            this.cbCh3SensorType.Name = "cbCh3SensorType";
            // 
            // cbCh3EnableDetect
            // 
            resources.ApplyResources(this.cbCh3EnableDetect, "cbCh3EnableDetect");
            this.cbCh3EnableDetect.Checked = true;
            this.cbCh3EnableDetect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCh3EnableDetect.Name = "cbCh3EnableDetect";
            this.cbCh3EnableDetect.UseVisualStyleBackColor = true;
            this.cbCh3EnableDetect.CheckedChanged += new System.EventHandler(this.cbCh1EnableDetect_CheckedChanged);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.gbCh4Schedule);
            this.tabPage4.Controls.Add(this.gbCh4Output);
            this.tabPage4.Controls.Add(this.gbCh4SensorParam);
            resources.ApplyResources(this.tabPage4, "tabPage4");
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker17
            // 
            resources.ApplyResources(this.dateTimePicker17, "dateTimePicker17");
            this.dateTimePicker17.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker17.Name = "dateTimePicker17";
            this.dateTimePicker17.ShowUpDown = true;
            // 
            // dateTimePicker18
            // 
            resources.ApplyResources(this.dateTimePicker18, "dateTimePicker18");
            this.dateTimePicker18.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker18.Name = "dateTimePicker18";
            this.dateTimePicker18.ShowUpDown = true;
            // 
            // checkBox19
            // 
            resources.ApplyResources(this.checkBox19, "checkBox19");
            this.checkBox19.Name = "checkBox19";
            this.checkBox19.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker19
            // 
            resources.ApplyResources(this.dateTimePicker19, "dateTimePicker19");
            this.dateTimePicker19.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker19.Name = "dateTimePicker19";
            this.dateTimePicker19.ShowUpDown = true;
            // 
            // dateTimePicker20
            // 
            resources.ApplyResources(this.dateTimePicker20, "dateTimePicker20");
            this.dateTimePicker20.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker20.Name = "dateTimePicker20";
            this.dateTimePicker20.ShowUpDown = true;
            // 
            // checkBox20
            // 
            resources.ApplyResources(this.checkBox20, "checkBox20");
            this.checkBox20.ForeColor = System.Drawing.Color.Red;
            this.checkBox20.Name = "checkBox20";
            this.checkBox20.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker21
            // 
            resources.ApplyResources(this.dateTimePicker21, "dateTimePicker21");
            this.dateTimePicker21.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker21.Name = "dateTimePicker21";
            this.dateTimePicker21.ShowUpDown = true;
            // 
            // dateTimePicker22
            // 
            resources.ApplyResources(this.dateTimePicker22, "dateTimePicker22");
            this.dateTimePicker22.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker22.Name = "dateTimePicker22";
            this.dateTimePicker22.ShowUpDown = true;
            // 
            // checkBox21
            // 
            resources.ApplyResources(this.checkBox21, "checkBox21");
            this.checkBox21.Name = "checkBox21";
            this.checkBox21.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker23
            // 
            resources.ApplyResources(this.dateTimePicker23, "dateTimePicker23");
            this.dateTimePicker23.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker23.Name = "dateTimePicker23";
            this.dateTimePicker23.ShowUpDown = true;
            // 
            // dateTimePicker24
            // 
            resources.ApplyResources(this.dateTimePicker24, "dateTimePicker24");
            this.dateTimePicker24.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker24.Name = "dateTimePicker24";
            this.dateTimePicker24.ShowUpDown = true;
            // 
            // checkBox22
            // 
            resources.ApplyResources(this.checkBox22, "checkBox22");
            this.checkBox22.Name = "checkBox22";
            this.checkBox22.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker25
            // 
            resources.ApplyResources(this.dateTimePicker25, "dateTimePicker25");
            this.dateTimePicker25.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker25.Name = "dateTimePicker25";
            this.dateTimePicker25.ShowUpDown = true;
            // 
            // dateTimePicker26
            // 
            resources.ApplyResources(this.dateTimePicker26, "dateTimePicker26");
            this.dateTimePicker26.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker26.Name = "dateTimePicker26";
            this.dateTimePicker26.ShowUpDown = true;
            // 
            // checkBox23
            // 
            resources.ApplyResources(this.checkBox23, "checkBox23");
            this.checkBox23.Name = "checkBox23";
            this.checkBox23.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker27
            // 
            resources.ApplyResources(this.dateTimePicker27, "dateTimePicker27");
            this.dateTimePicker27.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker27.Name = "dateTimePicker27";
            this.dateTimePicker27.ShowUpDown = true;
            // 
            // dateTimePicker28
            // 
            resources.ApplyResources(this.dateTimePicker28, "dateTimePicker28");
            this.dateTimePicker28.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker28.Name = "dateTimePicker28";
            this.dateTimePicker28.ShowUpDown = true;
            // 
            // checkBox24
            // 
            resources.ApplyResources(this.checkBox24, "checkBox24");
            this.checkBox24.Name = "checkBox24";
            this.checkBox24.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker29
            // 
            resources.ApplyResources(this.dateTimePicker29, "dateTimePicker29");
            this.dateTimePicker29.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker29.Name = "dateTimePicker29";
            this.dateTimePicker29.ShowUpDown = true;
            // 
            // dateTimePicker30
            // 
            resources.ApplyResources(this.dateTimePicker30, "dateTimePicker30");
            this.dateTimePicker30.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker30.Name = "dateTimePicker30";
            this.dateTimePicker30.ShowUpDown = true;
            // 
            // checkBox25
            // 
            resources.ApplyResources(this.checkBox25, "checkBox25");
            this.checkBox25.Name = "checkBox25";
            this.checkBox25.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker31
            // 
            resources.ApplyResources(this.dateTimePicker31, "dateTimePicker31");
            this.dateTimePicker31.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker31.Name = "dateTimePicker31";
            this.dateTimePicker31.ShowUpDown = true;
            // 
            // dateTimePicker32
            // 
            resources.ApplyResources(this.dateTimePicker32, "dateTimePicker32");
            this.dateTimePicker32.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker32.Name = "dateTimePicker32";
            this.dateTimePicker32.ShowUpDown = true;
            // 
            // checkBox26
            // 
            resources.ApplyResources(this.checkBox26, "checkBox26");
            this.checkBox26.Name = "checkBox26";
            this.checkBox26.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // numericUpDown3
            // 
            resources.ApplyResources(this.numericUpDown3, "numericUpDown3");
            this.numericUpDown3.Name = "numericUpDown3";
            // 
            // checkBox27
            // 
            resources.ApplyResources(this.checkBox27, "checkBox27");
            this.checkBox27.Name = "checkBox27";
            this.checkBox27.UseVisualStyleBackColor = true;
            // 
            // checkBox28
            // 
            resources.ApplyResources(this.checkBox28, "checkBox28");
            this.checkBox28.Name = "checkBox28";
            this.checkBox28.UseVisualStyleBackColor = true;
            // 
            // checkBox29
            // 
            resources.ApplyResources(this.checkBox29, "checkBox29");
            this.checkBox29.Name = "checkBox29";
            this.checkBox29.UseVisualStyleBackColor = true;
            // 
            // checkBox30
            // 
            resources.ApplyResources(this.checkBox30, "checkBox30");
            this.checkBox30.Name = "checkBox30";
            this.checkBox30.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // comboBox3
            // 
            this.comboBox3.FormattingEnabled = true;
            this.comboBox3.Items.AddRange(new object[] {
            resources.GetString("comboBox3.Items"),
            resources.GetString("comboBox3.Items1")});
            resources.ApplyResources(this.comboBox3, "comboBox3");
            this.comboBox3.Name = "comboBox3";
            // 
            // checkBox31
            // 
            resources.ApplyResources(this.checkBox31, "checkBox31");
            this.checkBox31.Name = "checkBox31";
            this.checkBox31.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker49
            // 
            resources.ApplyResources(this.dateTimePicker49, "dateTimePicker49");
            this.dateTimePicker49.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker49.Name = "dateTimePicker49";
            this.dateTimePicker49.ShowUpDown = true;
            // 
            // dateTimePicker50
            // 
            resources.ApplyResources(this.dateTimePicker50, "dateTimePicker50");
            this.dateTimePicker50.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker50.Name = "dateTimePicker50";
            this.dateTimePicker50.ShowUpDown = true;
            // 
            // checkBox45
            // 
            resources.ApplyResources(this.checkBox45, "checkBox45");
            this.checkBox45.Name = "checkBox45";
            this.checkBox45.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker51
            // 
            resources.ApplyResources(this.dateTimePicker51, "dateTimePicker51");
            this.dateTimePicker51.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker51.Name = "dateTimePicker51";
            this.dateTimePicker51.ShowUpDown = true;
            // 
            // dateTimePicker52
            // 
            resources.ApplyResources(this.dateTimePicker52, "dateTimePicker52");
            this.dateTimePicker52.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker52.Name = "dateTimePicker52";
            this.dateTimePicker52.ShowUpDown = true;
            // 
            // checkBox46
            // 
            resources.ApplyResources(this.checkBox46, "checkBox46");
            this.checkBox46.ForeColor = System.Drawing.Color.Red;
            this.checkBox46.Name = "checkBox46";
            this.checkBox46.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker53
            // 
            resources.ApplyResources(this.dateTimePicker53, "dateTimePicker53");
            this.dateTimePicker53.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker53.Name = "dateTimePicker53";
            this.dateTimePicker53.ShowUpDown = true;
            // 
            // dateTimePicker54
            // 
            resources.ApplyResources(this.dateTimePicker54, "dateTimePicker54");
            this.dateTimePicker54.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker54.Name = "dateTimePicker54";
            this.dateTimePicker54.ShowUpDown = true;
            // 
            // checkBox47
            // 
            resources.ApplyResources(this.checkBox47, "checkBox47");
            this.checkBox47.Name = "checkBox47";
            this.checkBox47.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker55
            // 
            resources.ApplyResources(this.dateTimePicker55, "dateTimePicker55");
            this.dateTimePicker55.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker55.Name = "dateTimePicker55";
            this.dateTimePicker55.ShowUpDown = true;
            // 
            // dateTimePicker56
            // 
            resources.ApplyResources(this.dateTimePicker56, "dateTimePicker56");
            this.dateTimePicker56.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker56.Name = "dateTimePicker56";
            this.dateTimePicker56.ShowUpDown = true;
            // 
            // checkBox48
            // 
            resources.ApplyResources(this.checkBox48, "checkBox48");
            this.checkBox48.Name = "checkBox48";
            this.checkBox48.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker57
            // 
            resources.ApplyResources(this.dateTimePicker57, "dateTimePicker57");
            this.dateTimePicker57.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker57.Name = "dateTimePicker57";
            this.dateTimePicker57.ShowUpDown = true;
            // 
            // dateTimePicker58
            // 
            resources.ApplyResources(this.dateTimePicker58, "dateTimePicker58");
            this.dateTimePicker58.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker58.Name = "dateTimePicker58";
            this.dateTimePicker58.ShowUpDown = true;
            // 
            // checkBox49
            // 
            resources.ApplyResources(this.checkBox49, "checkBox49");
            this.checkBox49.Name = "checkBox49";
            this.checkBox49.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker59
            // 
            resources.ApplyResources(this.dateTimePicker59, "dateTimePicker59");
            this.dateTimePicker59.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker59.Name = "dateTimePicker59";
            this.dateTimePicker59.ShowUpDown = true;
            // 
            // dateTimePicker60
            // 
            resources.ApplyResources(this.dateTimePicker60, "dateTimePicker60");
            this.dateTimePicker60.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker60.Name = "dateTimePicker60";
            this.dateTimePicker60.ShowUpDown = true;
            // 
            // checkBox50
            // 
            resources.ApplyResources(this.checkBox50, "checkBox50");
            this.checkBox50.Name = "checkBox50";
            this.checkBox50.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker61
            // 
            resources.ApplyResources(this.dateTimePicker61, "dateTimePicker61");
            this.dateTimePicker61.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker61.Name = "dateTimePicker61";
            this.dateTimePicker61.ShowUpDown = true;
            // 
            // dateTimePicker62
            // 
            resources.ApplyResources(this.dateTimePicker62, "dateTimePicker62");
            this.dateTimePicker62.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker62.Name = "dateTimePicker62";
            this.dateTimePicker62.ShowUpDown = true;
            // 
            // checkBox51
            // 
            resources.ApplyResources(this.checkBox51, "checkBox51");
            this.checkBox51.Name = "checkBox51";
            this.checkBox51.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker63
            // 
            resources.ApplyResources(this.dateTimePicker63, "dateTimePicker63");
            this.dateTimePicker63.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker63.Name = "dateTimePicker63";
            this.dateTimePicker63.ShowUpDown = true;
            // 
            // dateTimePicker64
            // 
            resources.ApplyResources(this.dateTimePicker64, "dateTimePicker64");
            this.dateTimePicker64.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker64.Name = "dateTimePicker64";
            this.dateTimePicker64.ShowUpDown = true;
            // 
            // checkBox52
            // 
            resources.ApplyResources(this.checkBox52, "checkBox52");
            this.checkBox52.Name = "checkBox52";
            this.checkBox52.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // numericUpDown5
            // 
            resources.ApplyResources(this.numericUpDown5, "numericUpDown5");
            this.numericUpDown5.Name = "numericUpDown5";
            // 
            // checkBox53
            // 
            resources.ApplyResources(this.checkBox53, "checkBox53");
            this.checkBox53.Name = "checkBox53";
            this.checkBox53.UseVisualStyleBackColor = true;
            // 
            // checkBox54
            // 
            resources.ApplyResources(this.checkBox54, "checkBox54");
            this.checkBox54.Name = "checkBox54";
            this.checkBox54.UseVisualStyleBackColor = true;
            // 
            // checkBox55
            // 
            resources.ApplyResources(this.checkBox55, "checkBox55");
            this.checkBox55.Name = "checkBox55";
            this.checkBox55.UseVisualStyleBackColor = true;
            // 
            // checkBox56
            // 
            resources.ApplyResources(this.checkBox56, "checkBox56");
            this.checkBox56.Name = "checkBox56";
            this.checkBox56.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // comboBox5
            // 
            this.comboBox5.FormattingEnabled = true;
            this.comboBox5.Items.AddRange(new object[] {
            resources.GetString("comboBox5.Items"),
            resources.GetString("comboBox5.Items1")});
            resources.ApplyResources(this.comboBox5, "comboBox5");
            this.comboBox5.Name = "comboBox5";
            // 
            // checkBox57
            // 
            resources.ApplyResources(this.checkBox57, "checkBox57");
            this.checkBox57.Name = "checkBox57";
            this.checkBox57.UseVisualStyleBackColor = true;
            // 
            // btOk
            // 
            resources.ApplyResources(this.btOk, "btOk");
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btApplyForAllCh
            // 
            resources.ApplyResources(this.btApplyForAllCh, "btApplyForAllCh");
            this.btApplyForAllCh.Name = "btApplyForAllCh";
            this.btApplyForAllCh.UseVisualStyleBackColor = true;
            this.btApplyForAllCh.Click += new System.EventHandler(this.btApplyForAllCh_Click);
            // 
            // SensorForm
            // 
            this.AcceptButton = this.btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.btApplyForAllCh);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.SensorMainTab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SensorForm";
            this.Load += new System.EventHandler(this.SensorForm_Load);
            this.gbCh4Schedule.ResumeLayout(false);
            this.gbCh4SensorParam.ResumeLayout(false);
            this.gbCh4SensorParam.PerformLayout();
            this.gbCh4Output.ResumeLayout(false);
            this.gbCh4Output.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh4Delay)).EndInit();
            this.SensorMainTab.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.gbCh1Schedule.ResumeLayout(false);
            this.gbCh1Output.ResumeLayout(false);
            this.gbCh1Output.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh1Delay)).EndInit();
            this.gbCh1SensorParam.ResumeLayout(false);
            this.gbCh1SensorParam.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.gbCh2Schedule.ResumeLayout(false);
            this.gbCh2Output.ResumeLayout(false);
            this.gbCh2Output.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh2Delay)).EndInit();
            this.gbCh2SensorParam.ResumeLayout(false);
            this.gbCh2SensorParam.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.gbCh3Schedule.ResumeLayout(false);
            this.gbCh3Output.ResumeLayout(false);
            this.gbCh3Output.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCh3Delay)).EndInit();
            this.gbCh3SensorParam.ResumeLayout(false);
            this.gbCh3SensorParam.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown5)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox gbCh4Schedule;
        private System.Windows.Forms.DateTimePicker dtpCh4EverydayF;
        private System.Windows.Forms.DateTimePicker dtpCh4EverydayS;
        private System.Windows.Forms.CheckBox cbCh4Everyday;
        private System.Windows.Forms.DateTimePicker dtpCh4SundayF;
        private System.Windows.Forms.DateTimePicker dtpCh4SundayS;
        private System.Windows.Forms.CheckBox cbCh4Sunday;
        private System.Windows.Forms.DateTimePicker dtpCh4SaturdayF;
        private System.Windows.Forms.DateTimePicker dtpCh4SaturdayS;
        private System.Windows.Forms.CheckBox cbCh4Saturday;
        private System.Windows.Forms.DateTimePicker dtpCh4ThursdayF;
        private System.Windows.Forms.DateTimePicker dtpCh4ThursdayS;
        private System.Windows.Forms.CheckBox cbCh4Thursday;
        private System.Windows.Forms.DateTimePicker dtpCh4WednesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh4WednesdayS;
        private System.Windows.Forms.CheckBox cbCh4Wednesday;
        private System.Windows.Forms.DateTimePicker dtpCh4TuesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh4TuesdayS;
        private System.Windows.Forms.CheckBox cbCh4Tuesday;
        private System.Windows.Forms.DateTimePicker dtpCh4FridayF;
        private System.Windows.Forms.DateTimePicker dtpCh4FridayS;
        private System.Windows.Forms.CheckBox cbCh4Friday;
        private System.Windows.Forms.DateTimePicker dtpCh4MondayF;
        private System.Windows.Forms.DateTimePicker dtpCh4MondayS;
        private System.Windows.Forms.CheckBox cbCh4Monday;
        private System.Windows.Forms.GroupBox gbCh4SensorParam;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbCh4SensorType;
        private System.Windows.Forms.CheckBox cbCh4EnableDetect;
        private System.Windows.Forms.GroupBox gbCh4Output;
        private System.Windows.Forms.CheckBox cbCh4Out3;
        private System.Windows.Forms.CheckBox cbCh4Out2;
        private System.Windows.Forms.CheckBox cbCh4Out1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numCh4Delay;
        private System.Windows.Forms.CheckBox cbCh4Out4;
        private System.Windows.Forms.TabControl SensorMainTab;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.GroupBox gbCh1Schedule;
        private System.Windows.Forms.DateTimePicker dtpCh1EverydayF;
        private System.Windows.Forms.DateTimePicker dtpCh1EverydayS;
        private System.Windows.Forms.CheckBox cbCh1Everyday;
        private System.Windows.Forms.DateTimePicker dtpCh1SundayF;
        private System.Windows.Forms.DateTimePicker dtpCh1SundayS;
        private System.Windows.Forms.CheckBox cbCh1Sunday;
        private System.Windows.Forms.DateTimePicker dtpCh1SaturdayF;
        private System.Windows.Forms.DateTimePicker dtpCh1SaturdayS;
        private System.Windows.Forms.CheckBox cbCh1Saturday;
        private System.Windows.Forms.DateTimePicker dtpCh1ThursdayF;
        private System.Windows.Forms.DateTimePicker dtpCh1ThursdayS;
        private System.Windows.Forms.CheckBox cbCh1Thursday;
        private System.Windows.Forms.DateTimePicker dtpCh1WednesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh1WednesdayS;
        private System.Windows.Forms.CheckBox cbCh1Wednesday;
        private System.Windows.Forms.DateTimePicker dtpCh1TuesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh1TuesdayS;
        private System.Windows.Forms.CheckBox cbCh1Tuesday;
        private System.Windows.Forms.DateTimePicker dtpCh1FridayF;
        private System.Windows.Forms.DateTimePicker dtpCh1FridayS;
        private System.Windows.Forms.CheckBox cbCh1Friday;
        private System.Windows.Forms.DateTimePicker dtpCh1MondayF;
        private System.Windows.Forms.DateTimePicker dtpCh1MondayS;
        private System.Windows.Forms.CheckBox cbCh1Monday;
        private System.Windows.Forms.GroupBox gbCh1Output;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.NumericUpDown numCh1Delay;
        private System.Windows.Forms.CheckBox cbCh1Out4;
        private System.Windows.Forms.CheckBox cbCh1Out3;
        private System.Windows.Forms.CheckBox cbCh1Out2;
        private System.Windows.Forms.CheckBox cbCh1Out1;
        private System.Windows.Forms.GroupBox gbCh1SensorParam;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.ComboBox cbCh1SensorType;
        private System.Windows.Forms.CheckBox cbCh1EnableDetect;
        private System.Windows.Forms.GroupBox gbCh2Schedule;
        private System.Windows.Forms.DateTimePicker dtpCh2EverydayF;
        private System.Windows.Forms.DateTimePicker dtpCh2EverydayS;
        private System.Windows.Forms.CheckBox cbCh2Everyday;
        private System.Windows.Forms.DateTimePicker dtpCh2SundayF;
        private System.Windows.Forms.DateTimePicker dtpCh2SundayS;
        private System.Windows.Forms.CheckBox cbCh2Sunday;
        private System.Windows.Forms.DateTimePicker dtpCh2SaturdayF;
        private System.Windows.Forms.DateTimePicker dtpCh2SaturdayS;
        private System.Windows.Forms.CheckBox cbCh2Saturday;
        private System.Windows.Forms.DateTimePicker dtpCh2ThursdayF;
        private System.Windows.Forms.DateTimePicker dtpCh2ThursdayS;
        private System.Windows.Forms.CheckBox cbCh2Thursday;
        private System.Windows.Forms.DateTimePicker dtpCh2WednesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh2WednesdayS;
        private System.Windows.Forms.CheckBox cbCh2Wednesday;
        private System.Windows.Forms.DateTimePicker dtpCh2TuesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh2TuesdayS;
        private System.Windows.Forms.CheckBox cbCh2Tuesday;
        private System.Windows.Forms.DateTimePicker dtpCh2FridayF;
        private System.Windows.Forms.DateTimePicker dtpCh2FridayS;
        private System.Windows.Forms.CheckBox cbCh2Friday;
        private System.Windows.Forms.DateTimePicker dtpCh2MondayF;
        private System.Windows.Forms.DateTimePicker dtpCh2MondayS;
        private System.Windows.Forms.CheckBox cbCh2Monday;
        private System.Windows.Forms.GroupBox gbCh2Output;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown numCh2Delay;
        private System.Windows.Forms.CheckBox cbCh2Out4;
        private System.Windows.Forms.CheckBox cbCh2Out3;
        private System.Windows.Forms.CheckBox cbCh2Out2;
        private System.Windows.Forms.CheckBox cbCh2Out1;
        private System.Windows.Forms.GroupBox gbCh2SensorParam;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cbCh2SensorType;
        private System.Windows.Forms.CheckBox cbCh2EnableDetect;
        private System.Windows.Forms.GroupBox gbCh3Schedule;
        private System.Windows.Forms.DateTimePicker dtpCh3EverydayF;
        private System.Windows.Forms.DateTimePicker dtpCh3EverydayS;
        private System.Windows.Forms.CheckBox cbCh3Everyday;
        private System.Windows.Forms.DateTimePicker dtpCh3SundayF;
        private System.Windows.Forms.DateTimePicker dtpCh3SundayS;
        private System.Windows.Forms.CheckBox cbCh3Sunday;
        private System.Windows.Forms.DateTimePicker dtpCh3SaturdayF;
        private System.Windows.Forms.DateTimePicker dtpCh3SaturdayS;
        private System.Windows.Forms.CheckBox cbCh3Saturday;
        private System.Windows.Forms.DateTimePicker dtpCh3ThursdayF;
        private System.Windows.Forms.DateTimePicker dtpCh3ThursdayS;
        private System.Windows.Forms.CheckBox cbCh3Thursday;
        private System.Windows.Forms.DateTimePicker dtpCh3WednesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh3WednesdayS;
        private System.Windows.Forms.CheckBox cbCh3Wednesday;
        private System.Windows.Forms.DateTimePicker dtpCh3TuesdayF;
        private System.Windows.Forms.DateTimePicker dtpCh3TuesdayS;
        private System.Windows.Forms.CheckBox cbCh3Tuesday;
        private System.Windows.Forms.DateTimePicker dtpCh3FridayF;
        private System.Windows.Forms.DateTimePicker dtpCh3FridayS;
        private System.Windows.Forms.CheckBox cbCh3Friday;
        private System.Windows.Forms.DateTimePicker dtpCh3MondayF;
        private System.Windows.Forms.DateTimePicker dtpCh3MondayS;
        private System.Windows.Forms.CheckBox cbCh3Monday;
        private System.Windows.Forms.GroupBox gbCh3Output;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numCh3Delay;
        private System.Windows.Forms.CheckBox cbCh3Out4;
        private System.Windows.Forms.CheckBox cbCh3Out3;
        private System.Windows.Forms.CheckBox cbCh3Out2;
        private System.Windows.Forms.CheckBox cbCh3Out1;
        private System.Windows.Forms.GroupBox gbCh3SensorParam;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cbCh3SensorType;
        private System.Windows.Forms.CheckBox cbCh3EnableDetect;
        private System.Windows.Forms.DateTimePicker dateTimePicker17;
        private System.Windows.Forms.DateTimePicker dateTimePicker18;
        private System.Windows.Forms.CheckBox checkBox19;
        private System.Windows.Forms.DateTimePicker dateTimePicker19;
        private System.Windows.Forms.DateTimePicker dateTimePicker20;
        private System.Windows.Forms.CheckBox checkBox20;
        private System.Windows.Forms.DateTimePicker dateTimePicker21;
        private System.Windows.Forms.DateTimePicker dateTimePicker22;
        private System.Windows.Forms.CheckBox checkBox21;
        private System.Windows.Forms.DateTimePicker dateTimePicker23;
        private System.Windows.Forms.DateTimePicker dateTimePicker24;
        private System.Windows.Forms.CheckBox checkBox22;
        private System.Windows.Forms.DateTimePicker dateTimePicker25;
        private System.Windows.Forms.DateTimePicker dateTimePicker26;
        private System.Windows.Forms.CheckBox checkBox23;
        private System.Windows.Forms.DateTimePicker dateTimePicker27;
        private System.Windows.Forms.DateTimePicker dateTimePicker28;
        private System.Windows.Forms.CheckBox checkBox24;
        private System.Windows.Forms.DateTimePicker dateTimePicker29;
        private System.Windows.Forms.DateTimePicker dateTimePicker30;
        private System.Windows.Forms.CheckBox checkBox25;
        private System.Windows.Forms.DateTimePicker dateTimePicker31;
        private System.Windows.Forms.DateTimePicker dateTimePicker32;
        private System.Windows.Forms.CheckBox checkBox26;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDown3;
        private System.Windows.Forms.CheckBox checkBox27;
        private System.Windows.Forms.CheckBox checkBox28;
        private System.Windows.Forms.CheckBox checkBox29;
        private System.Windows.Forms.CheckBox checkBox30;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox comboBox3;
        private System.Windows.Forms.CheckBox checkBox31;
        private System.Windows.Forms.DateTimePicker dateTimePicker49;
        private System.Windows.Forms.DateTimePicker dateTimePicker50;
        private System.Windows.Forms.CheckBox checkBox45;
        private System.Windows.Forms.DateTimePicker dateTimePicker51;
        private System.Windows.Forms.DateTimePicker dateTimePicker52;
        private System.Windows.Forms.CheckBox checkBox46;
        private System.Windows.Forms.DateTimePicker dateTimePicker53;
        private System.Windows.Forms.DateTimePicker dateTimePicker54;
        private System.Windows.Forms.CheckBox checkBox47;
        private System.Windows.Forms.DateTimePicker dateTimePicker55;
        private System.Windows.Forms.DateTimePicker dateTimePicker56;
        private System.Windows.Forms.CheckBox checkBox48;
        private System.Windows.Forms.DateTimePicker dateTimePicker57;
        private System.Windows.Forms.DateTimePicker dateTimePicker58;
        private System.Windows.Forms.CheckBox checkBox49;
        private System.Windows.Forms.DateTimePicker dateTimePicker59;
        private System.Windows.Forms.DateTimePicker dateTimePicker60;
        private System.Windows.Forms.CheckBox checkBox50;
        private System.Windows.Forms.DateTimePicker dateTimePicker61;
        private System.Windows.Forms.DateTimePicker dateTimePicker62;
        private System.Windows.Forms.CheckBox checkBox51;
        private System.Windows.Forms.DateTimePicker dateTimePicker63;
        private System.Windows.Forms.DateTimePicker dateTimePicker64;
        private System.Windows.Forms.CheckBox checkBox52;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.NumericUpDown numericUpDown5;
        private System.Windows.Forms.CheckBox checkBox53;
        private System.Windows.Forms.CheckBox checkBox54;
        private System.Windows.Forms.CheckBox checkBox55;
        private System.Windows.Forms.CheckBox checkBox56;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ComboBox comboBox5;
        private System.Windows.Forms.CheckBox checkBox57;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btApplyForAllCh;
    }
}
