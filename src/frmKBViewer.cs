/*
 * A maintenance form for a tree of knowledge-base topics, with a rich-text editor for the selected
 * topic's body. On load, all KBItem rows are fetched through WSLayer and nested by ParentItemID
 * into UTItem, where each node's Key is its KBItemID. Bodies are held in dsKBItemContent: a body
 * is fetched the first time its topic is selected, and the screen text is written back to that
 * cache when the selection changes and on save. RTBViewer.Tag carries the key of the topic on
 * screen. Saving rebuilds the KBItem rows from the tree order and uploads both datasets. In mode
 * "B" a save also binds the active topic to a control name.
 */
namespace DormeVan.WinKB
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using Infragistics.Win.UltraWinTree;

	public class frmKBViewer : DormeVan.WinMain.frmBase
	{
		/// <summary>
		/// Holds two toolbars in a fixed order: index 0 is the format toolbar and index 1 is the
		/// Save/Close toolbar. SetDefaultValue hides them by index, so the order in
		/// InitializeComponent matters.
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager UTM;
		#region UI Design

        private System.Windows.Forms.Panel frmKBEdit_Fill_Panel;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmKBEdit_Toolbars_Dock_Area_Left;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmKBEdit_Toolbars_Dock_Area_Right;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmKBEdit_Toolbars_Dock_Area_Top;
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmKBEdit_Toolbars_Dock_Area_Bottom;
		#endregion
		private System.Windows.Forms.RichTextBox RTBViewer;
		private Infragistics.Win.UltraWinTree.UltraTree UTItem;
		private System.Windows.Forms.ContextMenu CMTree;
		private System.Windows.Forms.MenuItem MINewItem;
		private System.Windows.Forms.MenuItem MINewSubItem;
		private System.Windows.Forms.MenuItem MIDeleteItem;
		private System.Windows.Forms.MenuItem MIRename;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ImageList imgList1;
		private Infragistics.Win.UltraWinStatusBar.UltraStatusBar ultraStatusBar1;

		private System.ComponentModel.IContainer components;

		//从数据库中获取结构树
		private DataSet dsKBItem;
		/// <summary>
		/// Body cache, keyed by KBItemID. Rows are added, imported or marked deleted as topics are
		/// shown, edited or removed, and the whole set is uploaded by SaveAll.
		/// </summary>
		private DataSet dsKBItemContent = new DormeVan.Common.Data.KBItemContentData();
		/// <summary>
		/// "V" makes the form read-only and "B" makes SaveAll bind a topic to controlName. Any
		/// other value allows editing. SaveAll clears it after a successful binding.
		/// </summary>
		private string mode;
		/// <summary>
		/// Set from parm2 only in mode "B". It is the ControlName that SaveAll looks up or inserts.
		/// </summary>
		private string controlName;
		/// <summary>
		/// Shared between the drag handlers: DragOver records the target node and line position in
		/// it, and DragDrop reads them back.
		/// </summary>
		UltraTree_DropHightLight_DrawFilter_Class UltraTree_DropHightLight_DrawFilter = new UltraTree_DropHightLight_DrawFilter_Class();
		/// <summary>
		/// True while UpdateToolbar writes the selection's attributes into the tools, so
		/// UTM_ToolValueChanged does not apply those values back to the text.
		/// </summary>
		private bool isUpdatingToolbar = false;

		public frmKBViewer()
		{
			InitializeComponent();
			// Assigned after InitializeComponent, because UTItem only exists once that call has
			// run.
			this.UTItem.DrawFilter = UltraTree_DropHightLight_DrawFilter;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Each tool is created twice. One instance sits on a toolbar, and the other in UTM.Tools
		/// carries the shared caption and image. Appearance Image numbers index imgList1. The tool
		/// keys must match the strings switched on in UTM_ToolClick, UTM_ToolValueChanged and
		/// UpdateToolbar.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infragistics.Win.UltraWinToolbars.OptionSet optionSet1 = new Infragistics.Win.UltraWinToolbars.OptionSet("OSAlign");
			Infragistics.Win.UltraWinToolbars.UltraToolbar UTB_Format = new Infragistics.Win.UltraWinToolbars.UltraToolbar("ToolbarFormat");
			Infragistics.Win.UltraWinToolbars.FontListTool CBFontList = new Infragistics.Win.UltraWinToolbars.FontListTool("CBFontList");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool CBFontSize = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("CBFontSize");
			Infragistics.Win.UltraWinToolbars.PopupColorPickerTool PCPFontColor = new Infragistics.Win.UltraWinToolbars.PopupColorPickerTool("PCPFontColor");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBBold = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBBold", "");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBItalic = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBItalic", "");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBUnderline = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBUnderline", "");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBStrikeout = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBStrikeout", "");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBLeft = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBLeft", "OSAlign");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBCenter = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBCenter", "OSAlign");
			Infragistics.Win.UltraWinToolbars.StateButtonTool SBRight = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBRight", "OSAlign");
			Infragistics.Win.UltraWinToolbars.UltraToolbar UTB_Control = new Infragistics.Win.UltraWinToolbars.UltraToolbar("ToolBarControl");
			Infragistics.Win.UltraWinToolbars.ButtonTool btnSave = new Infragistics.Win.UltraWinToolbars.ButtonTool("BTSave");
			Infragistics.Win.UltraWinToolbars.ButtonTool btnClose = new Infragistics.Win.UltraWinToolbars.ButtonTool("BTClose");
			Infragistics.Win.UltraWinToolbars.FontListTool fontListTool2 = new Infragistics.Win.UltraWinToolbars.FontListTool("CBFontList");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool comboBoxTool1 = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("CBFontSize");
			Infragistics.Win.ValueList valueList1 = new Infragistics.Win.ValueList(0);
			Infragistics.Win.ValueListItem valueListItem1 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem2 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem3 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem4 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem5 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem6 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem7 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem8 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem9 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem10 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem11 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem12 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem13 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem14 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem15 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.ValueListItem valueListItem16 = new Infragistics.Win.ValueListItem();
			Infragistics.Win.UltraWinToolbars.PopupColorPickerTool ultraToolColor1 = new Infragistics.Win.UltraWinToolbars.PopupColorPickerTool("PCPBackColor");
			Infragistics.Win.UltraWinToolbars.PopupColorPickerTool ultraToolColor2 = new Infragistics.Win.UltraWinToolbars.PopupColorPickerTool("PCPFontColor");
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState1 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBBold", "");
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState2 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBItalic", "");
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.ButtonTool btnSave2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("BTSave");
			Infragistics.Win.UltraWinToolbars.ButtonTool ultraToolClose = new Infragistics.Win.UltraWinToolbars.ButtonTool("BTClose");
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState3 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBUnderline", "");
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState4 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBStrikeout", "");
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState5 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBLeft", "OSAlign");
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState6 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBCenter", "OSAlign");
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinToolbars.StateButtonTool ultraToolState7 = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SBRight", "OSAlign");
			Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmKBViewer));
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel2 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel3 = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel();
			this.UTM = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this.imgList1 = new System.Windows.Forms.ImageList(this.components);
            this.frmKBEdit_Fill_Panel = new System.Windows.Forms.Panel();
			this.RTBViewer = new System.Windows.Forms.RichTextBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.UTItem = new Infragistics.Win.UltraWinTree.UltraTree();
			this.CMTree = new System.Windows.Forms.ContextMenu();
			this.MINewItem = new System.Windows.Forms.MenuItem();
			this.MINewSubItem = new System.Windows.Forms.MenuItem();
			this.MIDeleteItem = new System.Windows.Forms.MenuItem();
			this.MIRename = new System.Windows.Forms.MenuItem();
			this.ultraStatusBar1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this._frmKBEdit_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmKBEdit_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmKBEdit_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmKBEdit_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			((System.ComponentModel.ISupportInitialize)(this.UTM)).BeginInit();
            this.frmKBEdit_Fill_Panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.UTItem)).BeginInit();
			this.SuspendLayout();
			// 
			// UTM
			// 
			this.UTM.DesignerFlags = 1;
			this.UTM.DockWithinContainer = this;
			this.UTM.ImageListSmall = this.imgList1;
			this.UTM.OptionSets.Add(optionSet1);
			this.UTM.ShowFullMenusDelay = 500;
			UTB_Format.DockedColumn = 1;
			UTB_Format.DockedRow = 0;
			UTB_Format.FloatingSize = new System.Drawing.Size(460, 22);
			UTB_Format.Text = "ToolbarFormat";
			CBFontSize.InstanceProps.Width = 72;
			UTB_Format.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
																						   CBFontList,
																						   CBFontSize,
																						   PCPFontColor,
																						   SBBold,
																						   SBItalic,
																						   SBUnderline,
																						   SBStrikeout,
																						   SBLeft,
																						   SBCenter,
																						   SBRight});
			UTB_Control.DockedColumn = 0;
			UTB_Control.DockedRow = 0;
			UTB_Control.Text = "ToolBarControl";
			UTB_Control.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
																							btnSave,
																							btnClose});
			this.UTM.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
																								UTB_Format,
																								UTB_Control});
			fontListTool2.SharedProps.Caption = "CBFontList";
			comboBoxTool1.SharedProps.Caption = "CBFontSize";
			valueList1.DropDownListMinWidth = 0;
			valueListItem1.DataValue = "8";
			valueListItem1.DisplayText = "8";
			valueListItem2.DataValue = "9";
			valueListItem2.DisplayText = "9";
			valueListItem3.DataValue = "10";
			valueListItem3.DisplayText = "10";
			valueListItem4.DataValue = "11";
			valueListItem4.DisplayText = "11";
			valueListItem5.DataValue = "12";
			valueListItem5.DisplayText = "12";
			valueListItem6.DataValue = "14";
			valueListItem6.DisplayText = "14";
			valueListItem7.DataValue = "16";
			valueListItem7.DisplayText = "16";
			valueListItem8.DataValue = "18";
			valueListItem8.DisplayText = "18";
			valueListItem9.DataValue = "20";
			valueListItem9.DisplayText = "20";
			valueListItem10.DataValue = "22";
			valueListItem10.DisplayText = "22";
			valueListItem11.DataValue = "24";
			valueListItem11.DisplayText = "24";
			valueListItem12.DataValue = "26";
			valueListItem12.DisplayText = "26";
			valueListItem13.DataValue = "28";
			valueListItem13.DisplayText = "28";
			valueListItem14.DataValue = "36";
			valueListItem14.DisplayText = "36";
			valueListItem15.DataValue = "48";
			valueListItem15.DisplayText = "48";
			valueListItem16.DataValue = "72";
			valueListItem16.DisplayText = "72";
			valueList1.ValueListItems.Add(valueListItem1);
			valueList1.ValueListItems.Add(valueListItem2);
			valueList1.ValueListItems.Add(valueListItem3);
			valueList1.ValueListItems.Add(valueListItem4);
			valueList1.ValueListItems.Add(valueListItem5);
			valueList1.ValueListItems.Add(valueListItem6);
			valueList1.ValueListItems.Add(valueListItem7);
			valueList1.ValueListItems.Add(valueListItem8);
			valueList1.ValueListItems.Add(valueListItem9);
			valueList1.ValueListItems.Add(valueListItem10);
			valueList1.ValueListItems.Add(valueListItem11);
			valueList1.ValueListItems.Add(valueListItem12);
			valueList1.ValueListItems.Add(valueListItem13);
			valueList1.ValueListItems.Add(valueListItem14);
			valueList1.ValueListItems.Add(valueListItem15);
			valueList1.ValueListItems.Add(valueListItem16);
			comboBoxTool1.ValueList = valueList1;
			ultraToolColor1.SharedProps.Caption = "PCPBackColor";
			ultraToolColor2.SharedProps.Caption = "PCPFontColor";
			appearance1.Image = 0;
			ultraToolState1.SharedProps.AppearancesSmall.Appearance = appearance1;
			ultraToolState1.SharedProps.Caption = "Bold";
			ultraToolState1.SharedProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
			appearance2.Image = 1;
			ultraToolState2.SharedProps.AppearancesSmall.Appearance = appearance2;
			ultraToolState2.SharedProps.Caption = "Italic";
			ultraToolState2.SharedProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageOnlyOnToolbars;
			btnSave2.SharedProps.Caption = "保存";
			btnSave2.SharedProps.CustomizerCaption = "保存";
			btnSave2.SharedProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.TextOnlyAlways;
			ultraToolClose.SharedProps.Caption = "关闭";
			ultraToolClose.SharedProps.CustomizerCaption = "关闭";
			ultraToolClose.SharedProps.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.TextOnlyAlways;
			appearance3.Image = 2;
			ultraToolState3.SharedProps.AppearancesSmall.Appearance = appearance3;
			ultraToolState3.SharedProps.Caption = "Underline";
			appearance4.Image = 3;
			ultraToolState4.SharedProps.AppearancesSmall.Appearance = appearance4;
			ultraToolState4.SharedProps.Caption = "Strikeout";
			ultraToolState5.OptionSetKey = "OSAlign";
			appearance5.Image = 4;
			ultraToolState5.SharedProps.AppearancesSmall.Appearance = appearance5;
			ultraToolState5.SharedProps.Caption = "Left";
			ultraToolState6.OptionSetKey = "OSAlign";
			appearance6.Image = 5;
			ultraToolState6.SharedProps.AppearancesSmall.Appearance = appearance6;
			ultraToolState6.SharedProps.Caption = "Center";
			ultraToolState7.OptionSetKey = "OSAlign";
			appearance7.Image = 6;
			ultraToolState7.SharedProps.AppearancesSmall.Appearance = appearance7;
			ultraToolState7.SharedProps.Caption = "Right";
			this.UTM.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
																						 fontListTool2,
																						 comboBoxTool1,
																						 ultraToolColor1,
																						 ultraToolColor2,
																						 ultraToolState1,
																						 ultraToolState2,
																						 btnSave2,
																						 ultraToolClose,
																						 ultraToolState3,
																						 ultraToolState4,
																						 ultraToolState5,
																						 ultraToolState6,
																						 ultraToolState7});
			this.UTM.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.UTM_ToolClick);
			this.UTM.ToolValueChanged += new Infragistics.Win.UltraWinToolbars.ToolEventHandler(this.UTM_ToolValueChanged);
			// 
			// imgList1
			// 
			this.imgList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imgList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imgList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList1.ImageStream")));
			this.imgList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// frmKBEdit_Fill_Panel
			// 
            this.frmKBEdit_Fill_Panel.Controls.Add(this.RTBViewer);
            this.frmKBEdit_Fill_Panel.Controls.Add(this.splitter1);
            this.frmKBEdit_Fill_Panel.Controls.Add(this.UTItem);
            this.frmKBEdit_Fill_Panel.Controls.Add(this.ultraStatusBar1);
            this.frmKBEdit_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
            this.frmKBEdit_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.frmKBEdit_Fill_Panel.Location = new System.Drawing.Point(0, 24);
            this.frmKBEdit_Fill_Panel.Name = "frmKBEdit_Fill_Panel";
            this.frmKBEdit_Fill_Panel.Size = new System.Drawing.Size(792, 474);
            this.frmKBEdit_Fill_Panel.TabIndex = 0;
			// 
			// RTBViewer
			// 
			this.RTBViewer.AcceptsTab = true;
			this.RTBViewer.AllowDrop = true;
			this.RTBViewer.BackColor = System.Drawing.SystemColors.Info;
			this.RTBViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.RTBViewer.HideSelection = false;
			this.RTBViewer.Location = new System.Drawing.Point(159, 0);
			this.RTBViewer.Name = "RTBViewer";
			this.RTBViewer.ShowSelectionMargin = true;
			this.RTBViewer.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedBoth;
			this.RTBViewer.Size = new System.Drawing.Size(633, 451);
			this.RTBViewer.TabIndex = 0;
			this.RTBViewer.Text = "";
			this.RTBViewer.SelectionChanged += new System.EventHandler(this.RTBViewer_SelectionChanged);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(156, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 451);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// UTItem
			// 
			this.UTItem.AllowDrop = true;
			appearance8.BackColor = System.Drawing.SystemColors.Info;
			this.UTItem.Appearance = appearance8;
			this.UTItem.ContextMenu = this.CMTree;
			this.UTItem.Dock = System.Windows.Forms.DockStyle.Left;
			this.UTItem.HideSelection = false;
			this.UTItem.Location = new System.Drawing.Point(0, 0);
			this.UTItem.Name = "UTItem";
			this.UTItem.Size = new System.Drawing.Size(156, 451);
			this.UTItem.TabIndex = 1;
			this.UTItem.TabStop = false;
			this.UTItem.DragOver += new System.Windows.Forms.DragEventHandler(this.UTItem_DragOver);
			this.UTItem.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(this.UTItem_AfterSelect);
			this.UTItem.SelectionDragStart += new System.EventHandler(this.UTItem_SelectionDragStart);
			this.UTItem.DragDrop += new System.Windows.Forms.DragEventHandler(this.UTItem_DragDrop);
			this.UTItem.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.UTItem_QueryContinueDrag);
			this.UTItem.DragLeave += new System.EventHandler(this.UTItem_DragLeave);
			// 
			// CMTree
			// 
			this.CMTree.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.MINewItem,
																				   this.MINewSubItem,
																				   this.MIDeleteItem,
																				   this.MIRename});
			// 
			// MINewItem
			// 
			this.MINewItem.Index = 0;
			this.MINewItem.Text = "新增同级项";
			this.MINewItem.Click += new System.EventHandler(this.MINewItem_Click);
			// 
			// MINewSubItem
			// 
			this.MINewSubItem.Index = 1;
			this.MINewSubItem.Text = "新增子项";
			this.MINewSubItem.Click += new System.EventHandler(this.MINewSubItem_Click);
			// 
			// MIDeleteItem
			// 
			this.MIDeleteItem.Index = 2;
			this.MIDeleteItem.Text = "删除项";
			this.MIDeleteItem.Click += new System.EventHandler(this.MIDeleteItem_Click);
			// 
			// MIRename
			// 
			this.MIRename.Index = 3;
			this.MIRename.Text = "重命名";
			this.MIRename.Click += new System.EventHandler(this.MIRename_Click);
			// 
			// ultraStatusBar1
			// 
			this.ultraStatusBar1.Location = new System.Drawing.Point(0, 451);
			this.ultraStatusBar1.Name = "ultraStatusBar1";
			ultraStatusPanel1.Width = 400;
			ultraStatusPanel3.Key = "PNLPosition";
			ultraStatusPanel3.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Adjustable;
			ultraStatusPanel3.Text = "行 1       列 1";
			this.ultraStatusBar1.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {
																											   ultraStatusPanel1,
																											   ultraStatusPanel2,
																											   ultraStatusPanel3});
			this.ultraStatusBar1.Size = new System.Drawing.Size(792, 23);
			this.ultraStatusBar1.TabIndex = 3;
			// 
			// _frmKBEdit_Toolbars_Dock_Area_Left
			// 
            this._frmKBEdit_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grip;
            this._frmKBEdit_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
            this._frmKBEdit_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._frmKBEdit_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmKBEdit_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 24);
            this._frmKBEdit_Toolbars_Dock_Area_Left.Name = "_frmKBEdit_Toolbars_Dock_Area_Left";
            this._frmKBEdit_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 474);
            this._frmKBEdit_Toolbars_Dock_Area_Left.ToolbarsManager = this.UTM;
			// 
			// _frmKBEdit_Toolbars_Dock_Area_Right
			// 
            this._frmKBEdit_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grip;
            this._frmKBEdit_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
            this._frmKBEdit_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._frmKBEdit_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmKBEdit_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(792, 24);
            this._frmKBEdit_Toolbars_Dock_Area_Right.Name = "_frmKBEdit_Toolbars_Dock_Area_Right";
            this._frmKBEdit_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 474);
            this._frmKBEdit_Toolbars_Dock_Area_Right.ToolbarsManager = this.UTM;
			// 
			// _frmKBEdit_Toolbars_Dock_Area_Top
			// 
            this._frmKBEdit_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grip;
            this._frmKBEdit_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
            this._frmKBEdit_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._frmKBEdit_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmKBEdit_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._frmKBEdit_Toolbars_Dock_Area_Top.Name = "_frmKBEdit_Toolbars_Dock_Area_Top";
            this._frmKBEdit_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(792, 24);
            this._frmKBEdit_Toolbars_Dock_Area_Top.ToolbarsManager = this.UTM;
			// 
			// _frmKBEdit_Toolbars_Dock_Area_Bottom
			// 
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grip;
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 498);
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.Name = "_frmKBEdit_Toolbars_Dock_Area_Bottom";
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(792, 0);
            this._frmKBEdit_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.UTM;
			// 
			// frmKBViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 498);
            this.Controls.Add(this.frmKBEdit_Fill_Panel);
            this.Controls.Add(this._frmKBEdit_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._frmKBEdit_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._frmKBEdit_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._frmKBEdit_Toolbars_Dock_Area_Bottom);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmKBViewer";
			this.Text = "知识管理";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.frmKBViewer_Load);
			((System.ComponentModel.ISupportInitialize)(this.UTM)).EndInit();
            this.frmKBEdit_Fill_Panel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.UTItem)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for OLE drag-and-drop, which the tree
		/// uses through DoDragDrop.
		/// </summary>
		[STAThreadAttribute]
		private static void Main(string[] args) 
		{
			// The start hands its arguments on as the opener would: the mode, then the topic key
			// or control name.
			frmKBViewer form = new frmKBViewer();
			if (args.Length > 0) form.parm1 = args[0];
			if (args.Length > 1) form.parm2 = args[1];
			System.Windows.Forms.Application.Run(form);
		}

		/// <summary>
		/// InitControl must run first, because SetDefaultValue branches on the mode it sets.
		/// </summary>
		private void frmKBViewer_Load(object sender, System.EventArgs e)
		{
			InitControl();
			SetDefaultValue();
		}

		private void InitControl()
		{
            // With no mode argument, the result of IsVIPClient picks "M" (editable) or "V"
            // (read-only). The else pairs with the inner if.
            mode = DormeVan.Common.GHelper.GetDBString(parm1);
            if (mode == null || mode == "")
                if (DormeVan.WinMain.Helper.IsVIPClient())
                    mode = "M";
                else
                    mode = "V";
		}

		private void SetDefaultValue()
		{
			try
			{
                // Every item is loaded at once and ordered by SN, the per-level sequence number
                // that SaveNodes writes.
                dsKBItem = WSLayer.GetKBItemByCondition(" WHERE 1=1 ORDER BY SN");
				BuildKBItemTree();
				// Selecting the node fires UTItem_AfterSelect, which loads its body. Expanding
				// each ancestor makes it visible. Editing is then shut off by making the text
				// read-only, hiding both toolbars, and removing the tree's context menu and drop
				// target.
				if(mode == "V")
				{
                    string key = DormeVan.Common.GHelper.GetDBString(parm2);
					UltraTreeNode node = UTItem.GetNodeByKey(key);
					if(node != null)
					{
						node.Selected = true;
						for(UltraTreeNode n = node.Parent;n != null;n = n.Parent)
							n.Expanded = true;
					}
					RTBViewer.ReadOnly = true;
					UTM.Toolbars[0].Visible = false;
					UTM.Toolbars[1].Visible = false;
					this.UTItem.ContextMenu = null;
					this.UTItem.AllowDrop = false;
				}
                else if (mode == "B")
                {
                    controlName = DormeVan.Common.GHelper.GetDBString(parm2);
                }
			}
			catch(Exception ep)
			{
				// The failure is reported with the operator id and rethrown, so the load does not
				// carry on with a half-built tree.
				WinMain.WebServicesLayer.ReportException("Operator:"+WinMain.frmMain.operatorID+ep.ToString());
				throw ep;
			}
		}
		
		/// <summary>
		/// Roots are the rows whose ParentItemID is NULL, and AddNode fills in their subtrees. A
		/// row whose parent chain never reaches a NULL root is never shown.
		/// </summary>
		private void BuildKBItemTree()
		{
			try
			{
				UTItem.Nodes.Clear();
				DataRow[] Rows = dsKBItem.Tables["KBItem"].Select("ParentItemID IS NULL");
				foreach(DataRow row in Rows)
				{
					UltraTreeNode node=new UltraTreeNode();
                    node.Key = DormeVan.Common.GHelper.GetDBString(row["KBItemID"]);
                    node.Text = DormeVan.Common.GHelper.GetDBString(row["ItemName"]);

					UTItem.Nodes.Add(node);
					AddNode(node);
				}
			}
			catch(Exception ep)
			{
				WinMain.WebServicesLayer.ReportException("Operator:"+WinMain.frmMain.operatorID+ep.ToString());
				throw ep;
			}
		}
		
		private void AddNode(UltraTreeNode aNode)
		{
			// Depth-first: each child row becomes a node under aNode and is expanded at once, so a
			// subtree is complete before its next sibling is added.
			DataRow[] Rows = dsKBItem.Tables["KBItem"].Select("ParentItemID='" + aNode.Key + "'");
			foreach(DataRow row in Rows)
			{
				UltraTreeNode node=new UltraTreeNode();
                node.Key = DormeVan.Common.GHelper.GetDBString(row["KBItemID"]);
                node.Text = DormeVan.Common.GHelper.GetDBString(row["ItemName"]);
                aNode.Nodes.Add(node);
				AddNode(node);
			}
		}

		/// <summary>
		/// Doubles single quotes for the server-side condition strings, and turns null into "".
		/// Example: O'Neil becomes O''Neil.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			return value==null ? "" : value.Replace("'","''");
		}

		/// <summary>
		/// The node gets a fresh key but no text until the edit ends. Its KBItem row is only
		/// created by SaveNodes at the next save.
		/// </summary>
		private void MINewItem_Click(object sender, System.EventArgs e)
		{
			UltraTreeNode node = new UltraTreeNode();
			node.Key=WSLayer.NextKBItemID();
			// The new topic is placed as a sibling of the active node, at the root when there is no
			// active node or it has no parent.
			TreeNodesCollection siblings = this.UTItem.ActiveNode==null || this.UTItem.ActiveNode.Parent==null ? this.UTItem.Nodes : this.UTItem.ActiveNode.Parent.Nodes;
			siblings.Add(node);
			// Selecting it lets the AfterSelect handler keep the previous topic's text first.
			node.Selected=true;
			node.BeginEdit();
		}

		/// <summary>
		/// Adds a child of the active node, or a root when none is active. Unlike MINewItem it does
		/// not select the new node, so the editor keeps showing the previous topic.
		/// </summary>
		private void MINewSubItem_Click(object sender, System.EventArgs e)
		{
			UltraTreeNode node = new UltraTreeNode();
			node.Key=WSLayer.NextKBItemID();
			(this.UTItem.ActiveNode==null ? this.UTItem.Nodes : this.UTItem.ActiveNode.Nodes).Add(node);
			node.BeginEdit();
		}

		/// <summary>
		/// Removes the active topic's KBItem row and its body row. If the body was never cached, it
		/// is fetched, marked deleted and imported, so the next content upload carries the
		/// deletion.
		/// </summary>
		private void MIDeleteItem_Click(object sender, System.EventArgs e)
		{
			if(this.UTItem.ActiveNode==null) return;
			string key=this.UTItem.ActiveNode.Key;
			DataRow[] Rows=dsKBItem.Tables["KBItem"].Select("KBItemID='"+key+"'");
			if(Rows.Length>0) Rows[0].Delete();
			
			DataRow[] rows=dsKBItemContent.Tables["KBItemContent"].Select("KBItemID='" + key+"'");
			if(rows.Length>0) rows[0].Delete();
			else
			{
				DataSet tsKBItemContent=WSLayer.GetKBItemContentByCondition(" WHERE KBItemID='"+EscapeSqlValue(key)+"'");
				if(tsKBItemContent.Tables["KBItemContent"].Rows.Count>0)
				{
					DataRow row=tsKBItemContent.Tables["KBItemContent"].Rows[0];
					row.Delete();
					dsKBItemContent.Tables["KBItemContent"].ImportRow(row);
				}
			}

			// The body on screen is the deleted topic's: no later switch or save may write it back.
			if(DormeVan.Common.GHelper.GetDBString(this.RTBViewer.Tag)==key) this.RTBViewer.Tag=null;
			this.UTItem.ActiveNode.Remove();
		}

		private void MIRename_Click(object sender, System.EventArgs e)
		{
			if(this.UTItem.ActiveNode!=null) this.UTItem.ActiveNode.BeginEdit();
		}

		#region 拖拽节点

        /// <summary>
        /// Only the tree changes here. dsKBItem picks up the new parents and order through
        /// SaveNodes at the next save.
        /// </summary>
        private void UTItem_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The user has dropped the selected nodes. Get the node the user
            // has dropped the nodes.

            UltraTreeNode DestNode = UltraTree_DropHightLight_DrawFilter.DropHightLightNode;
            SelectedNodesCollection nodes = (SelectedNodesCollection)e.Data.GetData(typeof(SelectedNodesCollection));

            // Clone the selected nodes collection to create the clone that 
            // does not indicate the original selected nodes collection. Otherwise the sorting wont happen as the anymore
            // selected nodes are the moved nodes.
            nodes = nodes.Clone() as SelectedNodesCollection;

            // Sorting keeps the moved nodes in their on-screen order, whatever order they were
            // selected in.
            nodes.SortByPosition();
            switch (UltraTree_DropHightLight_DrawFilter.DropLinePosition)
            {
                case DropLinePositionEnum.OnNode:

                    for (int i = 0; i <= nodes.Count - 1; i++)
                    {
                        UltraTreeNode node = nodes[i];

                        node.Reposition(DestNode.Nodes);
                    }

                    break;
                // Each node goes after the one placed before it. Example: moving A and B below D
                // gives D, A, B.
                case DropLinePositionEnum.BelowNode:

                    for (int i = 0; i <= nodes.Count - 1; i++)
                    {
                        UltraTreeNode node = nodes[i];

                        node.Reposition(DestNode, Infragistics.Win.UltraWinTree.NodePosition.Next);
                        DestNode = node;
                    }

                    break;
                // Each node goes just before DestNode, which does not move. Example: moving A then
                // B above D gives A, B, D.
                case DropLinePositionEnum.AboveNode:

                    for (int i = 0; i <= nodes.Count - 1; i++)
                    {
                        UltraTreeNode node = nodes[i];

                        node.Reposition(DestNode, Infragistics.Win.UltraWinTree.NodePosition.Previous);
                    }

                    break;
            }

            UltraTree_DropHightLight_DrawFilter.ClearDropHighlight();
        }

        private void UTItem_DragLeave(object sender, System.EventArgs e)
        {
            UltraTree_DropHightLight_DrawFilter.ClearDropHighlight();
        }

        /// <summary>
        /// Decides the drop effect as the pointer moves and has the draw filter mark where the drop
        /// would land.
        /// </summary>
        private void UTItem_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Determine whether drop would be valid
            // Get the point on the tree to check for the data.
            // Get the node from the point and call the SetDropHighlightNode
            // method to draw the lines to indicate the location of the drop.

            UltraTreeNode Node;
            Point CurrentPoint;
            // DragEventArgs gives screen coordinates, while node lookup needs tree client
            // coordinates.
            CurrentPoint = UTItem.PointToClient(new Point(e.X, e.Y));

            Node = UTItem.GetNodeFromPoint(CurrentPoint);

            if (Node == null)
            {
                e.Effect = DragDropEffects.None;

                UltraTree_DropHightLight_DrawFilter.ClearDropHighlight();
            }
            else
            {
                // When both the target and a selected node have the "Continent" key prefix, only
                // drops near the node's top or bottom edge are allowed. Example: with bounds
                // 100–118, a Y of 103 to 115 is refused.
                if (IsContinentNode(Node) && IsContinentNodeSelected(this.UTItem))
                {
                    if (CurrentPoint.Y > Node.Bounds.Top + 2 && CurrentPoint.Y < Node.Bounds.Bottom - 2)
                    {
                        e.Effect = DragDropEffects.None;

                        UltraTree_DropHightLight_DrawFilter.ClearDropHighlight();
                        return;
                    }
                }

                // Refuses a drop onto any descendant of a dragged node, which would otherwise move
                // a node under itself.
                if (IsAnyParentSelected(Node))
                {
                    e.Effect = DragDropEffects.None;

                    UltraTree_DropHightLight_DrawFilter.ClearDropHighlight();
                }
                else
                {
                    UltraTree_DropHightLight_DrawFilter.SetDropHighlightNode(Node, CurrentPoint);

                    e.Effect = DragDropEffects.Move;
                }
            }
        }

        /// <summary>
        /// Compares the key text before the first ':' with "Continent". A key with no ':' is
        /// compared whole.
        /// </summary>
        private bool IsContinentNode(UltraTreeNode Node)
        {
            return Node.Key.Split(':')[0] == "Continent";
		}

        private bool IsContinentNodeSelected(UltraTree tree)
        {
            foreach (UltraTreeNode node in tree.SelectedNodes)
            {
                if (IsContinentNode(node))
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Walks up from Node's parent to the root and stops at the first selected ancestor.
		/// </summary>
		private bool IsAnyParentSelected(UltraTreeNode Node)
		{
			// Determines whether the parent is among the selected nodes
			// This is done as a dragged node is not allowed to be
			// dropped on any one of its childs.

			UltraTreeNode ParentNode;
			bool IsParentSelected = false;

			for (ParentNode = Node.Parent;ParentNode != null;ParentNode = ParentNode.Parent)
			{
				if (ParentNode.Selected)
				{
					IsParentSelected = true;
					break;
				}
			}

			return IsParentSelected;
		}

		/// <summary>
		/// Escape cancels the drag and clears the drop marker, since DragDrop will not run to clear
		/// it.
		/// </summary>
		private void UTItem_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
		{
			if (e.EscapePressed)
			{
				e.Action = DragAction.Cancel;
				UltraTree_DropHightLight_DrawFilter.ClearDropHighlight();
			}
		}

		/// <summary>
		/// Passes the selected-nodes collection as the drag data, which UTItem_DragDrop reads back
		/// by that type.
		/// </summary>
		private void UTItem_SelectionDragStart(object sender, System.EventArgs e)
		{
			this.UTItem.DoDragDrop(this.UTItem.SelectedNodes, DragDropEffects.Move);
		}
		#endregion

		/// <summary>
		/// The style buttons flip a single flag with XOR and keep the others. Example: Bold|Italic
		/// ^ Bold gives Italic. SelectionFont is null when the selection mixes fonts, and then
		/// nothing changes.
		/// </summary>
		private void UTM_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
		{
			switch (e.Tool.Key)
			{			
				case "SBBold":
					if (RTBViewer.SelectionFont != null)
						RTBViewer.SelectionFont = new Font(RTBViewer.SelectionFont, RTBViewer.SelectionFont.Style ^ FontStyle.Bold);
					break;
				case "SBItalic":
					if (RTBViewer.SelectionFont != null)
						RTBViewer.SelectionFont = new Font(RTBViewer.SelectionFont, RTBViewer.SelectionFont.Style ^ FontStyle.Italic);
					break;
				case "SBUnderline":
					if (RTBViewer.SelectionFont != null)
						RTBViewer.SelectionFont = new Font(RTBViewer.SelectionFont, RTBViewer.SelectionFont.Style ^ FontStyle.Underline);
					break;
				case "SBStrikeout":
					if (RTBViewer.SelectionFont != null)
						RTBViewer.SelectionFont = new Font(RTBViewer.SelectionFont, RTBViewer.SelectionFont.Style ^ FontStyle.Strikeout);
					break;
				case "SBLeft":
					RTBViewer.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Left;
					break;
				case "SBCenter":
					RTBViewer.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Center;
					break;
				case "SBRight":
					RTBViewer.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Right;
					break;
				case "BTClose":
					Close();
					break;
				case "BTSave":
					SaveAll();
					break;
			}
		}

		/// <summary>
		/// The current body is cached, the items are uploaded, and the bodies follow only if the
		/// item upload succeeded. AcceptChanges runs only when both succeed, so after a failure the
		/// next save resends the same changes.
		/// </summary>
		private void SaveAll()
		{
			// With no KBItem table loaded, an empty typed dataset is used, so SaveNodes can add
			// every node as a new row.
			if(this.dsKBItem==null || !this.dsKBItem.Tables.Contains("KBItem"))
				dsKBItem=new DormeVan.Common.Data.KBItemData();
			SaveNodes(this.UTItem.Nodes);
			// The text currently on screen is stored before the upload, because it is only written
			// to the cache when the selection changes. An empty Tag means no topic is shown.
			string key=DormeVan.Common.GHelper.GetDBString(this.RTBViewer.Tag);
			if(key!="") SetRtfItem(key,this.RTBViewer.Rtf);
			if(WSLayer.SaveKBItem(dsKBItem) && WSLayer.SaveKBItemContent(dsKBItemContent)) 
			{
				dsKBItem.AcceptChanges();
				dsKBItemContent.AcceptChanges();
				// Mode "B" binds the topic that is active at save time to controlName; with no
				// active topic the binding waits for a later save. An existing binding row is
				// updated, otherwise a new one is added. After a successful binding the mode is
				// cleared, so later saves don't rebind.
				if(mode=="B" && this.UTItem.ActiveNode!=null) 
				{
					// Fetches any existing binding row for controlName, so the update-or-insert
					// below works on what the server holds.
					DataSet ts=WSLayer.GetKBControlByCondition(" WHERE ControlName='" + EscapeSqlValue(controlName)+"'");
					if(ts.Tables["KBControl"].Rows.Count>0)
					{
						DataRow row=ts.Tables["KBControl"].Rows[0];
						row["ControlName"]= controlName;
						row["KBItemID"]=this.UTItem.ActiveNode.Key;
					}
					else
					{
						DataRow row=ts.Tables["KBControl"].NewRow();
						ts.Tables["KBControl"].Rows.Add(row);
						row["ControlName"]= controlName;
						row["KBItemID"]=this.UTItem.ActiveNode.Key;
					}
					if(WSLayer.SaveKBControl(ts))
					{
                        DormeVan.WinMain.Helper.MsgInformation("保存成功!");
						mode="";
						return;
					}
					else DormeVan.WinMain.Helper.MsgInformation("绑定失败!");
				}
                DormeVan.WinMain.Helper.MsgInformation("保存成功!");
			}
            else DormeVan.WinMain.Helper.MsgInformation("保存失败!");
		}

		/// <summary>
		/// Writes each node's name, parent key (DBNull at the root) and position into dsKBItem,
		/// visiting parents before children. SN is 1-based and restarts for every sibling list.
		/// Example: three roots get 1, 2, 3, and the two children of the second root get 1, 2.
		/// </summary>
		private void SaveNodes(TreeNodesCollection Nodes)
		{
			int SN=0;
			foreach(UltraTreeNode node in Nodes)
			{
				SN++;
				DataRow[] Rows=dsKBItem.Tables["KBItem"].Select("KBItemID='" + node.Key+"'");
				if(Rows.Length>0)
				{
					Rows[0]["ItemName"]=node.Text;
					Rows[0]["ParentItemID"]= node.Parent==null?DBNull.Value:(object)node.Parent.Key;
					Rows[0]["SN"]=SN;
				}
				else
				{
					DataRow row=dsKBItem.Tables["KBItem"].NewRow();
					dsKBItem.Tables["KBItem"].Rows.Add(row);
					row["ItemName"]=node.Text;
					row["KBItemID"]=node.Key;
					row["ParentItemID"]=node.Parent==null?DBNull.Value:(object)node.Parent.Key;
					row["SN"]=SN;
				}
				SaveNodes(node.Nodes);
			}
		}

		/// <summary>
		/// Caches the body of the topic being left before showing the new one. If the selection is
		/// cleared, Tag and the text stay as they were.
		/// </summary>
		private void UTItem_AfterSelect(object sender, Infragistics.Win.UltraWinTree.SelectEventArgs e)
		{
			string preKey=DormeVan.Common.GHelper.GetDBString(this.RTBViewer.Tag);
			if(preKey!="") SetRtfItem(preKey,this.RTBViewer.Rtf);
			if(e.NewSelections.Count>0)
			{
				string key=e.NewSelections[0].Key;
				// Tag is set before the text is loaded, so the next switch or save stores the text
				// under the new key.
				this.RTBViewer.Tag=key;
				this.RTBViewer.Rtf=GetRtfItem(key);
				UpdateToolbar();
			}
		}

		/// <summary>
		/// Looks in the cache first. On a miss the row is fetched and imported, so later calls stay
		/// local. A topic with no body yields "".
		/// </summary>
		private string GetRtfItem(string itemKey)
		{
			 DataRow[] Rows=dsKBItemContent.Tables["KBItemContent"].Select("KBItemID='" + itemKey+"'");
			if(Rows.Length>0)
				return DormeVan.Common.GHelper.GetDBString(Rows[0]["ItemContent"]);
			else
			{
				DataSet ts=WSLayer.GetKBItemContentByCondition(" WHERE KBItemID='"+EscapeSqlValue(itemKey)+"'");
				if(ts.Tables["KBItemContent"].Rows.Count>0)
				{
					dsKBItemContent.Tables["KBItemContent"].ImportRow(ts.Tables["KBItemContent"].Rows[0]);
                    return DormeVan.Common.GHelper.GetDBString(ts.Tables["KBItemContent"].Rows[0]["ItemContent"]);
				}
				else
					return "";
			}
		}

		/// <summary>
		/// Updates the cached row or adds a new one. Either way the row becomes a change for
		/// SaveKBItemContent.
		/// </summary>
		private void SetRtfItem(string itemKey,string rtf)
		{
			DataRow[] Rows=dsKBItemContent.Tables["KBItemContent"].Select("KBItemID='" + itemKey+"'");
			if(Rows.Length>0) Rows[0]["ItemContent"]=rtf;
			else
			{
				DataRow row=dsKBItemContent.Tables["KBItemContent"].NewRow();
				dsKBItemContent.Tables["KBItemContent"].Rows.Add(row);
				row["KBItemID"]=itemKey;
				row["ItemContent"]=rtf;
			}
		}
		
		 /// <summary>
		 /// Makes the buttons, color, font name and size show the attributes at the caret or
		 /// selection. When the selection mixes fonts, it falls back to the control's own font.
		 /// </summary>
		 public void UpdateToolbar()
		{
			isUpdatingToolbar = true;
			// Update toolbar with the currently selected text attributes.
			Font fnt;
			if( this.RTBViewer.SelectionFont != null )
				fnt = this.RTBViewer.SelectionFont;
			else
				fnt = this.RTBViewer.Font;

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnB = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBBold"];
			BtnB.Checked = fnt.Bold;

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnI = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBItalic"];
			BtnI.Checked = fnt.Italic;

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnS = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBStrikeout"];
			BtnS.Checked = fnt.Strikeout;

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnU = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBUnderline"];
			BtnU.Checked = fnt.Underline;

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnLeft = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBLeft"];
			BtnLeft.Checked = (RTBViewer.SelectionAlignment == System.Windows.Forms.HorizontalAlignment.Left);

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnCenter = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBCenter"];
			BtnCenter.Checked = (RTBViewer.SelectionAlignment == System.Windows.Forms.HorizontalAlignment.Center);

			Infragistics.Win.UltraWinToolbars.StateButtonTool BtnRight = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.UTM.Tools["SBRight"];
			BtnRight.Checked = (RTBViewer.SelectionAlignment == System.Windows.Forms.HorizontalAlignment.Right);

			Infragistics.Win.UltraWinToolbars.PopupColorPickerTool TB_Color=(Infragistics.Win.UltraWinToolbars.PopupColorPickerTool)this.UTM.Tools["PCPFontColor"];
			TB_Color.SelectedColor=this.RTBViewer.SelectionColor;

			Infragistics.Win.UltraWinToolbars.FontListTool TB_FontFamily=(Infragistics.Win.UltraWinToolbars.FontListTool)this.UTM.Tools["CBFontList"];
			TB_FontFamily.Value=fnt.Name;

			Infragistics.Win.UltraWinToolbars.ComboBoxTool TB_FontSize=(Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.UTM.Tools["CBFontSize"];
			TB_FontSize.Value=fnt.SizeInPoints;

			isUpdatingToolbar=false;
		}
	
		/// <summary>
		/// Applies the font family, size or color only to a selection with a single font, and
		/// ignores the tools' own updates made by UpdateToolbar.
		/// </summary>
		private void UTM_ToolValueChanged(object sender, Infragistics.Win.UltraWinToolbars.ToolEventArgs e)
		{
			if( !isUpdatingToolbar )
			{
				switch(e.Tool.Key)
				{
					case "CBFontList":
						if( this.RTBViewer.SelectionFont != null )
						{
							Infragistics.Win.UltraWinToolbars.FontListTool TB_FontFamily=(Infragistics.Win.UltraWinToolbars.FontListTool)this.UTM.Tools["CBFontList"];
							// Only the family changes. The point size and the style flags of the
							// current selection are kept.
							RTBViewer.SelectionFont = new Font(DormeVan.Common.GHelper.GetDBString(TB_FontFamily.Value), RTBViewer.SelectionFont.SizeInPoints, RTBViewer.SelectionFont.Style);
						}
						break;
					case "CBFontSize":
						if( this.RTBViewer.SelectionFont != null )
						{
							Infragistics.Win.UltraWinToolbars.ComboBoxTool TB_FontSize=(Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.UTM.Tools["CBFontSize"];
							// The size is read in the current culture. A typed value that is not a
							// positive number leaves the text as it is; the style flags are kept.
							float size;
							if(float.TryParse(DormeVan.Common.GHelper.GetDBString(TB_FontSize.Value), out size) && size>0)
								RTBViewer.SelectionFont = new Font(RTBViewer.SelectionFont.FontFamily.Name, size, RTBViewer.SelectionFont.Style);
						}
						break;
					case "PCPFontColor":
						if( this.RTBViewer.SelectionFont != null )
						{
							Infragistics.Win.UltraWinToolbars.PopupColorPickerTool TB_Color=(Infragistics.Win.UltraWinToolbars.PopupColorPickerTool)this.UTM.Tools["PCPFontColor"];
							RTBViewer.SelectionColor = TB_Color.SelectedColor;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Refreshes the toolbar on every caret move. The position panel is updated only when
		/// nothing is selected. GetLineFromCharIndex is 0-based, hence the +1.
		/// </summary>
		private void RTBViewer_SelectionChanged(object sender, System.EventArgs e)
		{
			UpdateToolbar();
			if(this.RTBViewer.SelectionLength==0)
			{
				int lineNumber=this.RTBViewer.GetLineFromCharIndex(this.RTBViewer.SelectionStart);
				// Finds the last newline before the caret to get a 1-based column. At
				// SelectionStart 0 there is none, giving column 1. Example: text "ab\ncd" with the
				// caret at 5 finds the newline at 2, so the column is 3.
				int column=this.RTBViewer.SelectionStart==0?-1:this.RTBViewer.Text.LastIndexOf("\n",this.RTBViewer.SelectionStart-1);
				column=this.RTBViewer.SelectionStart-column;
				ultraStatusBar1.Panels["PNLPosition"].Text=string.Format("行 {0}   列 {1}",lineNumber+1,column);
			}
		}
	}
}
